/*
 * Declares the writes that sit beside the inherited reads. Create, update and delete each work on
 * one entity or a range and have an async twin, and the batch saves take MSaveRangeParams and
 * return MSaveRangeResults.
 */
using IxvoFen.Framework.Repository.Model.Params;
using IxvoFen.Framework.Repository.Model.Results;

namespace IxvoFen.Framework.Repository.Services;

/// <summary>
/// The writes of a repository over one entity set, beside its reads.
/// </summary>
public interface IRepositoryEntityMgmt<TEntity> : IRepositoryEntityReadOnly<TEntity> where TEntity : class
{
    TEntity Create(TEntity entity);
    Task<TEntity> CreateAsync(TEntity entity);
    IEnumerable<TEntity> CreateRange(IEnumerable<TEntity> entities);
    Task<IEnumerable<TEntity>> CreateRangeAsync(IEnumerable<TEntity> entities);

    TEntity Update(TEntity entity);
    Task<TEntity> UpdateAsync(TEntity reqEntity);
    /// <summary>
    /// Takes the loaded row and the request values separately, the same pair of entities that
    /// EntityMethods.ApplyValues works on.
    /// </summary>
    TEntity Update(TEntity dbEntity, TEntity reqEntity);
    Task<TEntity> UpdateAsync(TEntity dbEntity, TEntity reqEntity);
    IEnumerable<TEntity> UpdateRange(IEnumerable<TEntity> entities);
    Task<IEnumerable<TEntity>> UpdateRangeAsync(IEnumerable<TEntity> entities);

    TEntity Delete(TEntity entity);
    Task<TEntity> DeleteAsync(TEntity entity);
    IEnumerable<TEntity> DeleteRange(IEnumerable<TEntity> entities);
    Task<IEnumerable<TEntity>> DeleteRangeAsync(IEnumerable<TEntity> entities);

    MSaveRangeResults<TEntity> SaveRange(MSaveRangeParams<TEntity> data);
    Task<MSaveRangeResults<TEntity>> SaveRangeAsync(MSaveRangeParams<TEntity> data);
    MSaveRangeResults<TEntity> SaveRangeTransaction(MSaveRangeParams<TEntity> data);
    /// <summary>
    /// OrderService.SaveTransactionAsync sends every batch save through this async transaction
    /// form.
    /// </summary>
    Task<MSaveRangeResults<TEntity>> SaveRangeTransactionAsync(MSaveRangeParams<TEntity> data);

    /// <summary>
    /// The work is passed as a delegate so that it runs within the transaction.
    /// </summary>
    void ExecuteTransaction(Action func);
    Task ExecuteTransactionAsync(Func<Task> func);
}
