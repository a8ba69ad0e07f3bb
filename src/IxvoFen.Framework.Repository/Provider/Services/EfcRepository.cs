/*
 * Minimal repository base that only holds a DbContext for derived classes; it stages and saves
 * nothing itself.
 */
using Microsoft.EntityFrameworkCore;

using IxvoFen.Framework.Repository.Services;

namespace IxvoFen.Framework.Repository.Provider.Services;

public class EfcRepository<TContext> : IRepository where TContext : DbContext
{
    protected TContext DbContext { get; set; }

    public EfcRepository(TContext dbContext)
    {
        DbContext = dbContext;
    }
}
