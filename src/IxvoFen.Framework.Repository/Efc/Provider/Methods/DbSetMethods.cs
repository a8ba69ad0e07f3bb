/*
 * Update helpers for callers that already hold the stored entity: a non-null dbEntity is passed to
 * ApplyValues, either whole or limited to the given properties, and the result is marked with
 * DbSet.Update without saving.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

using System.Reflection;

namespace IxvoFen.Framework.Repository.Efc.Provider.Methods;

public static class DbSetMethods
{
    public static EntityEntry<TEntity> SafeUpdate<TEntity>(this DbSet<TEntity> dbSet, TEntity reqEntity, TEntity dbEntity) where TEntity : class, new()
    {
        if (dbEntity != null) reqEntity = reqEntity.ApplyValues(dbEntity);

        // update
        return dbSet.Update(reqEntity);
    }
    public static EntityEntry<TEntity> SafeUpdate<TEntity>(this DbSet<TEntity> dbSet, TEntity reqEntity, TEntity dbEntity, PropertyInfo[] properties) where TEntity : class, new()
    {
        if (dbEntity != null) reqEntity = reqEntity.ApplyValues(dbEntity, properties);

        // update
        return dbSet.Update(reqEntity);
    }
}
