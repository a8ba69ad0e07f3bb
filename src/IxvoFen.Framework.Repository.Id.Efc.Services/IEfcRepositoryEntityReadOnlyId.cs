using IxvoFen.Framework.Repository.Services;
using IxvoFen.Framework.Entity.Key.Base;

namespace IxvoFen.Framework.Repository.Id.Efc.Services
{
    /// <summary>
    /// The reads of IRepositoryEntityReadOnly&lt;TEntity&gt; with the Id lookups.
    /// </summary>
    public interface IEfcRepositoryEntityReadOnlyId<TContext, TEntity, TKey> :
        IRepositoryEntityReadOnly<TEntity>, IEfcRepositoryEntityId<TContext, TEntity, TKey>
        where TEntity : class, IIdEntity<TKey>, new()
    {
    }
}
