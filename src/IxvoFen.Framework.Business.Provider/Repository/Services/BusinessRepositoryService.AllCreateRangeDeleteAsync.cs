/*
 * Wraps three repository operations (find all, create many, and delete by id) so that each returns
 * a typed response object instead of throwing. Each method takes the actual data work as a
 * delegate supplied by the derived service, runs it inside a try block, and turns the outcome into
 * a TResponse. That response carries IsSuccess, Data and a message built from ContextName. Every
 * response, whether success, validation failure, not-found or exception, is finished through
 * GetResponse with the calling method's name. Validation, where present, runs before the delegate,
 * so invalid input never reaches the repository.
 */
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
            // The function name is passed to GetResponse on every exit path, so each response
            // records which wrapper produced it.
            var functionName = nameof(AllAsync);
            var keyName = "tất cả";

            try
            {
                // The delegate does the actual query. Any exception it throws is caught below and
                // becomes a failed response.
                var data = await func();
                // Only null counts as "not found". A non-null empty array is still returned as a
                // success with zero items.
                if (data is not null)
                {
                    return new TResponse
                    {
                        IsSuccess = true,
                        Data = data,
                        Message = $"Tìm {keyName} {ContextName} thành công!"
                    }.GetResponse(functionName);
                }

                // A null result leaves Data unset on the failed response.
                return new TResponse
                {
                    IsSuccess = false,
                    Message = $"Không tìm thấy {keyName} dữ liệu {ContextName}!"
                }.GetResponse(functionName);
            }
            catch (Exception ex)
            {
                // GetMessages receives the request as well as the failure text, so the exception
                // message can include request details.
                return new TResponse
                {
                    IsSuccess = false,
                    Data = default,
                    Message = ex.GetMessages($"Tìm {keyName} {ContextName} thất bại!", request)
                }.GetResponse(functionName);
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
            var functionName = nameof(CreateRangeAsync);
            // This is computed before the try block so the catch can report the count too. A null
            // request or null Data gives 0.
            var total = request?.Data?.Length ?? 0;

            try
            {
                var array = request?.Data;
                // A null or empty array returns a failure before validation or the delegate runs,
                // so func is never called with nothing to insert.
                if (array is null || array.Any() == false)
                {
                    return new TResponse
                    {
                        IsSuccess = false,
                        Data = default,
                        Message = $"Không có các dữ liệu {ContextName} để thêm!"
                    }.GetResponse(functionName);
                }

                // Checks the required fields of every item. Any non-blank message rejects the
                // whole batch, and none of the items are saved.
                var message = GetSaveRequiredMessages(array);
                if (!string.IsNullOrWhiteSpace(message))
                    return new TResponse
                    {
                        IsSuccess = false,
                        Message = message
                    }.GetResponse(functionName);

                // The delegate receives the request array itself and returns the stored items,
                // which may differ from the input, for example by carrying generated values.
                var values = await func(array);
                // Total is the number of items sent, not the length of the returned array. For
                // example, 3 items sent gives Total 3 and a message reporting 3 added.
                return new TResponse
                {
                    IsSuccess = true,
                    Total = total,
                    Data = values,
                    Message = $"Thêm {total} {ContextName} thành công!"
                }.GetResponse(functionName);
            }
            catch (Exception ex)
            {
                // The failure message reuses the request count. A null request still reports 0
                // here.
                return new TResponse
                {
                    IsSuccess = false,
                    Data = default,
                    Message = ex.GetMessages($"Thêm {total} {ContextName} thất bại!", request)
                }.GetResponse(functionName);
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
            var functionName = nameof(DeleteAsync);
            // The request is dereferenced outside the try block, so it must not be null. A null
            // request throws to the caller instead of producing a failed response.
            var id = request.Id;

            try
            {
                // Validates the id under the label "Id". A non-blank message returns a failure
                // before any deletion is attempted.
                var message = GetDeleteMessages(id, "Id");
                if (!string.IsNullOrWhiteSpace(message))
                    return new TResponse
                    {
                        IsSuccess = false,
                        Message = message
                    }.GetResponse(functionName);

                // The delegate returns the deleted item, or null when nothing matched the id.
                var data = await func(id);
                if (data is not null)
                {
                    return new TResponse
                    {
                        IsSuccess = true,
                        Data = data,
                        Message = $"Xóa {ContextName} {id} thành công!"
                    }.GetResponse(functionName);
                }

                // A null result is reported as not found, with the id in the message and no Data.
                return new TResponse
                {
                    IsSuccess = false,
                    Message = $"Không tìm thấy {ContextName}: {id}"
                }.GetResponse(functionName);
            }
            catch (Exception ex)
            {
                // Any exception from validation or from the delegate ends up here, with the id and
                // the request included in the message.
                return new TResponse
                {
                    IsSuccess = false,
                    Data = default,
                    Message = ex.GetMessages($"Xóa {ContextName} {id} thất bại!", request)
                }.GetResponse(functionName);
            }
        }
    }
}
