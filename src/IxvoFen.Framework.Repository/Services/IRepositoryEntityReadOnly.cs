namespace IxvoFen.Framework.Repository.Services;

/// <summary>
/// The reads of a repository over one entity set.
/// </summary>
public interface IRepositoryEntityReadOnly<TEntity> : IRepositoryEntity<TEntity> where TEntity : class
{
    IEnumerable<TEntity> GetAll();
    Task<IEnumerable<TEntity>> GetAllAsync();
    TEntity GetById(params object[] keyValues);
    Task<TEntity> GetByIdAsync(params object[] keyValues);
}
