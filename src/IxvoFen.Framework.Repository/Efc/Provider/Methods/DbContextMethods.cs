/*
 * Extension helpers that read an entity's primary key values and, before an update, look for an
 * instance with the same key that the context already tracks in the set's Local cache.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace IxvoFen.Framework.Repository.Efc.Provider.Methods;

public static class DbContextMethods
{
    public static object[]? GetKeyParts<TEntity>(this DbContext dbContext, TEntity entity) where TEntity : class, new()
    {
        var entry = dbContext.Entry(entity);

        // Key values come from the entry's current values, in key property order; the result is
        // null when the entity type has no primary key, which GetSafeUpdateEntity treats as
        // nothing to match.
        var result = entry.Metadata.FindPrimaryKey()?.Properties?.Select(p => entry.Property(p.Name).CurrentValue)?.ToArray();

        return result;
    }

    public static EntityEntry<TEntity> SafeUpdate<TEntity>(this DbContext dbContext, DbSet<TEntity> dbSet, TEntity reqEntity) where TEntity : class, new()
    {
        // get safe entity
        reqEntity = dbContext.GetSafeUpdateEntity(dbSet, reqEntity);

        // return updated entity
        return dbSet.Update(reqEntity);
    }
    public static TEntity GetSafeUpdateEntity<TEntity>(this DbContext dbContext, DbSet<TEntity> dbSet, TEntity reqEntity) where TEntity : class, new()
    {
        var keyParts = dbContext.GetKeyParts(reqEntity);

        if (keyParts != null)
        {
            // Local holds only instances the context already tracks, so no query runs; with no key
            // or no match, reqEntity is returned unchanged.
            var dbEntity = dbSet.Local.FirstOrDefault(x => KeysMethods.IsEqualWithKeys(keyParts, dbContext.GetKeyParts(x)));

            if (dbEntity != null) reqEntity = reqEntity.ApplyValues(dbEntity);
        }
        return reqEntity;
    }
}
