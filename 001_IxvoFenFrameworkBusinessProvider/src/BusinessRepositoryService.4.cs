#region

using IxvoFen.Framework.Business.Dto.Request;
using IxvoFen.Framework.Business.Dto.Response;
using IxvoFen.Framework.Business.Provider.Services;
using IxvoFen.Framework.Repository.Model.Params;
using IxvoFen.Framework.Repository.Model.Results;
using static IxvoFen.Framework.Business.Provider.Methods.ExceptionMethods;

#pragma warning disable CS8632

#endregion

namespace IxvoFen.Framework.Business.Provider.Repository.Services
{
    /// <summary>
    ///     Dịch vụ tác vụ xử lý dữ liệu Repository
    /// </summary>
    /// <typeparam name="TDto">Kiểu dữ liệu</typeparam>
    /// <typeparam name="TRepository">Kiểu kho xử lí dữ liệu</typeparam>
    public abstract partial class BusinessRepositoryService<TDto, TRepository> : BusinessService<TDto>
        where TDto : class?
    {
        /// <summary>
        ///     Tìm tất cả dữ liệu
        /// </summary>
        /// <param name="request">Dữ liệu yêu cầu thư viện</param>
        /// <param name="func">Hàm thực thi</param>
        /// <param name="allowAll">Cho phép tìm tất cả</param>
        protected async Task<TResponse> AllAsync<TRequest, TResponse>(TRequest request,
            Func<Task<TDto[]>> func,
            bool allowAll = true)
            where TRequest : MDtoRequest
            where TResponse : MDtoResponseRange<TDto>, new()
        {
            // This name is passed to GetResponse on every reply path so each reply is tagged with
            // the method that made it.
            var nameof = "AllAsync";
            var keyName = "tất cả";

            try
            {
                var data = await func();
                // Only a null array counts as not found; an empty array is still a success.
                if (data is not null)
                {
                    return new TResponse
                    {
                        IsSuccess = true,
                        Data = data,
                        Message = $"Tìm {keyName} {ContextName} thành công!"
                    }.GetResponse(nameof);
                }

                return new TResponse
                {
                    IsSuccess = false,
                    Message = $"Không tìm thấy {keyName} dữ liệu {ContextName}!"
                }.GetResponse(nameof);
            }
            catch (Exception ex)
            {
                // Every exception from the function is caught and turned into a failure reply
                // whose message is built from the exception and the request, so this method does
                // not throw for failures inside func.
                return new TResponse
                {
                    IsSuccess = false,
                    Data = default,
                    Message = ex.GetMessages($"Tìm {keyName} {ContextName} thất bại!", request)
                }.GetResponse(nameof);
            }
        }

        /// <summary>
        ///     Tạo dữ liệu
        /// </summary>
        /// <param name="request">Dữ liệu yêu cầu thư viện</param>
        /// <param name="func">Hàm thực thi</param>
        /// <typeparam name="TModel">Kiểu dữ liệu gói dữ liệu</typeparam>
        /// <typeparam name="TRequest">Kiểu dữ liệu phản hồi</typeparam>
        /// <typeparam name="TResponse">Kiểu dữ liệu yêu cầu</typeparam>
        protected async Task<TResponse> CreateAsync<TModel, TRequest, TResponse>(TRequest request,
            Func<TModel, Task<TModel>> func)
            where TModel : class?, TDto
            where TRequest : MDtoRequest<TModel>
            where TResponse : MDtoResponse<TModel>, new()
        {
            var nameof = "CreateAsync";

            try
            {
                // A null request is treated like a request with no data, so it gets the plain "no
                // data" reply rather than an exception.
                var entity = request?.Data;
                if (entity is null)
                {
                    return new TResponse
                    {
                        IsSuccess = false,
                        Data = default,
                        Message = $"Không có dữ liệu {ContextName} để thêm!"
                    }.GetResponse(nameof);
                }

                // A non-blank message means a required field is missing, and the record is never
                // passed to the save function.
                var message = GetSaveRequiredMessages(entity);
                if (!string.IsNullOrWhiteSpace(message))
                    return new TResponse
                    {
                        IsSuccess = false,
                        Message = message
                    }.GetResponse(nameof);

                var model = await func(entity);
                return new TResponse
                {
                    IsSuccess = true,
                    Data = model,
                    Message = $"Thêm {ContextName} thành công!"
                }.GetResponse(nameof);
            }
            catch (Exception ex)
            {
                return new TResponse
                {
                    IsSuccess = false,
                    Data = default,
                    Message = ex.GetMessages($"Thêm {ContextName} thất bại!", request)
                }.GetResponse(nameof);
            }
        }

        /// <summary>
        ///     Tạo dữ liệu
        /// </summary>
        /// <param name="request">Dữ liệu yêu cầu thư viện</param>
        /// <param name="func">Hàm thực thi</param>
        /// <typeparam name="TRequest">Kiểu dữ liệu phản hồi</typeparam>
        /// <typeparam name="TResponse">Kiểu dữ liệu yêu cầu</typeparam>
        protected async Task<TResponse> CreateRangeAsync<TRequest, TResponse>(TRequest request,
            Func<TDto[], Task<TDto[]>> func)
            where TRequest : MDtoRequestRange<TDto>
            where TResponse : MDtoResponseRange<TDto>, new()
        {
            var nameof = "CreateRangeAsync";
            // The count is taken before the try block so the failure message in the catch can
            // still show it; it is 0 when the request or its array is null.
            var total = request?.Data?.Length ?? 0;

            try
            {
                var array = request?.Data;
                // Both a null array and an empty array are rejected before the required-field
                // check, so the save function never gets an empty batch.
                if (array is null || array.Any() == false)
                {
                    return new TResponse
                    {
                        IsSuccess = false,
                        Data = default,
                        Message = $"Không có các dữ liệu {ContextName} để thêm!"
                    }.GetResponse(nameof);
                }

                // Required fields are checked for the whole batch first; any non-blank message
                // rejects every record and nothing is saved.
                var message = GetSaveRequiredMessages(array);
                if (!string.IsNullOrWhiteSpace(message))
                    return new TResponse
                    {
                        IsSuccess = false,
                        Message = message
                    }.GetResponse(nameof);

                var values = await func(array);
                return new TResponse
                {
                    IsSuccess = true,
                    Total = total,
                    Data = values,
                    Message = $"Thêm {total} {ContextName} thành công!"
                }.GetResponse(nameof);
            }
            catch (Exception ex)
            {
                return new TResponse
                {
                    IsSuccess = false,
                    Data = default,
                    Message = ex.GetMessages($"Thêm {total} {ContextName} thất bại!", request)
                }.GetResponse(nameof);
            }
        }

        /// <summary>
        ///     Xóa dữ liệu
        /// </summary>
        /// <param name="request">Dữ liệu yêu cầu thư viện</param>
        /// <param name="func">Hàm thực thi</param>
        /// <typeparam name="TRequest">Kiểu dữ liệu phản hồi</typeparam>
        /// <typeparam name="TResponse">Kiểu dữ liệu yêu cầu</typeparam>
        /// <typeparam name="TId">Kiểu dữ liệu Id</typeparam>
        protected async Task<TResponse> DeleteAsync<TRequest, TResponse, TId>(TRequest request,
            Func<TId, Task<TDto>> func)
            where TRequest : MDtoRequestDelete<TId>
            where TResponse : MDtoResponse<TDto>, new()
        {
            var nameof = "DeleteAsync";
            // The key is read before the try block, so a null request throws to the caller instead
            // of becoming a failure reply.
            var id = request.Id;

            try
            {
                // A non-blank message from the key check stops the delete before the delete
                // function is called.
                var message = GetDeleteMessages(id, "Id");
                if (!string.IsNullOrWhiteSpace(message))
                    return new TResponse
                    {
                        IsSuccess = false,
                        Message = message
                    }.GetResponse(nameof);

                var data = await func(id);
                // A null result from the delete function means no record had this key, and the
                // reply is a failure naming the key.
                if (data is not null)
                {
                    return new TResponse
                    {
                        IsSuccess = true,
                        Data = data,
                        Message = $"Xóa {ContextName} {id} thành công!"
                    }.GetResponse(nameof);
                }

                return new TResponse
                {
                    IsSuccess = false,
                    Message = $"Không tìm thấy {ContextName}: {id}"
                }.GetResponse(nameof);
            }
            catch (Exception ex)
            {
                return new TResponse
                {
                    IsSuccess = false,
                    Data = default,
                    Message = ex.GetMessages($"Xóa {ContextName} {id} thất bại!", request)
                }.GetResponse(nameof);
            }
        }

        /// <summary>
        ///     Xóa dữ liệu
        /// </summary>
        /// <param name="request">Dữ liệu yêu cầu thư viện</param>
        /// <param name="func">Hàm thực thi</param>
        /// <typeparam name="TRequest">Kiểu dữ liệu phản hồi</typeparam>
        /// <typeparam name="TResponse">Kiểu dữ liệu yêu cầu</typeparam>
        /// <typeparam name="TId">Kiểu dữ liệu Id</typeparam>
        protected async Task<TResponse> DeleteRangeAsync<TRequest, TResponse, TId>(TRequest request,
            Func<TId[], Task<TDto[]>> func)
            where TRequest : MDtoRequestDeleteRange<TId>
            where TResponse : MDtoResponseRange<TDto>, new()
        {
            var nameof = "DeleteRangeAsync";
            // Total stays null when the request or its key array is null, so the failure message
            // then has an empty count.
            var total = request?.Id?.Length;

            try
            {
                // Unlike the total above, this reads the request without a null check; a null
                // request throws here and the catch turns it into a failure reply.
                var ids = request.Id;

                var message = GetDeleteMessages(ids);
                if (!string.IsNullOrWhiteSpace(message))
                    return new TResponse
                    {
                        IsSuccess = false,
                        Message = message
                    }.GetResponse(nameof);

                var data = await func(ids);
                return new TResponse
                {
                    IsSuccess = true,
                    Total = data?.Length,
                    Data = data,
                    Message = $"Tìm tất cả {ContextName} thành công!"
                }.GetResponse(nameof);
            }
            catch (Exception ex)
            {
                return new TResponse
                {
                    IsSuccess = false,
                    Data = default,
                    Message = ex.GetMessages($"Xóa {total} {ContextName} thất bại!", request)
                }.GetResponse(nameof);
            }
        }

        #region SaveRange

        /// <summary>
        ///     Hàm thực thi
        /// </summary>
        /// <param name="tuple">Dữ liệu dòng giao dịch</param>
        /// <param name="getEntityFunc">Hàm chuyển dữ liệu sang dữ liệu kho</param>
        /// <param name="getDelEntitiesFunc">Hàm lấy các dữ liệu kho cần xóa</param>
        /// <param name="func">Hàm lưu các dữ liệu kho</param>
        /// <param name="getDtoFunc">Hàm chuyển dữ liệu kho sang dữ liệu</param>
        /// <typeparam name="TRequest">Kiểu dữ liệu yêu cầu thư viện</typeparam>
        /// <typeparam name="TId">Kiểu dữ liệu Id</typeparam>
        /// <typeparam name="TEntity">Kiểu dữ liệu kho</typeparam>
        protected async Task<Tuple<TDto[]?, TDto[]?, TDto[]?>> SaveRangeAsync<TRequest, TId, TEntity>(
            Tuple<TDto[]?, TDto[]?, TId[]?> tuple,
            Func<TDto, bool, TEntity> getEntityFunc,
            Func<TId[]?, Task<IEnumerable<TEntity>>>? getDelEntitiesFunc,
            Func<MSaveRangeParams<TEntity>, Task<MSaveRangeResults<TEntity>>> func,
            Func<TEntity, TDto> getDtoFunc)
            where TRequest : MMinRequestRanges<TId>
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
