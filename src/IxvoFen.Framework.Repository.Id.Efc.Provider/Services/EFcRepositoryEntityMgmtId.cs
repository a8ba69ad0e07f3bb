using Microsoft.EntityFrameworkCore;
using IxvoFen.Framework.Entity.Key.Base;
using IxvoFen.Framework.Repository.Efc.Provider.Methods;
using IxvoFen.Framework.Repository.Id.Efc.Services;
using IxvoFen.Framework.Repository.Provider.Services;

namespace IxvoFen.Framework.Repository.Id.Efc.Provider.Services;

/// <summary>
/// The EFc repository entity with id.
/// </summary>
/// <typeparam name="TEntity">
/// The entity type.
/// </typeparam>
/// <typeparam name="TContext">
/// The context type.
/// </typeparam>
/// <typeparam name="TKey">
/// The key type.
/// </typeparam>
public abstract class
    EFcRepositoryEntityMgmtId<TContext, TEntity, TKey> : EFcRepositoryEntityMgmt<TContext,
                                                             TEntity>,
                                                         IEfcRepositoryEntityMgmtId<TContext,
                                                             TEntity, TKey>
    where TContext : DbContext
    where TEntity : class, IIdEntity<TKey>, new()
{
    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="EFcRepositoryEntityMgmtId{TContext,TEntity,TKey}"/>
    /// class.
    /// EFc repository like.
    /// </summary>
    /// <param name="context">
    /// The context.
    /// </param>
    /// <param name="set">
    /// The set.
    /// </param>
    protected EFcRepositoryEntityMgmtId(TContext context, DbSet<TEntity> set) : base(context, set)
    {
    }

    #region Implementation of IEfcRepositoryEntityId<TContext,TEntity,TKey>

    /// <summary>
    /// The explicit interface implementation exposes the base set and context through the id
    /// interface, so callers holding only that interface still reach the same DbSet the base class
    /// writes to.
    /// </summary>
    DbSet<TEntity> IEfcRepositoryEntityId<TContext, TEntity, TKey>.Entities => base.Entities;

    TContext IEfcRepositoryEntityId<TContext, TEntity, TKey>.DbContext => base.DbContext;

    #endregion
}

