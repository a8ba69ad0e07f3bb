/*
 * Holds the DbContext and DbSet that derived repositories read and write; the constructor sets
 * both once, and the private setters keep derived classes from replacing them.
 */
using Microsoft.EntityFrameworkCore;

using IxvoFen.Framework.Repository.Services;

namespace IxvoFen.Framework.Repository.Provider.Services;

public abstract class EfcRepositoryEntity<TContext, TEntity> : IRepositoryEntity<TEntity> where TContext : DbContext where TEntity : class, new()
{
    public TContext DbContext { get; private set; }

    public DbSet<TEntity> Entities { get; private set; }

    public EfcRepositoryEntity(TContext context, DbSet<TEntity> set)
    {
        DbContext = context;

        Entities = set;
    }
}
