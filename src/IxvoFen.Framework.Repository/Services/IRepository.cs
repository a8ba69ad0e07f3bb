/*
 * Empty marker interfaces; IRepositoryEntity<TEntity> restricts TEntity to reference types.
 */
namespace IxvoFen.Framework.Repository.Services;

public interface IRepository
{
}

public interface IRepositoryEntity<TEntity> where TEntity : class
{
}