/// <summary>
/// The EFc repository entity with id.
/// </summary>
/// <typeparam name="TEntity">
/// The entity type.
/// </typeparam>
/// <typeparam name="TContext">
/// The context type.
/// </typeparam>
/// <typeparam name="TKey">
/// The key type.
/// </typeparam>
/// <typeparam name="TSubEntity">
/// The t sub entity.
/// </typeparam>
/// <typeparam name="TSubKey">
/// The t sub key.
/// </typeparam>
public abstract class EFcRepositoryEntityMgmtId<TContext, TEntity, TKey, TSubEntity, TSubKey>
    : EFcRepositoryEntityMgmtId<TContext, TEntity, TKey>,
      IEfcRepositoryEntityMgmtId<TContext, TEntity, TKey, TSubEntity, TSubKey>
    where TContext : DbContext
    where TEntity : class, IIdEntity<TKey>, new()
    where TSubEntity : class, IIdEntity<TSubKey>, new()
{
    /// <summary>
    /// Gets the sub entities.
    /// </summary>
    public DbSet<TSubEntity> SubEntities { get; private set; }

    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="EFcRepositoryEntityMgmtId{TContext,TEntity,TKey,TSubEntity,TSubKey}"/>
    /// class.
    /// EFc repository entity with id.
    /// </summary>
    /// <param name="context">
    /// The context.
    /// </param>
    /// <param name="set">
    /// The set.
    /// </param>
    /// <param name="subSet">
    /// The sub set.
    /// </param>
    protected EFcRepositoryEntityMgmtId(TContext context, DbSet<TEntity> set,
                                        DbSet<TSubEntity> subSet) : base(context, set)
    {
        SubEntities = subSet;
    }

    /// <summary>
    /// The create.
    /// </summary>
    /// <param name="entity">
    /// The entity.
    /// </param>
    /// <param name="subEntities">
    /// The sub entities.
    /// </param>
    /// <param name="beforeSaveSubAct">
    /// The before save sub act.
    /// </param>
    /// <returns>
    /// The
    /// <see cref="Tuple{T1, T2}"/>
    /// .
    /// </returns>
    /// <exception cref="Exception">
    /// </exception>
    public Tuple<TEntity, IEnumerable<TSubEntity>>
        Create(TEntity entity, List<TSubEntity> subEntities,
               Func<TEntity, List<TSubEntity>, List<TSubEntity>> beforeSaveSubAct)
    {
        if (DbContext == null) throw new Exception("_context is null");
        if (Entities == null) throw new Exception("Entities is null");
        if (SubEntities == null) throw new Exception("SubEntities is null");

        Entities.Add(entity);

        // The parent is saved on its own first so that store-generated values such as its id are
        // set on the entity before the callback and the children see it.
        var count = DbContext.SaveChanges();

        // The callback runs after the parent is saved and before the children are added, so it can
        // copy the parent's key into each child. Its return value is ignored here, and only
        // changes it makes to the list or its items take effect.
        beforeSaveSubAct?.Invoke(entity, subEntities);

        // If subEntities is null, AddRange throws after the parent has already been committed;
        // outside a transaction that parent row stays saved.
        SubEntities.AddRange(subEntities);

        var subCount = DbContext.SaveChanges();
        // The logged count is the sum of both saves, so one parent with three children logs four
        // when each insert changes a single row.
        Logger?.LogCreated(count + subCount);
        return new Tuple<TEntity, IEnumerable<TSubEntity>>(entity, subEntities);
    }

    /// <summary>
    /// The updaate.
    /// </summary>
    /// <param name="entity">
    /// The entity.
    /// </param>
    /// <param name="subEntities">
    /// The sub entities.
    /// </param>
    /// <param name="updateEntities">
    /// The update entities.
    /// </param>
    /// <param name="beforeSaveSubAct">
    /// The before save sub act.
    /// </param>
    /// <returns>
    /// The
    /// <see cref="Tuple{T1, T2, T3}"/>
    /// .
    /// </returns>
    /// <exception cref="Exception">
    /// </exception>
    public Tuple<TEntity, IEnumerable<TSubEntity>, IEnumerable<TSubEntity>>
        Updaate(TEntity entity, List<TSubEntity> subEntities, List<TSubEntity> updateEntities,
                Func<TEntity, List<TSubEntity>, List<TSubEntity>> beforeSaveSubAct)
    {
        if (DbContext == null) throw new Exception("_context is null");
        if (Entities == null) throw new Exception("Entities is null");
        if (SubEntities == null) throw new Exception("SubEntities is null");

        // The parent goes through SafeUpdate and the tracked entry's entity replaces the argument,
        // so the callback and the returned tuple carry the instance the context tracks, which may
        // differ from the one passed in.
        entity = DbContext.SafeUpdate(Entities, entity).Entity;

        var saveCount = DbContext.SaveChanges();
        var createCount = 0;
        var updateCount = 0;

        // New children are added only when the list is non-null and non-empty; otherwise no save
        // runs for them and createCount stays zero.
        if (subEntities is not null && subEntities.Any())
        {
            beforeSaveSubAct?.Invoke(entity, subEntities);

            SubEntities.AddRange(subEntities);

            createCount = DbContext.SaveChanges();
        }

        if (updateEntities is not null && updateEntities.Any())
        {
            var safeEntities = new List<TSubEntity>();

            // Each requested child is resolved through GetSafeUpdateEntity, and any that yields
            // null is dropped, so only the resolved instances are updated and returned.
            var safeUpdateAct = new Action<TSubEntity>(e =>
            {
                var safeEntity = DbContext.GetSafeUpdateEntity(SubEntities, e);

                if (safeEntity is not null)
                {
                    safeEntities.Add(safeEntity);
                }
            });

            updateEntities.ToList().ForEach(safeUpdateAct);

            // Here the callback gets the resolved instances rather than the caller's list, so
            // edits it makes are the ones saved.
            beforeSaveSubAct?.Invoke(entity, safeEntities);

            SubEntities.UpdateRange(safeEntities);

            updateCount = DbContext.SaveChanges();
            // The returned update list is replaced with the resolved instances, so it can hold
            // fewer items than were passed in.
            updateEntities = safeEntities;
        }

        // Three separate log calls keep the parent update, the inserts and the child updates apart
        // instead of summing them as Create does.
        Logger?.LogUpdated(saveCount);
        Logger?.LogCreated(createCount);
        Logger?.LogUpdated(updateCount);
        return new Tuple<TEntity, IEnumerable<TSubEntity>, IEnumerable<TSubEntity>>(entity,
            subEntities, updateEntities);
    }

    /// <summary>
    /// The update with transaction.
    /// </summary>
    /// <param name="entity">
    /// The entity.
    /// </param>
    /// <param name="subEntities">
    /// The sub entities.
    /// </param>
    /// <param name="updateEntities">
    /// The update entities.
    /// </param>
    /// <param name="beforeSaveSubAct">
    /// The before save sub act.
    /// </param>
    /// <returns>
    /// The
    /// <see cref="Tuple{T1, T2, T3}"/>
    /// .
    /// </returns>
    public Tuple<TEntity, IEnumerable<TSubEntity>, IEnumerable<TSubEntity>>
        UpdateWithTransaction(TEntity entity, List<TSubEntity> subEntities,
                              List<TSubEntity> updateEntities,
                              Func<TEntity, List<TSubEntity>, List<TSubEntity>> beforeSaveSubAct)
    {
        Tuple<TEntity, IEnumerable<TSubEntity>, IEnumerable<TSubEntity>>
            rs = null;
        // Updaate runs as the transaction's body, so its three separate saves commit or roll back
        // together according to ExecuteTransaction.
        ExecuteTransaction(() => rs = Updaate(entity, subEntities, updateEntities, beforeSaveSubAct));
        return rs;
    }

    /// <summary>
    /// The create with transaction.
    /// </summary>
    /// <param name="entity">
    /// The entity.
    /// </param>
    /// <param name="subEntities">
    /// The sub entities.
    /// </param>
    /// <param name="beforeSaveSubAct">
    /// The before save sub act.
    /// </param>
    /// <returns>
    /// The
    /// <see cref="Tuple{T1, T2}"/>
    /// .
    /// </returns>
    public Tuple<TEntity, IEnumerable<TSubEntity>>
        CreateWithTransaction(TEntity entity, List<TSubEntity> subEntities,
                              Func<TEntity, List<TSubEntity>, List<TSubEntity>> beforeSaveSubAct)
    {
        Tuple<TEntity, IEnumerable<TSubEntity>>
            rs = null;
        // Create's two saves run inside one transaction, so a failure while saving the children
        // does not leave the parent committed on its own.
        ExecuteTransaction(() => rs = Create(entity, subEntities, beforeSaveSubAct));
        return rs;
    }

    /// <summary>
    /// The create async.
    /// </summary>
    /// <param name="entity">
    /// The entity.
    /// </param>
    /// <param name="subEntities">
    /// The sub entities.
    /// </param>
    /// <param name="beforeSaveSubAct">
    /// The before save sub act.
    /// </param>
    /// <returns>
    /// The
    /// <see cref="Task"/>
    /// .
    /// </returns>
    /// <exception cref="Exception">
    /// </exception>
    public async Task<Tuple<TEntity, IEnumerable<TSubEntity>>>
        CreateAsync(TEntity entity, List<TSubEntity> subEntities,
                    Func<TEntity, List<TSubEntity>, List<TSubEntity>> beforeSaveSubAct)
    {
        if (DbContext == null) throw new Exception("_context is null");
        if (Entities == null) throw new Exception("Entities is null");
        if (SubEntities == null) throw new Exception("SubEntities is null");

        Entities.Add(entity);

        var count = await DbContext.SaveChangesAsync();
        // As in Create, the callback runs after the parent is saved and before the children are
        // added and saved; its return value is ignored.
        beforeSaveSubAct?.Invoke(entity, subEntities);

        SubEntities.AddRange(subEntities);

        var subCount = await DbContext.SaveChangesAsync();

        Logger?.LogCreated(count + subCount);
        return new Tuple<TEntity, IEnumerable<TSubEntity>>(entity, subEntities);
    }

    /// <summary>
    /// The updaate async.
    /// </summary>
    /// <param name="entity">
    /// The entity.
    /// </param>
    /// <param name="subEntities">
    /// The sub entities.
    /// </param>
    /// <param name="updateEntities">
    /// The update entities.
    /// </param>
    /// <param name="beforeSaveSubAct">
    /// The before save sub act.
    /// </param>
    /// <returns>
    /// The
    /// <see cref="Task"/>
    /// .
    /// </returns>
    /// <exception cref="Exception">
    /// </exception>
    public async Task<Tuple<TEntity, IEnumerable<TSubEntity>, IEnumerable<TSubEntity>>>
        UpdaateAsync(TEntity entity,
                     List<TSubEntity> subEntities, List<TSubEntity> updateEntities,
                     Func<TEntity, List<TSubEntity>, List<TSubEntity>> beforeSaveSubAct)
    {
        if (DbContext == null) throw new Exception("_context is null");
        if (Entities == null) throw new Exception("Entities is null");
        if (SubEntities == null) throw new Exception("SubEntities is null");

        entity = DbContext.SafeUpdate(Entities, entity).Entity;

        var saveCount = await DbContext.SaveChangesAsync();
        var createCount = 0;
        var updateCount = 0;
        if (subEntities is not null && subEntities.Any())
        {
            // The parent was saved just above, so generated keys are present when the callback
            // runs.
            beforeSaveSubAct?.Invoke(entity, subEntities);

            SubEntities.AddRange(subEntities);

            createCount = await DbContext.SaveChangesAsync();
        }

        if (updateEntities is not null && updateEntities.Any())
        {
            var safeEntities = new List<TSubEntity>();
            var safeUpdateAct = new Action<TSubEntity>(e =>
            {
                var safeEntity = DbContext.GetSafeUpdateEntity(SubEntities, e);

                if (safeEntity is not null)
                {
                    safeEntities.Add(safeEntity);
                }
            });
            updateEntities.ToList().ForEach(safeUpdateAct);
            beforeSaveSubAct?.Invoke(entity, safeEntities);
            SubEntities.UpdateRange(safeEntities);
            updateCount = await DbContext.SaveChangesAsync();
            updateEntities = safeEntities;
        }

        Logger?.LogUpdated(saveCount);
        Logger?.LogCreated(createCount);
        Logger?.LogUpdated(updateCount);
        return new Tuple<TEntity, IEnumerable<TSubEntity>, IEnumerable<TSubEntity>>(entity,
            subEntities, updateEntities);
    }

    /// <summary>
    /// The update with transaction async.
    /// </summary>
    /// <param name="entity">
    /// The entity.
    /// </param>
    /// <param name="subEntities">
    /// The sub entities.
    /// </param>
    /// <param name="updateEntities">
    /// The update entities.
    /// </param>
    /// <param name="beforeSaveSubAct">
    /// The before save sub act.
    /// </param>
    /// <returns>
    /// The
    /// <see cref="Tuple{T1, T2, T3}"/>
    /// .
    /// </returns>
    public async Task<Tuple<TEntity, IEnumerable<TSubEntity>, IEnumerable<TSubEntity>>>
        UpdateWithTransactionAsync(TEntity entity, List<TSubEntity> subEntities,
                                   List<TSubEntity> updateEntities,
                                   Func<TEntity, List<TSubEntity>, List<TSubEntity>>
                                       beforeSaveSubAct)
    {
        Tuple<TEntity, IEnumerable<TSubEntity>, IEnumerable<TSubEntity>>
            rs = null;
        await ExecuteTransactionAsync(async () =>
            rs = await UpdaateAsync(entity, subEntities, updateEntities, beforeSaveSubAct));
        return rs;
    }

    /// <summary>
    /// The create with transaction async.
    /// </summary>
    /// <param name="entity">
    /// The entity.
    /// </param>
    /// <param name="subEntities">
    /// The sub entities.
    /// </param>
    /// <param name="beforeSaveSubAct">
    /// The before save sub act.
    /// </param>
    /// <returns>
    /// The
    /// <see cref="Tuple{T1, T2}"/>
    /// .
    /// </returns>
    public async Task<Tuple<TEntity, IEnumerable<TSubEntity>>>
        CreateWithTransactionAsync(TEntity entity, List<TSubEntity> subEntities,
                                   Func<TEntity, List<TSubEntity>, List<TSubEntity>>
                                       beforeSaveSubAct)
    {
        Tuple<TEntity, IEnumerable<TSubEntity>>
            rs = null;
        await ExecuteTransactionAsync(async () =>
            rs = await CreateAsync(entity, subEntities, beforeSaveSubAct));
        return rs;
    }

    #region Implementation of IEfcRepositoryEntityId<TContext,TEntity,TKey>

    DbSet<TEntity> IEfcRepositoryEntityId<TContext, TEntity, TKey>.Entities => base.Entities;

    TContext IEfcRepositoryEntityId<TContext, TEntity, TKey>.DbContext => base.DbContext;

    #endregion
}
