using System.Reflection;

namespace IxvoFen.Framework.Repository.Efc.Provider.Methods;

public static class EntityMethods
{
    /// <summary>
    /// Copies the values of every public read-write property of the request entity onto dbEntity.
    /// </summary>
    public static TEntity ApplyValues<TEntity>(this TEntity reqEntity, TEntity dbEntity) where TEntity : class
    {
        return reqEntity.ApplyValues(dbEntity, typeof(TEntity).GetProperties().Where(p => p.CanRead && p.CanWrite).ToArray());
    }

    /// <summary>
    /// Copies the values of the listed properties only.
    /// </summary>
    public static TEntity ApplyValues<TEntity>(this TEntity reqEntity, TEntity dbEntity, PropertyInfo[] properties) where TEntity : class
    {
        foreach (var property in properties)
        {
            property.SetValue(dbEntity, property.GetValue(reqEntity));
        }
        return dbEntity;
    }
}
