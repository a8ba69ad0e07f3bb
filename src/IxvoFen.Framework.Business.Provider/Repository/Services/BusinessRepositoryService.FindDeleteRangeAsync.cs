/*
 * Wraps caller-supplied find and delete delegates in a common response flow for the DTO type. Each
 * method reads the id or ids from the request and checks them with GetFindMessages or
 * GetDeleteMessages. A non-blank message from that check becomes a failed response. Otherwise the
 * delegate runs, and a null result is a failure while a non-null result is a success. An exception
 * from the check or the delegate is caught and turned into a failed response whose message comes
 * from ex.GetMessages. Every response passes through GetResponse with a function name before it is
 * returned.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using IxvoFen.Framework.Business.Dto.Request;
using IxvoFen.Framework.Business.Dto.Response;
using IxvoFen.Framework.Business.Provider.Methods;
using IxvoFen.Framework.Business.Provider.Services;
using IxvoFen.Framework.Repository.Model;

namespace IxvoFen.Framework.Business.Provider.Repository.Services
{
    public abstract partial class BusinessRepositoryService<TDto, TRepository> : BusinessService<TDto> where TDto : class
    {

        /// <summary>
        /// Deletes several records by id through func and reports the outcome in one TResponse. The
        /// order is: reject a missing or empty id list, run GetDeleteMessages, then call func. A
        /// non-null array from func counts as success, even an empty one.
        /// </summary>
        public async Task<TResponse> DeleteRangeAsync<TRequest, TResponse, TId>(TRequest request, Func<TId[], Task<TDto[]?>> func) where TRequest : MDtoRequestDeleteRange<TId> where TResponse : MDtoResponseRange<TDto>, new()
        {
            var functionName = nameof(DeleteRangeAsync);
            // Read before the try block so the catch branch can still quote it. It counts the ids
            // requested, not the records func returns. With 3 ids and 2 returned DTOs, the success
            // message still says 3. It is null when request or Ids is null.
            var countDefault = request?.Ids?.Length;
            try
            {
                var ids = request?.Ids;
                // The null-conditional reads above mean a null request also ends here with a
                // failed response instead of throwing.
                if (ids == null || !ids.Any())
                {
                    var responseErr = new TResponse()
                    {
                        IsSuccess = false,
                        Data = default,
                        Message = $"Không có các dữ liệu {ContextName} để xóa!"
                    };
                    return responseErr.GetResponse(functionName);
                }
                // Ids that pass the emptiness test can still be rejected here. Any non-blank text
                // from GetDeleteMessages is returned as the failure message, and func is never
                // called.
                var baseWarningMessage = GetDeleteMessages(ids, "Id");
                if (!string.IsNullOrWhiteSpace(baseWarningMessage))
                {
                    var responseErr = new TResponse()
                    {
                        IsSuccess = false,
                        Message = baseWarningMessage
                    };
                    return responseErr.GetResponse(functionName);
                }
                // A null result means nothing was found to delete and leads to the not-found
                // response below. Any non-null array goes to the success branch.
                var result = await func(ids);
                if (result != null)
                {
                    var responseOk = new TResponse()
                    {
                        IsSuccess = true,
                        Data = result,
                        Message = $"Xóa {countDefault} {ContextName} thành công!"
                    };
                    return responseOk.GetResponse(functionName);
                }
                var responseErr2 = new TResponse()
                {
                    IsSuccess = false,
                    Message = $"Không tìm thấy các dữ liệu {ContextName} để xóa!"
                };
                return responseErr2.GetResponse(functionName);
            }
            catch (Exception ex)
            {
                // The original request is passed to GetMessages together with the fallback text,
                // so the failure message can be built from both.
                var responseErr = new TResponse()
                {
                    IsSuccess = false,
                    Data = default,
                    Message = ex.GetMessages($"Xóa {countDefault} {ContextName} thất bại!", request)
                };
                return responseErr.GetResponse(functionName);
            }
        }


        /// <summary>
        /// Looks up one DTO by request.Id through func. Id is read before the try so the catch
        /// message can include it, so request must be non-null. The flow is: GetFindMessages check,
        /// then the delegate, then success for a non-null DTO or a not-found response for null.
        /// </summary>
        public async Task<TResponse> FindAsync<TRequest, TResponse, TId>(TRequest request, Func<TId, Task<TDto?>> func) where TRequest : MDtoRequestFind<TId> where TResponse : MDtoResponse<TDto>, new()
        {
            var functionName = nameof(FindAsync);
            var valueId = request.Id;
            try
            {
                // Validation runs before any data access. A non-blank warning stops the call and
                // func is never run.
                var baseWarningMessage = GetFindMessages(valueId, "Id");
                if (!string.IsNullOrWhiteSpace(baseWarningMessage))
                {
                    var responseErr = new TResponse()
                    {
                        IsSuccess = false,
                        Message = baseWarningMessage
                    };
                    return responseErr.GetResponse(functionName);
                }
                // Only the null or non-null outcome of the delegate is inspected; the DTO itself
                // is not checked further.
                var result = await func(valueId);
                if (result != null)
                {
                    var responseOk = new TResponse()
                    {
                        IsSuccess = true,
                        Data = result,
                        Message = $"Tim {ContextName} {valueId} thành công!"
                    };
                    return responseOk.GetResponse(functionName);
                }
                var responseErr2 = new TResponse()
                {
                    IsSuccess = false,
                    Message = $"Không tìm thấy {ContextName}: {valueId}"
                };
                return responseErr2.GetResponse(functionName);
            }
            catch (Exception ex)
            {
                var responseErr = new TResponse()
                {
                    IsSuccess = false,
                    Data = default,
                    Message = ex.GetMessages($"Tim {ContextName} {valueId} thất bại!", request)
                };
                return responseErr.GetResponse(functionName);
            }

        }


        /// <summary>
        /// Same flow as FindAsync, but the caller's name argument is written into every message to
        /// show which property the id was matched on. Validation still uses the fixed "Id" label no
        /// matter what name says.
        /// </summary>
        public async Task<TResponse> FindByAsync<TRequest, TResponse, TId>(TRequest request, Func<TId, Task<TDto?>> func, string name) where TRequest : MDtoRequestFind<TId> where TResponse : MDtoResponse<TDto>, new()
        {
            var functionName = nameof(FindByAsync);
            var valueId = request.Id;
            try
            {
                var baseWarningMessage = GetFindMessages(valueId, "Id");
                if (!string.IsNullOrWhiteSpace(baseWarningMessage))
                {
                    var responseErr = new TResponse()
                    {
                        IsSuccess = false,
                        Message = baseWarningMessage
                    };
                    return responseErr.GetResponse(functionName);
                }
                // func receives only the id value. Matching on the property given by name is left
                // entirely to the delegate.
                var result = await func(valueId);
                if (result != null)
                {
                    var responseOk = new TResponse()
                    {
                        IsSuccess = true,
                        Data = result,
                        Message = $"Tim {ContextName} theo {name} = {valueId} thành công!"
                    };
                    return responseOk.GetResponse(functionName);
                }
                var responseErr2 = new TResponse()
                {
                    IsSuccess = false,
                    Message = $"Không tìm thấy {ContextName} theo {name} = {valueId}"
                };
                return responseErr2.GetResponse(functionName);
            }
            catch (Exception ex)
            {
                var responseErr = new TResponse()
                {
                    IsSuccess = false,
                    Data = default,
                    Message = ex.GetMessages($"Tim {ContextName} theo  {name}  = {valueId} thất bại!", request)
                };
                return responseErr.GetResponse(functionName);
            }
        }

        /// <summary>
        /// Finds several DTOs for a single key value through func, and propertyName labels the
        /// searched property in messages. A null id is rejected before validation. The single value
        /// is then checked with GetDeleteMessages rather than GetFindMessages.
        /// </summary>
        public async Task<TResponse> FindManyAsync<TRequest, TResponse, TId>(TRequest request, Func<TId, Task<TDto[]?>> func, string propertyName) where TRequest : MDtoRequestFind<TId> where TResponse : MDtoResponseRange<TDto>, new()
        {
            var functionName = nameof(FindManyAsync);
            var valueId = request.Id;
            try
            {
                // This branch applies only when TId is a reference or nullable type. For a
                // non-nullable value type, valueId is never null and the check is always false.
                if (valueId == null)
                {
                    var responseErr = new TResponse()
                    {
                        IsSuccess = false,
                        Data = default,
                        Message = $"Không có {ContextName} > {propertyName} để tìm!"
                    };
                    return responseErr.GetResponse(functionName);
                }
                var baseWarningMessage = GetDeleteMessages(valueId, "Id");
                if (!string.IsNullOrWhiteSpace(baseWarningMessage))
                {
                    var responseErr = new TResponse()
                    {
                        IsSuccess = false,
                        Message = baseWarningMessage
                    };
                    return responseErr.GetResponse(functionName);
                }

                // A non-null array, including an empty one, is reported as success. Only a null
                // array gives the not-found response.
                var result = await func(valueId);
                if (result != null)
                {
                    var responseOk = new TResponse()
                    {
                        IsSuccess = true,
                        Data = result,
                        Message = $"Tìm {ContextName} > {propertyName} = {valueId} thành công!"
                    };
                    return responseOk.GetResponse(functionName);
                }
                var responseErr2 = new TResponse()
                {
                    IsSuccess = false,
                    Message = $"Không tìm thấy dữ liệu {ContextName} > {propertyName} = {valueId}!"
                };
                return responseErr2.GetResponse(functionName);
            }
            catch (Exception ex)
            {
                var responseErr = new TResponse()
                {
                    IsSuccess = false,
                    Data = default,
                    Message = ex.GetMessages($"Tìm {ContextName}  > {propertyName} = {valueId} thất bại!", request)
                };
                return responseErr.GetResponse(functionName);
            }
        }
        /// <summary>
        /// Finds DTOs for a set of ids through func. When allowAll is true, a null or empty Ids
        /// list is not rejected and is passed on to validation and to the delegate. Callers can use
        /// this to ask for every record.
        /// </summary>
        public async Task<TResponse> FindRangeAsync<TRequest, TResponse, TId>(TRequest request, Func<TId[], Task<TDto[]?>> func, bool allowAll) where TRequest : MDtoRequestFindRange<TId> where TResponse : MDtoResponseRange<TDto>, new()
        {
            var functionName = nameof(FindRangeAsync);
            // Null when request or Ids is null, which is possible here when allowAll is true. In
            // that case the count in the messages interpolates as empty text.
            var countDefault = request?.Ids?.Length;
            try
            {
                var ids = request?.Ids;
                // Both conditions must hold for an early failure. With allowAll true and no ids,
                // execution continues to GetDeleteMessages and then func.
                if (!allowAll && (ids == null || !ids.Any()))
                {
                    var responseErr = new TResponse()
                    {
                        IsSuccess = false,
                        Data = default,
                        Message = $"Không có các Ids {ContextName} để tìm!"
                    };
                    return responseErr.GetResponse(functionName);
                }
                var baseWarningMessage = GetDeleteMessages(ids, "Id");
                if (!string.IsNullOrWhiteSpace(baseWarningMessage))
                {
                    var responseErr = new TResponse()
                    {
                        IsSuccess = false,
                        Message = baseWarningMessage
                    };
                    return responseErr.GetResponse(functionName);
                }

                // The null-forgiving operator only silences the compiler warning. With allowAll
                // true, ids may still be null at run time, so the delegate must accept a null
                // array.
                var result = await func(ids!);
                if (result != null)
                {
                    var responseOk = new TResponse()
                    {
                        IsSuccess = true,
                        Data = result,
                        Message = $"Tìm {countDefault} {ContextName} thành công!"
                    };
                    return responseOk.GetResponse(functionName);
                }
                var responseErr2 = new TResponse()
                {
                    IsSuccess = false,
                    Message = $"Không tìm thấy {countDefault} dữ liệu {ContextName}!"
                };
                return responseErr2.GetResponse(functionName);
            }
            catch (Exception ex)
            {
                var responseErr = new TResponse()
                {
                    IsSuccess = false,
                    Data = default,
                    Message = ex.GetMessages($"Tìm {countDefault} {ContextName} thất bại!", request)
                };
                return responseErr.GetResponse(functionName);
            }
        }
        /// <summary>
        /// A generic variant whose result type TValue need not be the DTO. The response wraps
        /// TValue, and the caller supplies functionName instead of nameof. Messages use valueLabel
        /// in place of ContextName.
        /// </summary>
        public async Task<TResponse> FindManyGroupAsync<TRequest, TResponse, TId, TValue>(TRequest request, Func<TId, Task<TValue?>> func, string valueLabel, string functionName) where TRequest : MDtoRequestFind<TId> where TResponse : MDtoResponse<TValue>, new()
        {
            var valueId = request.Id;
            try
            {
                // Validation uses GetFindMessages on the single id, the same check as FindAsync,
                // before the delegate runs.
                var baseWarningMessage = GetFindMessages(valueId, "Id");
                if (!string.IsNullOrWhiteSpace(baseWarningMessage))
                {
                    var responseErr3 = new TResponse()
                    {
                        IsSuccess = false,
                        Message = baseWarningMessage
                    };
                    return responseErr3.GetResponse(functionName);
                }
                // Success depends only on the delegate returning a non-null TValue. A null return
                // gives the not-found response that quotes valueLabel and the id.
                var result = await func(valueId);
                if (result != null)
                {
                    var responseOk = new TResponse()
                    {
                        IsSuccess = true,
                        Data = result,
                        Message = $"Tim {valueLabel} id = {valueId} thành công"
                    };
                    return responseOk.GetResponse(functionName);
                }
                var responseErr = new TResponse()
                {
                    IsSuccess = false,
                    Message = $"Không tìm thấy {valueLabel} id = {valueId}"
                };
                return responseErr.GetResponse(functionName);

            }
            catch (Exception ex)
            {
                // This catch response does not set Data, so Data keeps whatever value a new
                // TResponse starts with.
                var responseErr = new TResponse()
                {
                    IsSuccess = false,
                    Message = ex.GetMessages($"Tim {valueLabel} id = {valueId} thất bại", request)
                };
                return responseErr.GetResponse(functionName);
            }
        }
    }
}
