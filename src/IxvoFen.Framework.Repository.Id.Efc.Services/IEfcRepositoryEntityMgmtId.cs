/*
 * Declares repository contracts that join the generic management interface with the Id lookups of
 * IEfcRepositoryEntityId, so implementers inherit GetByIds and GetByIdsAsync. The five-parameter
 * form adds operations that save a parent entity together with a list of sub-entities. Each of
 * these comes in synchronous and asynchronous form, and in plain and transaction-named variants.
 */
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq.Expressions;

using IxvoFen.Framework.Repository.Services;
using IxvoFen.Framework.Entity.Key.Base;
using System.Threading.Tasks;

namespace IxvoFen.Framework.Repository.Id.Efc.Services
{
    /// <summary>
    /// IRepositoryEntityMgmt&lt;TEntity&gt; with the Id lookups.
    /// </summary>
    public interface IEfcRepositoryEntityMgmtId<TContext, TEntity, TKey> :
        IRepositoryEntityMgmt<TEntity>, IEfcRepositoryEntityId<TContext, TEntity, TKey>
        where TEntity : class, IIdEntity<TKey>, new()
    {
    }

    /// <summary>
    /// TSubEntity has its own key type TSubKey, separate from the parent's TKey, and must also be a
    /// class with a parameterless constructor that implements IIdEntity&lt;TSubKey&gt;.
    /// </summary>
    public interface IEfcRepositoryEntityMgmtId<TContext, TEntity, TKey, TSubEntity, TSubKey> : 
        IRepositoryEntityMgmt<TEntity>, IEfcRepositoryEntityId<TContext, TEntity, TKey>
        where TEntity : class, IIdEntity<TKey>, new()
        where TSubEntity : class, IIdEntity<TSubKey>, new()
    {
        /// <summary>
        /// beforeSaveSubAct receives the parent entity and the sub-entity list and returns a list
        /// of sub-entities; the result pairs the parent with a sub-entity sequence.
        /// </summary>
        Tuple<TEntity, IEnumerable<TSubEntity>> Create(TEntity entity, List<TSubEntity> subEntities,
            Func<TEntity, List<TSubEntity>, List<TSubEntity>> beforeSaveSubAct);
        Task<Tuple<TEntity, IEnumerable<TSubEntity>>> CreateAsync(TEntity entity, List<TSubEntity> subEntities,
            Func<TEntity, List<TSubEntity>, List<TSubEntity>> beforeSaveSubAct);

        /// <summary>
        /// Updaate takes two sub-entity lists, subEntities and updateEntities, and returns the
        /// parent with two sub-entity sequences.
        /// </summary>
        Tuple<TEntity, IEnumerable<TSubEntity>, IEnumerable<TSubEntity>> Updaate(TEntity entity, List<TSubEntity> subEntities, List<TSubEntity> updateEntities,
            Func<TEntity, List<TSubEntity>, List<TSubEntity>> beforeSaveSubAct);
        Task<Tuple<TEntity, IEnumerable<TSubEntity>, IEnumerable<TSubEntity>>> UpdaateAsync(TEntity entity, List<TSubEntity> subEntities, List<TSubEntity> updateEntities,
            Func<TEntity, List<TSubEntity>, List<TSubEntity>> beforeSaveSubAct);

        /// <summary>
        /// The WithTransaction methods have the same parameters and result types as Create and
        /// Updaate.
        /// </summary>
        Tuple<TEntity, IEnumerable<TSubEntity>> CreateWithTransaction(TEntity entity, List<TSubEntity> subEntities,
            Func<TEntity, List<TSubEntity>, List<TSubEntity>> beforeSaveSubAct);
        Tuple<TEntity, IEnumerable<TSubEntity>, IEnumerable<TSubEntity>> UpdateWithTransaction(TEntity entity, List<TSubEntity> subEntities, List<TSubEntity> updateEntities,
            Func<TEntity, List<TSubEntity>, List<TSubEntity>> beforeSaveSubAct);

        Task<Tuple<TEntity, IEnumerable<TSubEntity>>> CreateWithTransactionAsync(TEntity entity, List<TSubEntity> subEntities,
            Func<TEntity, List<TSubEntity>, List<TSubEntity>> beforeSaveSubAct);
        Task<Tuple<TEntity, IEnumerable<TSubEntity>, IEnumerable<TSubEntity>>> UpdateWithTransactionAsync(TEntity entity, List<TSubEntity> subEntities, List<TSubEntity> updateEntities,
            Func<TEntity, List<TSubEntity>, List<TSubEntity>> beforeSaveSubAct);
    }
}
