/*
 * Adds write operations to the read-only Entity Framework Core repository. Each create, update or
 * delete method stages changes on Entities, calls SaveChanges on the shared DbContext at once and
 * reports the written row count through Logger. Update paths pass entities through the SafeUpdate
 * helpers, so an instance the context already tracks with the same key is reconciled first.
 * SaveRange runs the create, update and delete range methods in that order, each with its own
 * save, and the transaction variants wrap that whole sequence in one database transaction through
 * ExecuteTransaction.
 */
using Microsoft.EntityFrameworkCore;

using IxvoFen.Framework.Repository.Efc.Provider.Methods;
using IxvoFen.Framework.Repository.Efc.Provider.Services;
using IxvoFen.Framework.Repository.Model.Params;
using IxvoFen.Framework.Repository.Model.Results;
using IxvoFen.Framework.Repository.Services;

namespace IxvoFen.Framework.Repository.Provider.Services;

public abstract class EFcRepositoryEntityMgmt<TContext, TEntity> : EfcRepositoryEntityReadOnly<TContext, TEntity>, IRepositoryEntityMgmt<TEntity> where TContext : DbContext where TEntity : class, new()
{
    /// <summary>
    /// Every use below is null-conditional, so a null logger passed to the first constructor just
    /// turns logging off.
    /// </summary>
    public IRepositoryLogger Logger { get; private set; }

    protected EFcRepositoryEntityMgmt(IRepositoryLogger logger, TContext context, DbSet<TEntity> set) : base(context, set)
    {
        Logger = logger;
    }
    /// <summary>
    /// With no injected logger, this falls back to the console-writing RepositoryLogger.
    /// </summary>
    protected EFcRepositoryEntityMgmt(TContext context, DbSet<TEntity> set) : base(context, set)
    {
        Logger = new RepositoryLogger();
    }

    // Create
    public TEntity Create(TEntity entity)
    {
        // The guards throw a plain Exception before anything is staged, so a failed guard leaves
        // the context untouched.
        if (DbContext == null) throw new Exception("_context is null");
        if (Entities == null) throw new Exception("EntitySet is null");

        // Add Entity
        Entities.Add(entity);

        // Saves at once; the count is the number of entries EF Core wrote, which can exceed one if
        // related entities reachable from this one were added with it.
        var count = DbContext.SaveChanges();

        Logger?.LogCreated(count);

        // The same instance is returned, with any store-generated key values that SaveChanges
        // filled in.
        return entity;
    }

    public async Task<TEntity> CreateAsync(TEntity entity)
    {
        if (DbContext == null) throw new Exception("_context is null");
        if (Entities == null) throw new Exception("EntitySet is null");

        // Add Entity
        await Entities.AddAsync(entity);

        var count = await DbContext.SaveChangesAsync();

        Logger?.LogCreated(count);

        return entity;
    }

    public IEnumerable<TEntity> CreateRange(IEnumerable<TEntity> entities)
    {
        if (DbContext == null) throw new Exception("_context is null");
        if (Entities == null) throw new Exception("EntitySet is null");

        // A null or empty sequence comes back as given, with no save and no log line, so a caller
        // may get null back.
        if (entities == null) return entities;
        if (!entities.Any()) return entities;
        // Materialises the sequence once, so AddRange and the returned value see the same
        // instances rather than re-running a lazy query.
        entities = entities.ToList();

        // Add Entity
        Entities.AddRange(entities);

        var count = DbContext.SaveChanges();

        Logger?.LogCreated(count);

        return entities;
    }

    public async Task<IEnumerable<TEntity>> CreateRangeAsync(IEnumerable<TEntity> entities)
    {
        if (DbContext == null) throw new Exception("_context is null");
        if (Entities == null) throw new Exception("EntitySet is null");

        if (entities == null) return entities;
        if (!entities.Any()) return entities;
        // Materialised for the same reason as in CreateRange.
        entities = entities.ToList();

        await Entities.AddRangeAsync(entities);

        var count = await DbContext.SaveChangesAsync();

        Logger?.LogCreated(count);

        return entities;
    }



    // Update
    public TEntity Update(TEntity entity)
    {
        if (DbContext == null) throw new Exception("Context is null");
        if (Entities == null) throw new Exception("Entities is null");

        // SafeUpdate first reconciles the entity with any tracked instance of the same key (see
        // GetSafeUpdateEntity), then marks it for update; what is handed back is the entity from
        // the returned entry.
        entity = DbContext.SafeUpdate(Entities, entity).Entity;

        var count = DbContext.SaveChanges();

        Logger?.LogUpdated(count);

        return entity;
    }
    /// <summary>
    /// Same as Update, but the save is awaited; the reconciliation step runs synchronously.
    /// </summary>
    public async Task<TEntity> UpdateAsync(TEntity reqEntity)
    {
        if (DbContext == null) throw new Exception("Context is null");
        if (Entities == null) throw new Exception("Entities is null");

        reqEntity = DbContext.SafeUpdate(Entities, reqEntity).Entity;

        var count = await DbContext.SaveChangesAsync();

        Logger?.LogUpdated(count);

        return reqEntity;
    }
    /// <summary>
    /// Overload for callers that already hold the stored entity: dbEntity goes straight to
    /// ApplyValues instead of a Local cache search, and a null dbEntity skips that step.
    /// </summary>
    public TEntity Update(TEntity dbEntity, TEntity reqEntity)
    {
        if (DbContext == null) throw new Exception("Context is null");
        if (Entities == null) throw new Exception("Entities is null");

        reqEntity = Entities.SafeUpdate(reqEntity, dbEntity).Entity;

        var count = DbContext.SaveChanges();

        Logger?.LogUpdated(count);

        return reqEntity;
    }
    public async Task<TEntity> UpdateAsync(TEntity dbEntity, TEntity reqEntity)
    {
        if (DbContext == null) throw new Exception("Context is null");
        if (Entities == null) throw new Exception("Entities is null");

        reqEntity = Entities.SafeUpdate(reqEntity, dbEntity).Entity;

        var count = await DbContext.SaveChangesAsync();

        Logger?.LogUpdated(count);

        return reqEntity;
    }

