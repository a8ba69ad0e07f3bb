/*
 * Abstract base for business services working on DTOs whose repository must implement
 * IRepositoryEntityMgmt for the entity type.
 */
using IxvoFen.Framework.Repository.Model;
using IxvoFen.Framework.Repository.Services;

namespace IxvoFen.Framework.Business.Provider.Repository.Services
{
    public abstract class BusinessRepositoryMgmtService<TDto, TEntity, TId, TRepository> : BusinessRepositoryService<TDto, TRepository> 
        where TDto:class
        where TEntity: class 
        where TRepository : IRepositoryEntityMgmt<TEntity>
    {
        /// <summary>
        /// Passes the repository to the base service unchanged.
        /// </summary>
        protected BusinessRepositoryMgmtService(TRepository repository) : base(repository)
        {
        }
    }
}
