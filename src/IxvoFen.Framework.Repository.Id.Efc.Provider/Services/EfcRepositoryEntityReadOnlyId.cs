using Microsoft.EntityFrameworkCore;
using IxvoFen.Framework.Entity.Key.Base;
using IxvoFen.Framework.Repository.Id.Efc.Services;
using IxvoFen.Framework.Repository.Provider.Services;

namespace IxvoFen.Framework.Repository.Id.Efc.Provider.Services;

/// <summary>
/// The efc repository entity read only id.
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
    EfcRepositoryEntityReadOnlyId<TContext, TEntity, TKey> :
        EfcRepositoryEntityReadOnly<TContext, TEntity>,
        IEfcRepositoryEntityReadOnlyId<TContext, TEntity, TKey>
    where TContext : DbContext
    where TEntity : class, IIdEntity<TKey>, new()
{
    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="EfcRepositoryEntityReadOnlyId{TContext,TEntity,TKey}"/>
    /// class.
    /// Efc repository entity read only id.
    /// </summary>
    /// <param name="context">
    /// The context.
    /// </param>
    /// <param name="set">
    /// The set.
    /// </param>
    protected EfcRepositoryEntityReadOnlyId(TContext context, DbSet<TEntity> set) : base(context,
        set)
    {
    }

    #region Implementation of IEfcRepositoryEntityId<TContext,TEntity,TKey>

    /// <summary>
    /// This explicit interface implementation maps the id interface's Entities to the base
    /// read-only set, so both views share one DbSet.
    /// </summary>
    DbSet<TEntity> IEfcRepositoryEntityId<TContext, TEntity, TKey>.Entities => base.Entities;

    /// <summary>
    /// The context exposed through the interface is the same one the base class holds; this class
    /// adds no context of its own.
    /// </summary>
    TContext IEfcRepositoryEntityId<TContext, TEntity, TKey>.DbContext => base.DbContext;

    #endregion
}