    public IEnumerable<TEntity> UpdateRange(IEnumerable<TEntity> entities)
    {
        if (DbContext == null) throw new Exception("Context is null");
        if (Entities == null) throw new Exception("Entities is null");

        if (entities == null) return entities;
        if (!entities.Any()) return entities;

        // Each item is reconciled on its own against the Local cache, as a single Update would do,
        // before the whole batch goes to UpdateRange and one SaveChanges.
        var safeEntities = new List<TEntity>();

        entities.ToList().ForEach(e =>
        {
            var safeEntity = DbContext.GetSafeUpdateEntity(Entities, e);

            // An item that resolves to null is left out of the batch.
            if (safeEntity != null)
            {
                safeEntities.Add(safeEntity);
            }
        });

        // Update Entities
        Entities.UpdateRange(safeEntities);

        var count = DbContext.SaveChanges();

        Logger?.LogUpdated(count);

        // The caller's own sequence is returned, not the reconciled safeEntities list.
        return entities;
    }
    /// <summary>
    /// Same as UpdateRange; only the save is asynchronous.
    /// </summary>
    public async Task<IEnumerable<TEntity>> UpdateRangeAsync(IEnumerable<TEntity> entities)
    {
        if (DbContext == null) throw new Exception("Context is null");
        if (Entities == null) throw new Exception("Entities is null");

        if (entities == null) return entities;
        if (!entities.Any()) return entities;
        var safeEntities = new List<TEntity>();

        entities.ToList().ForEach(e =>
        {
            var safeEntity = DbContext.GetSafeUpdateEntity(Entities, e);

            if (safeEntity != null)
            {
                safeEntities.Add(safeEntity);
            }
        });

        // Update Entities
        Entities.UpdateRange(safeEntities);

        var count = await DbContext.SaveChangesAsync();

        Logger?.LogUpdated(count);

        return entities;
    }



    // Delete
    public TEntity Delete(TEntity entity)
    {
        if (DbContext == null) throw new Exception("Context is null");
        if (Entities == null) throw new Exception("Entities is null");

        // Remove Entity
        Entities.Remove(entity);

        // Remove above marked the entity Deleted, attaching it first if the context did not track
        // it, so an instance that carries only the key is enough for this save.
        var count = DbContext.SaveChanges();

        Logger?.LogDeleted(count);

        return entity;
    }
    public async Task<TEntity> DeleteAsync(TEntity entity)
    {
        if (DbContext == null) throw new Exception("Context is null");
        if (Entities == null) throw new Exception("Entities is null");

        // Remove Entity
        Entities.Remove(entity);

        var count = await DbContext.SaveChangesAsync();

        Logger?.LogDeleted(count);

        return entity;
    }

    public IEnumerable<TEntity> DeleteRange(IEnumerable<TEntity> entities)
    {
        if (DbContext == null) throw new Exception("Context is null");
        if (Entities == null) throw new Exception("Entities is null");

        if (entities == null) return entities;
        // Unlike CreateRange, the sequence is not materialised, so a lazy sequence is enumerated
        // by Any, by RemoveRange and again by any caller that reads the result.
        if (!entities.Any()) return entities;

        // Remove range of entities
        Entities.RemoveRange(entities);

        var count = DbContext.SaveChanges();

        Logger?.LogDeleted(count);

        return entities;
    }
    public async Task<IEnumerable<TEntity>> DeleteRangeAsync(IEnumerable<TEntity> entities)
    {
        if (DbContext == null) throw new Exception("Context is null");
        if (Entities == null) throw new Exception("Entities is null");

        if (entities == null) return entities;
        if (!entities.Any()) return entities;

        // Remove range of entities
        Entities.RemoveRange(entities);

        var count = await DbContext.SaveChangesAsync();

        Logger?.LogDeleted(count);

        return entities;
    }



