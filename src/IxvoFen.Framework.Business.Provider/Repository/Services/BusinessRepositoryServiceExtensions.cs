#region

using IxvoFen.Framework.Repository.Model.Params;
using IxvoFen.Framework.Repository.Model.Results;

#pragma warning disable CS8632

#endregion

namespace IxvoFen.Framework.Business.Provider.Repository.Services
{
    /// <summary>
    ///     The entity mapping that the entity forms of SaveRangeAsync share.
    /// </summary>
    public static class BusinessRepositoryServiceExtensions
    {
        #region SaveRange

        /// <summary>
        ///     Hàm thực thi
        /// </summary>
        /// <param name="tuple">Dữ liệu dòng giao dịch</param>
        /// <param name="getEntityFunc">Hàm chuyển dữ liệu sang dữ liệu kho</param>
        /// <param name="getDelEntitiesFunc">Hàm lấy các dữ liệu kho cần xóa</param>
        /// <param name="func">Hàm lưu các dữ liệu kho</param>
        /// <param name="getDtoFunc">Hàm chuyển dữ liệu kho sang dữ liệu</param>
        /// <typeparam name="TDto">Kiểu dữ liệu</typeparam>
        /// <typeparam name="TId">Kiểu dữ liệu Id</typeparam>
        /// <typeparam name="TEntity">Kiểu dữ liệu kho</typeparam>
        public static async Task<Tuple<TDto[]?, TDto[]?, TDto[]?>> SaveRangeAsync<TDto, TId, TEntity>(
            Tuple<TDto[]?, TDto[]?, TId[]?> tuple,
            Func<TDto, bool, TEntity> getEntityFunc,
            Func<TId[]?, Task<IEnumerable<TEntity>>>? getDelEntitiesFunc,
            Func<MSaveRangeParams<TEntity>, Task<MSaveRangeResults<TEntity>>> func,
            Func<TEntity, TDto> getDtoFunc)
        {
            // Null create or update arrays become empty lists, so the save function always gets
            // non-null create and update sequences. These are lazy Select queries, so
            // getEntityFunc runs only when the save function enumerates them, and again on each
            // extra enumeration. The flag passed is false for new records and true for changed
            // ones.
            var createEntities = tuple.Item1?.Select(x => getEntityFunc(x, false)) ?? new List<TEntity>();
            var updateEntities = tuple.Item2?.Select(x => getEntityFunc(x, true)) ?? new List<TEntity>();
            // With no delete lookup given, DeleteEntities is null rather than empty, unlike the
            // create and update sequences; the lookup receives the key array even when that array
            // is null.
            var deleteEntities = await (getDelEntitiesFunc?.Invoke(tuple.Item3) ?? Task.FromResult<IEnumerable<TEntity>>(null));

            var result = await func(new MSaveRangeParams<TEntity>
            {
                CreateEntities = createEntities,
                UpdateEntities = updateEntities,
                DeleteEntities = deleteEntities
            });
            // Each part of the result may be null, either because the save result is null or
            // because that part is missing. The tuple then holds null in that slot, so callers
            // must check every item.
            var createDtos = result?.CreateEntities?.Select(e => getDtoFunc(e)).ToArray();
            var updateDtos = result?.UpdateEntities?.Select(e => getDtoFunc(e)).ToArray();
            var deleteDtos = result?.DeleteEntities?.Select(e => getDtoFunc(e)).ToArray();
            // The order of the items is fixed: created, then updated, then deleted, matching the
            // order of the input tuple.
            return new Tuple<TDto[]?, TDto[]?, TDto[]?>(createDtos, updateDtos, deleteDtos);
        }

        #endregion
    }
}
