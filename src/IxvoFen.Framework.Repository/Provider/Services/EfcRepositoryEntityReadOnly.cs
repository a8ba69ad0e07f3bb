/*
 * Read operations over the inherited entity set: loading everything, finding by primary key, and a
 * paging helper for derived repositories. Each public method throws a plain Exception when the
 * set, the context or the key array it uses is null.
 */
using Microsoft.EntityFrameworkCore;

using IxvoFen.Framework.Paging.Provider.Response;
using IxvoFen.Framework.Paging.Request;
using IxvoFen.Framework.Repository.Services;

namespace IxvoFen.Framework.Repository.Provider.Services;

public abstract class EfcRepositoryEntityReadOnly<TContext, TEntity> : EfcRepositoryEntity<TContext, TEntity>, IRepositoryEntityReadOnly<TEntity> where TContext : DbContext where TEntity : class, new()
{
    protected EfcRepositoryEntityReadOnly(TContext context, DbSet<TEntity> set) : base(context, set)
    {
    }

    public IEnumerable<TEntity> GetAll()
    {
        if (Entities == null) throw new Exception("EntitySet is null");

        // ToList runs the query and loads the whole table into memory.
        return Entities.ToList();
    }
    public async Task<IEnumerable<TEntity>> GetAllAsync()
    {
        if (Entities == null) throw new Exception("EntitySet is null");

        var result = await Entities.ToListAsync();

        return result;
    }

    public async Task<TEntity?> GetByIdAsync(params object[] keyValues)
    {
        if (DbContext == null) throw new Exception("Context is null");
        if (Entities == null) throw new Exception("Entities is null");
        if (keyValues == null) throw new Exception("keyValues is null");

        // FindAsync first checks entities the context already tracks and queries the database only
        // when none matches; key values must follow the primary key's property order, the order
        // GetKeyParts produces.
        return await Entities.FindAsync(keyValues);
    }
    public TEntity? GetById(params object[] keyValues)
    {
        if (DbContext == null) throw new Exception("Context is null");
        if (Entities == null) throw new Exception("Entities is null");
        if (keyValues == null) throw new Exception("keyValues is null");

        return Entities.Find(keyValues);
    }
    /// <summary>
    /// Counts the full query first, then fetches one page, in two round trips. Pages are 1-based:
    /// PageNumber 3 with PageSize 10 skips 20 rows and takes rows 21 to 30, and PageNumber 1 skips
    /// none.
    /// </summary>
    protected async Task<PagedList<TEntity>> GetFilteredItems(IQueryable<TEntity> query, IPagingParameters filter)
    {
        var count = await query.CountAsync();
        var data = await query.Skip((filter.PageNumber - 1) * filter.PageSize).Take(filter.PageSize).ToListAsync();
        return new PagedList<TEntity>(data, count, filter.PageNumber, filter.PageSize);
    }
}
