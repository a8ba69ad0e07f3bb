/*
 * Adapts entity-level bulk save callbacks to the DTO-based SaveRange and SaveRangeAsync overloads
 * of the same class, and adds a JSON-string layer on top. Each entity wrapper receives a tuple of
 * create DTOs, update DTOs and delete ids. It maps the DTOs to entities with getEntityFunc, loads
 * the delete entities by id, runs the save callback, and maps the returned entities back to DTO
 * arrays. SaveRangeMinAsync turns JSON strings into DTOs, runs them through SaveRangeAsync, then
 * serializes the result DTOs back to strings; its entity overload nests the entity mapping inside
 * that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;

using IxvoFen.Framework.Repository.Model.Results;
using IxvoFen.Framework.Repository.Model.Params;

using IxvoFen.Framework.Business.Dto.Request;
using IxvoFen.Framework.Business.Dto.Response;
using IxvoFen.Framework.Business.Provider.Services;

namespace IxvoFen.Framework.Business.Provider.Repository.Services
{
    public abstract partial class BusinessRepositoryService<TDto, TRepository> : BusinessService<TDto> where TDto : class
    {
        #region SaveRange

        /// <summary>
        /// Synchronous entity wrapper: the inner lambda is the DTO-tuple callback passed to the
        /// three-type-argument SaveRange overload.
        /// </summary>
        protected TResponse SaveRange<TRequest, TResponse, TId, TEntity>(
            TRequest request,
            Func<MSaveRangeParams<TEntity>, MSaveRangeResults<TEntity>> func,
            Func<TDto, bool, TEntity> getEntityFunc,
            Func<TId[], IEnumerable<TEntity>> getDelEntitiesFunc,
            Func<TEntity, TDto> getDtoFunc
        )
            where TRequest : MDtoRequestRanges<TDto, TId>
            where TResponse : MDtoResponseRanges<TDto>, new()
        {
            return SaveRange<TRequest, TResponse, TId>(
                request,
                o =>
                {
                    // Select is lazy, so getEntityFunc runs only when func enumerates these
                    // sequences, and again on each further enumeration. The flag is false for
                    // creates and true for updates, and a null DTO array becomes an empty list
                    // rather than null. Example: two create DTOs and one update DTO give calls
                    // with false twice and with true once.
                    var createEntities = o.Item1?.Select(x => getEntityFunc(x, false)) ?? new List<TEntity>();
                    var updateEntities = o.Item2?.Select(x => getEntityFunc(x, true)) ?? new List<TEntity>();
                    // Item3 holds the delete ids, passed as one array; with no getDelEntitiesFunc,
                    // DeleteEntities stays null rather than empty.
                    var deleteEntities = getDelEntitiesFunc?.Invoke(o.Item3);

                    var r = func(new MSaveRangeParams<TEntity> { CreateEntities = createEntities, UpdateEntities = updateEntities, DeleteEntities = deleteEntities });

                    // ToArray forces each returned entity through getDtoFunc before the tuple
                    // leaves the lambda; a null result or a null list gives a null array in that
                    // slot.
                    var rc = r?.CreateEntities?.Select(e => getDtoFunc(e)).ToArray();
                    var ru = r?.UpdateEntities?.Select(e => getDtoFunc(e)).ToArray();
                    var rd = r?.DeleteEntities?.Select(e => getDtoFunc(e)).ToArray();

                    // Slot order is create, update, delete, matching the order of the input tuple.
                    return new(rc, ru, rd);
                }
            );
        }

        /// <summary>
        /// Asynchronous twin of SaveRange: the mapping is the same, but the delete lookup and the
        /// save step are awaited.
        /// </summary>
        protected async Task<TResponse> SaveRangeAsync<TRequest, TResponse, TId, TEntity>(
            TRequest request,
            Func<MSaveRangeParams<TEntity>, Task<MSaveRangeResults<TEntity>>> func,
            Func<TDto, bool, TEntity> getEntityFunc,
            Func<TId[], Task<IEnumerable<TEntity>>> getDelEntitiesFunc,
            Func<TEntity, TDto> getDtoFunc
        )
            where TRequest : MDtoRequestRanges<TDto, TId>
            where TResponse : MDtoResponseRanges<TDto>, new()
        {
            return await SaveRangeAsync<TRequest, TResponse, TId>(
                request,
                async o =>
                {
                    var createEntities = o.Item1?.Select(x => getEntityFunc(x, false)) ?? new List<TEntity>();
                    var updateEntities = o.Item2?.Select(x => getEntityFunc(x, true)) ?? new List<TEntity>();
                    // A missing getDelEntitiesFunc is replaced by a completed task of null, so
                    // there is always a task to await and DeleteEntities ends up null.
                    var deleteEntities = await (getDelEntitiesFunc?.Invoke(o.Item3) ?? Task.FromResult<IEnumerable<TEntity>>(null));

                    // The create and update entities are still unevaluated queries here and are
                    // built only as func enumerates them.
                    var r = await func(new MSaveRangeParams<TEntity> { CreateEntities = createEntities, UpdateEntities = updateEntities, DeleteEntities = deleteEntities });

                    var rc = r?.CreateEntities?.Select(e => getDtoFunc(e)).ToArray();
                    var ru = r?.UpdateEntities?.Select(e => getDtoFunc(e)).ToArray();
                    var rd = r?.DeleteEntities?.Select(e => getDtoFunc(e)).ToArray();

                    return new Tuple<TDto[], TDto[], TDto[]>(rc, ru, rd);
                }
            );
        }

        #endregion

        #region SaveRangeMin

        /// <summary>
        /// String-level layer: the request carries JSON strings, and the DTO-tuple callback func
        /// runs through SaveRangeAsync on a DTO request built from them.
        /// </summary>
        protected async Task<MMinResponseRanges> SaveRangeMinAsync<TRequest, TId>(
            TRequest request,
            Func<Tuple<TDto[], TDto[], TId[]>, Task<Tuple<TDto[], TDto[], TDto[]>>> func,
            JsonSerializerOptions so)
            where TRequest : MMinRequestRanges<TId>
        {
            // Each JSON string in Create and Update is deserialized into one TDto with the same
            // options used for the reply. Delete ids are copied unchanged. A null request gives a
            // request with every field null.
            var req = new MDtoRequestRanges<TDto, TId>
            {
                CreateData = request?.CD?.Select(x => JsonSerializer.Deserialize<TDto>(x, so)).ToArray(),
                UpdateData = request?.UD?.Select(x => JsonSerializer.Deserialize<TDto>(x, so)).ToArray(),
                DeleteIds = request?.DI
            };

            // Rebuilding the request as MDtoRequestRanges lets the DTO-level SaveRangeAsync drive
            // func, and the result comes back as MDtoResponseRanges of TDto.
            var res = await SaveRangeAsync<MDtoRequestRanges<TDto, TId>, MDtoResponseRanges<TDto>, TId>(req, func);

            // Each returned item is serialized back to a JSON string with the same options. The
            // totals, status and message are copied as they stand, and a null response leaves
            // every field null.
            var mres = new MMinResponseRanges
            {
                CD = res?.CreatedData?.Select(x => JsonSerializer.Serialize(x, so)).ToArray(),
                UD = res?.UpdatedData?.Select(x => JsonSerializer.Serialize(x, so)).ToArray(),
                DD = res?.DeletedData?.Select(x => JsonSerializer.Serialize(x, so)).ToArray(),
                TC = res?.TotalCreated,
                TU = res?.TotalUpdated,
                TD = res?.TotalDeleted,
                IsSuccess = res?.IsSuccess ?? false,
                Message = res?.Message
            };

            return mres;
        }

        /// <summary>
        /// Entity-level version of the string layer: the lambda below is the DTO-tuple callback
        /// given to the other SaveRangeMinAsync. Data flows from JSON to DTO to entity and back,
        /// with so used for both JSON directions.
        /// </summary>
        protected async Task<MMinResponseRanges> SaveRangeMinAsync<TRequest, TId, TEntity>(
            TRequest request,
            Func<MSaveRangeParams<TEntity>, Task<MSaveRangeResults<TEntity>>> func,
            Func<TDto, bool, TEntity> getEntityFunc,
            Func<TId[], Task<IEnumerable<TEntity>>> getDelEntitiesFunc,
            Func<TEntity, TDto> getDtoFunc,
            JsonSerializerOptions so)
            where TRequest : MMinRequestRanges<TId>
        {
            return await SaveRangeMinAsync<TRequest, TId>(
                request,
                async o =>
                {
                    var createEntities = o.Item1?.Select(x => getEntityFunc(x, false)) ?? new List<TEntity>();
                    var updateEntities = o.Item2?.Select(x => getEntityFunc(x, true)) ?? new List<TEntity>();
                    // The null handling matches SaveRangeAsync: with no delete loader,
                    // DeleteEntities is null.
                    var deleteEntities = await (getDelEntitiesFunc?.Invoke(o.Item3) ?? Task.FromResult<IEnumerable<TEntity>>(null));

                    var r = await func(new MSaveRangeParams<TEntity> { CreateEntities = createEntities, UpdateEntities = updateEntities, DeleteEntities = deleteEntities });

                    // Returned entities become DTOs here, and the outer SaveRangeMinAsync then
                    // serializes each of them to a JSON string with so.
                    var rc = r?.CreateEntities?.Select(e => getDtoFunc(e)).ToArray();
                    var ru = r?.UpdateEntities?.Select(e => getDtoFunc(e)).ToArray();
                    var rd = r?.DeleteEntities?.Select(e => getDtoFunc(e)).ToArray();

                    return new Tuple<TDto[], TDto[], TDto[]>(rc, ru, rd);
                },
                so
            );
        }

        #endregion
    }
}
