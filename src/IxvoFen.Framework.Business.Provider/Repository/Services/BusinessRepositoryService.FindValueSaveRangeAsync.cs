/*
 * Gives a service base class two operations that wrap caller-supplied delegates with validation
 * and uniform responses: a lookup by id, and a batch save that creates, updates and deletes in one
 * call. FindAsync checks the id with GetFindMessages, runs the lookup delegate, and turns a value,
 * a null or an exception into a TResponse finished by GetResponse. SaveRangeAsync first requires
 * at least one non-empty list. It then validates creates, updates and deletes in that order and
 * stops at the first message, calls the save delegate, and reports the request counts with the
 * returned data. The entity overloads build that delegate through
 * BusinessRepositoryServiceExtensions.SaveRangeAsync, and the Minimal API overloads convert items
 * between JSON strings and TDto using the given serializer options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using IxvoFen.Framework.Business.Dto;
using IxvoFen.Framework.Business.Dto.Request;
using IxvoFen.Framework.Business.Dto.Response;
using IxvoFen.Framework.Business.Provider.Methods;
using IxvoFen.Framework.Business.Provider.Services;
using IxvoFen.Framework.Repository.Model.Params;
using IxvoFen.Framework.Repository.Model.Results;

namespace IxvoFen.Framework.Business.Provider.Repository.Services
{
    /// <summary>
    /// Lớp cơ sở: Dịch vụ xử lý nghiệp vụ
    /// </summary>
    public abstract partial class BusinessRepositoryService<TDto, TRepository> : BusinessService<TDto>
        where TDto : class
    {
        #region Tìm theo Id

        /// <summary>
        /// Tìm dữ liệu bằng mã số
        /// </summary>
        /// <returns>Thông tin dữ liệu</returns>
        public virtual async Task<TResponse> FindAsync<TRequest, TResponse, TId, TValue>(string functionName, string valueLabel,
            TRequest request, Func<TId, Task<TValue>> func)
            where TRequest : MDtoRequestFind<TId>
            where TResponse : MDtoResponse<TValue>, new()
        {
            // The id is read before the try block so that the catch block can put it into the
            // failure message.
            var id = request.Id;
            try
            {
                // A non-blank message means the id was rejected, so the lookup delegate is never
                // called and the message is returned as a failure.
                var findMessages = GetFindMessages(id);
                if (!string.IsNullOrWhiteSpace(findMessages))
                {
                    var res = new TResponse
                    {
                        IsSuccess = false,
                        Message = findMessages
                    };
                    return res.GetResponse(functionName);
                }

                // The delegate's result alone decides the outcome: a non-null value is a success
                // carrying the value, and null falls through to the "not found" failure below
                // rather than raising an error.
                var value = await func(id);

                if (value != null)
                {
                    var resNotNull = new TResponse
                    {
                        IsSuccess = true,
                        Data = value,
                        Message = $"Tim {valueLabel} {ContextName} {id} thành công!"
                    };
                    return resNotNull.GetResponse(functionName);
                }

                var res2 = new TResponse
                {
                    IsSuccess = false,
                    Message = $"Không tìm thấy {valueLabel} {ContextName}: {id}"
                };
                return res2.GetResponse(functionName);

            }
            catch (Exception ex)
            {
                // Any exception from validation or from the lookup delegate becomes a failure
                // response whose message GetMessages builds from the label, context, id and the
                // request.
                var errRes = new TResponse
                {
                    IsSuccess = false,
                    Data = default,
                    Message = ex.GetMessages($"Tim {valueLabel} {ContextName} {id} thất bại!", request)
                };
                return errRes.GetResponse(functionName);
            }
        }

        #endregion

        #region Thao tác dữ liệu theo phạm vi

        /// <summary>
        /// Lưu dữ liệu theo phạm vi
        /// </summary>
        public virtual async Task<TResponse> SaveRangeAsync<TRequest, TResponse, TId>(TRequest request,
           Func<
               Tuple<TDto[], TDto[], TId[]>,
               Task<Tuple<TDto[], TDto[], TDto[]>>
           > func)
           where TRequest : MDtoRequestRanges<TDto, TId>
           where TResponse : MDtoResponseRanges<TDto>, new()
        {
            // nameof yields "SaveRangeAsync" whichever overload runs, so every overload passes the
            // same name to GetResponse.
            var functionName = nameof(SaveRangeAsync);
            var createData = request?.CreateData;
            var updateData = request?.UpdateData;
            var deleteIds = request?.DeleteIds;

            // A list counts as having data only if it is non-null and non-empty. For example,
            // empty creates, null updates and deleteIds [5] give true because of the delete list.
            var hasData = createData != null && createData.Any();
            hasData = hasData || (updateData != null && updateData.Any());
            hasData = hasData || (deleteIds != null && deleteIds.Any());

            // With nothing to change, the method returns a failure without calling any validation
            // or the save delegate; a null request also ends here because of the null-conditional
            // reads.
            if (!hasData)
            {
                var resNull = new TResponse
                {
                    IsSuccess = false,
                    CreatedData = null,
                    UpdatedData = null,
                    DeletedData = null,
                    Message = $"Không có các dữ liệu {ContextName} để thay đổi!"
                };
                return resNull.GetResponse(functionName);
            }

            // Counts come from the request lists, not from what the delegate returns, and they are
            // computed before the try block so the catch message can use them. For example, 2
            // creates, no updates and 1 delete produce "2 / 0 / 1" in the message.
            var totalCreated = createData?.Length ?? 0;
            var totalUpdated = updateData?.Length ?? 0;
            var totalDeleted = deleteIds?.Length ?? 0;

            try
            {
                // Validation runs in a fixed order (creates, updates, deletes), and the first
                // non-blank message is returned, so later lists are not checked and nothing is
                // saved.
                var msgCreate = GetSaveRequiredMessages(createData);
                if (!string.IsNullOrWhiteSpace(msgCreate))
                {
                    var res = new TResponse
                    {
                        IsSuccess = false,
                        Message = msgCreate
                    };
                    return res.GetResponse(functionName);
                }

                var msgUpdate = GetSaveRequiredMessages(updateData);
                if (!string.IsNullOrWhiteSpace(msgUpdate))
                {
                    var res = new TResponse
                    {
                        IsSuccess = false,
                        Message = msgUpdate
                    };
                    return res.GetResponse(functionName);
                }

                var msgDelete = GetDeleteMessages(deleteIds);
                if (!string.IsNullOrWhiteSpace(msgDelete))
                {
                    var res = new TResponse
                    {
                        IsSuccess = false,
                        Message = msgDelete
                    };
                    return res.GetResponse(functionName);
                }

                // Lists are passed as they arrived, so any of the three tuple items may be null
                // and the delegate must accept that.
                var result = await func(new Tuple<TDto[], TDto[], TId[]>(createData, updateData, deleteIds));

                var createdData = result.Item1;
                var updatedData = result.Item2;
                var deletedData = result.Item3;

                var messagesSB = new StringBuilder($"Lưu {totalCreated} / {totalUpdated} / {totalDeleted} {ContextName} thành công!");

                // TotalCreated, TotalUpdated and TotalDeleted repeat the request counts, while the
                // three data arrays are whatever the delegate returned, so their lengths need not
                // match the totals.
                var successRes = new TResponse
                {
                    IsSuccess = true,
                    TotalCreated = totalCreated,
                    TotalUpdated = totalUpdated,
                    TotalDeleted = totalDeleted,
                    CreatedData = createdData,
                    UpdatedData = updatedData,
                    DeletedData = deletedData,
                    Message = messagesSB.ToString()
                };
                return successRes.GetResponse(functionName);
            }
            catch (Exception ex)
            {
                // An exception thrown by validation or by the save delegate becomes a failure
                // response; the request is handed to GetMessages together with the counts.
                var errRes = new TResponse
                {
                    IsSuccess = false,
                    Message = ex.GetMessages($"Lưu {totalCreated} / {totalUpdated} / {totalDeleted} {ContextName} thất bại!", request)
                };
                return errRes.GetResponse(functionName);
            }
        }

        /// <summary>
        /// Lưu dữ liệu theo phạm vi
        /// </summary>
        public virtual async Task<TResponse> SaveRangeAsync<TRequest, TResponse, TId, TEntity>(TRequest request,
            Func<TDto, bool, TEntity> getEntityFunc,
            Func<TId[], Task<IEnumerable<TEntity>>> getDelEntitiesFunc,
            Func<MSaveRangeParams<TEntity>, Task<MSaveRangeResults<TEntity>>> func,
            Func<TEntity, TDto> getDtoFunc)
            where TRequest : MDtoRequestRanges<TDto, TId>
            where TResponse : MDtoResponseRanges<TDto>, new()
        {
            // The entity-level delegates are adapted into the tuple delegate by the extension
            // method, so empty-input checks, validation order, counts and exception handling all
            // come from the first overload.
            var res = await SaveRangeAsync<TRequest, TResponse, TId>(request,
                async (t) =>
                {
                    return await BusinessRepositoryServiceExtensions.SaveRangeAsync<TDto, TId, TEntity>(t, getEntityFunc, getDelEntitiesFunc, func, getDtoFunc);
                });
            return res;
        }

        /// <summary>
        /// Lưu dữ liệu theo phạm vi
        /// Bản cho Minimal API
        /// </summary>
        public virtual async Task<MMinResponseRanges> SaveRangeAsync<TRequest, TId>(TRequest request,
           Func<
               Tuple<TDto[], TDto[], TId[]>,
               Task<Tuple<TDto[], TDto[], TDto[]>>
           > func,
           JsonSerializerOptions so)
           where TRequest : MMinRequestRanges<TId>
        {
            // CD and UD items are deserialized into TDto with the given options here, before the
            // try block, so an exception from ToObject reaches the caller instead of becoming a
            // failure response.
            var functionName = nameof(SaveRangeAsync);
            // A null request or null CD leaves createData null through the null-conditional chain,
            // and the empty-input check below treats null the same as empty.
            var createData = request?.CD?.Select(t => t.ToObject<TDto>(so))?.ToArray();
            var updateData = request?.UD?.Select(t => t.ToObject<TDto>(so))?.ToArray();
            // Delete ids are used as received and need no conversion.
            var deleteIds = request?.DI;

            var hasData = createData != null && createData.Any();
            hasData = hasData || (updateData != null && updateData.Any());
            hasData = hasData || (deleteIds != null && deleteIds.Any());

            if (!hasData)
            {
                // This response type uses the short field names CD, UD and DD, which are nulled
                // here as in the typed overload.
                var resNull = new MMinResponseRanges
                {
                    IsSuccess = false,
                    CD = null,
                    UD = null,
                    DD = null,
                    Message = $"Không có các dữ liệu {ContextName} để thay đổi!"
                };
                return resNull.GetResponse(functionName);
            }

            // As in the typed overload, the totals reflect the deserialized request lists and are
            // fixed before the try block for use in both messages.
            var totalCreated = createData?.Length ?? 0;
            var totalUpdated = updateData?.Length ?? 0;
            var totalDeleted = deleteIds?.Length ?? 0;

            try
            {
                var msgCreate = GetSaveRequiredMessages(createData);
                if (!string.IsNullOrWhiteSpace(msgCreate))
                {
                    var res = new MMinResponseRanges
                    {
                        IsSuccess = false,
                        Message = msgCreate
                    };
                    return res.GetResponse(functionName);
                }

                var msgUpdate = GetSaveRequiredMessages(updateData);
                if (!string.IsNullOrWhiteSpace(msgUpdate))
                {
                    var res = new MMinResponseRanges
                    {
                        IsSuccess = false,
                        Message = msgUpdate
                    };
                    return res.GetResponse(functionName);
                }

                var msgDelete = GetDeleteMessages(deleteIds);
                if (!string.IsNullOrWhiteSpace(msgDelete))
                {
                    var res = new MMinResponseRanges
                    {
                        IsSuccess = false,
                        Message = msgDelete
                    };
                    return res.GetResponse(functionName);
                }

                var result = await func(new Tuple<TDto[], TDto[], TId[]>(createData, updateData, deleteIds));

                var createdData = result.Item1;
                var updatedData = result.Item2;
                var deletedData = result.Item3;

                var messagesSB = new StringBuilder($"Lưu {totalCreated} / {totalUpdated} / {totalDeleted} {ContextName} thành công!");

                // TC, TU and TD carry the request counts, and the result arrays are sent back as
                // JSON strings.
                var successRes = new MMinResponseRanges
                {
                    IsSuccess = true,
                    TC = totalCreated,
                    TU = totalUpdated,
                    TD = totalDeleted,
                    CD = createdData?.Select(t => JsonSerializer.Serialize(t, so))?.ToArray(),
                    UD = updatedData?.Select(t => JsonSerializer.Serialize(t, so))?.ToArray(),
                    DD = deletedData?.Select(t => JsonSerializer.Serialize(t, so))?.ToArray(),
                    Message = messagesSB.ToString()
                };
                return successRes.GetResponse(functionName);
            }
            catch (Exception ex)
            {
                var errRes = new MMinResponseRanges
                {
                    IsSuccess = false,
                    Message = ex.GetMessages($"Lưu {totalCreated} / {totalUpdated} / {totalDeleted} {ContextName} thất bại!", request)
                };
                return errRes.GetResponse(functionName);
            }
        }

        /// <summary>
        /// Lưu dữ liệu theo phạm vi
        /// Bản cho Minimal API
        /// </summary>
        public virtual async Task<MMinResponseRanges> SaveRangeAsync<TRequest, TId, TEntity>(TRequest request,
            Func<TDto, bool, TEntity> getEntityFunc,
            Func<TId[], Task<IEnumerable<TEntity>>> getDelEntitiesFunc,
            Func<MSaveRangeParams<TEntity>, Task<MSaveRangeResults<TEntity>>> func,
            Func<TEntity, TDto> getDtoFunc,
            JsonSerializerOptions so)
            where TRequest : MMinRequestRanges<TId>
        {
            // The serializer options are passed on to the Minimal API overload, which handles JSON
            // conversion and validation; the extension call that saves entities is the same as in
            // the typed entity overload.
            var res = await SaveRangeAsync<TRequest, TId>(request,
                async (t) =>
                {
                    return await BusinessRepositoryServiceExtensions.SaveRangeAsync<TDto, TId, TEntity>(t, getEntityFunc, getDelEntitiesFunc, func, getDtoFunc);
                }, so);
            return res;
        }

        #endregion
    }
}