    // Save
    public MSaveRangeResults<TEntity> SaveRange(MSaveRangeParams<TEntity> data)
    {
        if (DbContext == null) throw new Exception("Context is null");
        if (Entities == null) throw new Exception("Entities is null");
        if (data == null) throw new Exception("data is null");

        var createEntities = data?.CreateEntities;
        var updateEntities = data?.UpdateEntities;
        var delEntities = data?.DeleteEntities;

        // Each part of the result stays at its default when its input list is null or empty.
        var rs = new MSaveRangeResults<TEntity>();

        // Creates run before updates, and updates before deletes; each call saves on its own, so
        // outside a transaction a failure in a later step leaves the earlier steps saved.
        if (createEntities != null && createEntities.Any())
        {
            var createRs = CreateRange(createEntities);

            if (createRs != null) rs.CreateEntities = createRs;
        }
        if (updateEntities != null && updateEntities.Any())
        {
            var updateRs = UpdateRange(updateEntities);

            if (updateRs != null) rs.UpdateEntities = updateRs;
        }
        if (delEntities != null && delEntities.Any())
        {
            var deleteRs = DeleteRange(delEntities);

            if (deleteRs != null) rs.DeleteEntities = deleteRs;
        }
        return rs;
    }
    public async Task<MSaveRangeResults<TEntity>> SaveRangeAsync(MSaveRangeParams<TEntity> data)
    {
        if (DbContext == null) throw new Exception("Context is null");
        if (Entities == null) throw new Exception("Entities is null");
        if (data == null) throw new Exception("data is null");

        var createEntities = data?.CreateEntities;
        var updateEntities = data?.UpdateEntities;
        var delEntities = data?.DeleteEntities;

        var rs = new MSaveRangeResults<TEntity>();

        if (createEntities != null && createEntities.Any())
        {
            var createRs = await CreateRangeAsync(createEntities);

            if (createRs != null) rs.CreateEntities = createRs;
        }
        if (updateEntities != null && updateEntities.Any())
        {
            var updateRs = await UpdateRangeAsync(updateEntities);

            if (updateRs != null) rs.UpdateEntities = updateRs;
        }
        if (delEntities != null && delEntities.Any())
        {
            var deleteRs = await DeleteRangeAsync(delEntities);
            if (deleteRs != null) rs.DeleteEntities = deleteRs;
        }
        return rs;
    }

    public MSaveRangeResults<TEntity> SaveRangeTransaction(MSaveRangeParams<TEntity> data)
    {
        MSaveRangeResults<TEntity> rs = new();

        if (DbContext == null) throw new Exception("Context is null");
        if (Entities == null) throw new Exception("Entities is null");
        if (data == null) throw new Exception("data is null");

        var createEntities = data?.CreateEntities;
        var updateEntities = data?.UpdateEntities;
        var delEntities = data?.DeleteEntities;
        // isRun avoids opening a transaction when all three lists are null or empty; rs then comes
        // back as a fresh, empty result.
        var isRun = ((createEntities != null && createEntities.Any()) || (updateEntities != null && updateEntities.Any()) || (delEntities != null && delEntities.Any()));

        if (isRun)
        {
            // SaveRange runs inside one database transaction, so its separate SaveChanges calls
            // commit or roll back together; rs is assigned from inside the lambda.
            ExecuteTransaction(() =>
            {
                rs = SaveRange(data);
            });
        }
        return rs;
    }
    public async Task<MSaveRangeResults<TEntity>> SaveRangeTransactionAsync(MSaveRangeParams<TEntity> data)
    {
        var rs = new MSaveRangeResults<TEntity>();

        if (DbContext == null) throw new Exception("Context is null");
        if (Entities == null) throw new Exception("Entities is null");
        if (data == null) throw new Exception("data is null");

        var createEntities = data?.CreateEntities;
        var updateEntities = data?.UpdateEntities;
        var delEntities = data?.DeleteEntities;
        bool isRun = ((createEntities != null && createEntities.Any()) || (updateEntities != null && updateEntities.Any()) || (delEntities != null && delEntities.Any()));

        if (isRun)
        {
            // The lambda is awaited inside ExecuteTransactionAsync, so the commit happens only
            // after SaveRangeAsync has finished.
            await ExecuteTransactionAsync(async () =>
            {
                rs = await SaveRangeAsync(data);
            });
        }

        return rs;
    }

    /// <summary>
    /// Opens a transaction on DbContext, runs func and commits on success; on any exception it
    /// rolls back and rethrows the original error. The using declaration disposes the transaction
    /// on either path.
    /// </summary>
    public void ExecuteTransaction(Action func)
    {
        // Every transaction call is null-conditional, so with a null DbContext no transaction is
        // opened and func runs on its own.
        using var transaction = DbContext?.Database.BeginTransaction();
        try
        {
            func.Invoke();

            transaction?.Commit();
        }
        catch (Exception)
        {
            // A bare throw keeps the original exception and its stack trace.
            transaction?.Rollback();

            throw;
        }
    }
    /// <summary>
    /// Same pattern as ExecuteTransaction, but func is awaited before the commit.
    /// </summary>
    public async Task ExecuteTransactionAsync(Func<Task> func)
    {
        using var transaction = DbContext?.Database.BeginTransaction();
        try
        {
            await func.Invoke();

            transaction?.Commit();
        }
        catch (Exception)
        {
            transaction?.Rollback();

            throw;
        }
    }
}
