/*
 * Looks up entities whose Id is in a given key list, using the DbSet and context that an
 * implementer exposes. The synchronous and asynchronous default methods work the same way: they
 * run guard checks, then pass a hand-built expression tree to Where and read the results into a
 * list.
 */
using System.Collections.Generic;
using IxvoFen.Framework.Entity.Key.Base;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace IxvoFen.Framework.Repository.Id.Efc.Services
{
    public interface IEfcRepositoryEntityId<TContext, TEntity, TKey>
        where TEntity : class, IIdEntity<TKey>, new()
    {
        DbSet<TEntity> Entities { get; }
        TContext DbContext { get; }
        /// <summary>
        /// Throws a plain Exception when DbContext, Entities or keyValues is null; DbContext is
        /// only checked here and plays no part in the query.
        /// </summary>
        IEnumerable<TEntity> GetByIds(IEnumerable<TKey> keyValues)
        {
            if (this.DbContext == null) throw new Exception("Context is null");
            if (this.Entities == null) throw new Exception("Entities is null");
            if (keyValues == null) throw new Exception("keyValues is null");

            var parameter = Expression.Parameter(typeof(TEntity), "x");
            // Builds the body of x => keyValues.Contains(x.Id), reading Id through IIdEntity<TKey>
            // so it fits any TEntity meeting the constraint; EF Core can translate this form to an
            // SQL IN list.
            var body = Expression.Call(
                typeof(Enumerable),
                "Contains",
                new Type[] { typeof(TKey) },
                Expression.Constant(keyValues),
                Expression.Property(parameter, typeof(IIdEntity<TKey>), "Id")
            );
            // ToList runs the query at once; an empty key list gives an empty result, and
            // duplicate keys still return each matching row once.
            return this.Entities.Where(Expression.Lambda<Func<TEntity, bool>>(body, parameter)).ToList();
        }


        public async Task<IEnumerable<TEntity>> GetByIdsAsync(IEnumerable<TKey> keyValues)
        {
            if (this.DbContext == null) throw new Exception("Context is null");
            if (this.Entities == null) throw new Exception("Entities is null");
            if (keyValues == null) throw new Exception("keyValues is null");

            var parameter = Expression.Parameter(typeof(TEntity), "x");
            var body = Expression.Call(
                typeof(Enumerable),
                "Contains",
                new Type[] { typeof(TKey) },
                Expression.Constant(keyValues),
                Expression.Property(parameter, typeof(IIdEntity<TKey>), "Id")
            );
            // Uses the same predicate as GetByIds, awaited through EF Core's ToListAsync.
            return await this.Entities.Where(Expression.Lambda<Func<TEntity, bool>>(body, parameter)).ToListAsync();
        }
    }
}
