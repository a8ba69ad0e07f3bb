/*
 * Wraps create, update, delete and batch-save operations so each one checks its request, validates
 * it, hands the real persistence work to a caller-supplied function, and packs the outcome into a
 * response DTO with a success flag, data and a Vietnamese message. Each method follows the same
 * order: a null or empty check, then validation through GetSaveRequiredMessages or
 * GetDeleteMessages, then the function call, then building the response. A non-blank validation
 * message stops the method before the function runs. Every return passes through
 * ExceptionMethods.GetResponse together with the method's name, and exceptions inside the try
 * blocks become failure responses built by ExceptionMethods.GetMessages.
 */
using System.Text;
using IxvoFen.Framework.Business.Dto.Request;
using IxvoFen.Framework.Business.Dto.Response;
using IxvoFen.Framework.Business.Provider.Methods;
using IxvoFen.Framework.Business.Provider.Services;
using IxvoFen.Framework.Repository;

namespace IxvoFen.Framework.Business.Provider.Repository.Services;

public abstract partial class BusinessRepositoryService<TDto, TRepository> : BusinessService<TDto>
        where TDto : class
{
        #region ========== Methods - Mandatory ==========

        /// <summary>Sửa dữ liệu trong CSDL.</summary>
        protected TResponse Update<TModel, TRequest, TResponse>(TRequest? request, Func<TModel, TModel> func)
                where TModel : class, TDto
                where TRequest : MDtoRequest<TModel>
                where TResponse : MDtoResponse<TModel>, new()
        {
                // Passed to ExceptionMethods.GetResponse on every exit, so each response from this
                // method is tagged with the same name whichever branch produced it.
                const string methodName = nameof(Update);
                // Captured before the try so the catch block can still put it in its message; with
                // a null request or null Data this is null, and string interpolation renders it as
                // empty text.
                var modelName = request?.Data?.ToString();
                // Although this overload is synchronous, it follows the same steps as UpdateAsync:
                // check, validate, call func, wrap the result.
                try
                {
                        // Kiểm tra dữ liệu đầu vào
                        var data = request?.Data;
                        // The null-conditional read means a null request and a request with null
                        // Data both land here, and func is never called.
                        if (data is null)
                        {
                                // Data is set to null explicitly so the caller gets no model back
                                // when there was nothing to update.
                                var rs = new TResponse
                                {
                                        IsSuccess = false,
                                        Data = null,
                                        Message = $"Không có dữ liệu {ContextName} để cập nhật!"
                                };
                                return ExceptionMethods.GetResponse(rs, methodName);
                        }

                        // Validation runs before func, so func only ever sees data that produced a
                        // blank message; a message made only of whitespace also counts as passing.
                        var mes = GetSaveRequiredMessages(data);
                        if (!string.IsNullOrWhiteSpace(mes))
                        {
                                // Data is not set here, so it keeps whatever default the response
                                // type's constructor gives it.
                                var rs = new TResponse { IsSuccess = false, Message = mes };
                                return ExceptionMethods.GetResponse(rs, methodName);
                        }

                        // Tạo đối tượng
                        var update = func(data);

                        // Trả lại dữ liệu
                        var result = new TResponse
                        {
                                IsSuccess = true,
                                Data = update,
                                Message = $"Cập nhật {ContextName} {modelName} thành công!"
                        };
                        // The success message uses modelName, which was taken from the input, not
                        // from the object func returned, so changes made by func do not show in
                        // the text.
                        return ExceptionMethods.GetResponse(result, methodName);
                }
                catch (Exception ex)
                {
                        // Catches exceptions from both the validator and func, and returns a
                        // failure with Data cleared instead of letting the exception escape to the
                        // caller.
                        var rs = new TResponse
                        {
                                IsSuccess = false,
                                Data = null,
                                Message = ExceptionMethods.GetMessages(ex, $"Cập nhật {ContextName} {modelName} thất bại!", request),
                        };
                        return ExceptionMethods.GetResponse(rs, methodName);
                }
        }

        /// <summary>Tạo một dữ liệu mới theo kiểu dữ liệu chính.</summary>
        protected async Task<TResponse> CreateAsync<TRequest, TResponse>(TRequest request, Func<TDto, Task<TDto>> func)
                where TRequest : MDtoRequest<TDto>
                where TResponse : MDtoResponse<TDto>, new()
        {
                // Fixes TModel to TDto, which meets the class and TDto constraints of the general
                // overload, so the checks, messages and error handling are shared with it.
                return await CreateAsync<TDto, TRequest, TResponse>(request, func);
        }

        /// <summary>Sửa một dữ liệu trong CSDL theo kiểu dữ liệu chính.</summary>
        protected async Task<TResponse> UpdateAsync<TRequest, TResponse>(TRequest request, Func<TDto, Task<TDto>> func)
                where TRequest : MDtoRequest<TDto>
                where TResponse : MDtoResponse<TDto>, new()
        {
                // Same forwarding as the create shortcut: TModel becomes TDto and all logic lives
                // in the three-type-parameter UpdateAsync.
                return await UpdateAsync<TDto, TRequest, TResponse>(request, func);
        }

        /// <summary>Tạo một dữ liệu mới.</summary>
        protected async Task<TResponse> CreateAsync<TModel, TRequest, TResponse>(TRequest request, Func<TModel, Task<TModel>> func)
                where TModel : class, TDto
                where TRequest : MDtoRequest<TModel>
                where TResponse : MDtoResponse<TModel>, new()
        {
                // Used as the tag for every response this overload returns, including responses
                // reached through the TDto shortcut, since that shortcut calls this method.
                const string methodName = nameof(CreateAsync);
                // request is read here, outside the try, so callers must pass a non-null request;
                // only a null Data is handled as a normal failure.
                var modelName = request.Data?.ToString();
                try
                {
                        // Kiểm tra dữ liệu đầu vào
                        var data = request.Data;
                        // A missing model returns a failure before validation or func, so func can
                        // assume it always receives a non-null TModel.
                        if (data is null)
                        {
                                var rs = new TResponse
                                {
                                        IsSuccess = false,
                                        Data = null,
                                        Message = $"Không có dữ liệu {ContextName} để tạo mới!"
                                };
                                // Returns without touching persistence; the message names the
                                // context only, because there is no model text to show.
                                return ExceptionMethods.GetResponse(rs, methodName);
                        }

                        // Validation comes first so nothing is created from data that has missing
                        // required values; the first non-blank message is returned as is.
                        var mes = GetSaveRequiredMessages(data);
                        if (!string.IsNullOrWhiteSpace(mes))
                        {
                                var rs = new TResponse { IsSuccess = false, Message = mes };
                                // Data is left unset on this failure path, unlike the null-data
                                // path above, which clears it explicitly.
                                return ExceptionMethods.GetResponse(rs, methodName);
                        }

                        // Tạo đối tượng
                        var create = await func(data);

                        // Trả lại dữ liệu
                        var result = new TResponse
                        {
                                IsSuccess = true,
                                Data = create,
                                Message = $"Tạo mới {ContextName} {modelName} thành công!"
                        };
                        // Reached only after the awaited func completes; a faulted task rethrows
                        // at the await and goes to the catch below instead.
                        return ExceptionMethods.GetResponse(result, methodName);
                }
                catch (Exception ex)
                {
                        // Catches exceptions from validation and from the awaited func;
                        // GetMessages also receives the request so the failure text can draw on
                        // it.
                        var rs = new TResponse
                        {
                                IsSuccess = false,
                                Data = null,
                                Message = ExceptionMethods.GetMessages(ex, $"Tạo mới {ContextName} {modelName} thất bại!", request),
                        };
                        return ExceptionMethods.GetResponse(rs, methodName);
                }
        }

        /// <summary>Sửa một dữ liệu trong CSDL.</summary>
        protected async Task<TResponse> UpdateAsync<TModel, TRequest, TResponse>(TRequest request, Func<TModel, Task<TModel>> func)
                where TModel : class, TDto
                where TRequest : MDtoRequest<TModel>
                where TResponse : MDtoResponse<TModel>, new()
        {
                // Tags every response from this overload, including those coming from the TDto
                // UpdateAsync shortcut.
                const string methodName = nameof(UpdateAsync);
                // As in CreateAsync, the request itself is dereferenced before the try and must
                // not be null; the model text is kept for the messages below.
                var modelName = request.Data?.ToString();
                try
                {
                        // Kiểm tra dữ liệu đầu vào
                        var data = request.Data;
                        // With null Data the update is refused and func is not called.
                        if (data is null)
                        {
                                var rs = new TResponse
                                {
                                        IsSuccess = false,
                                        Data = null,
                                        Message = $"Không có dữ liệu {ContextName} để cập nhật!"
                                };
                                return ExceptionMethods.GetResponse(rs, methodName);
                        }

                        // The same required-field check as create is used, so an update must carry
                        // a complete model, not only the changed fields.
                        var mes = GetSaveRequiredMessages(data);
                        if (!string.IsNullOrWhiteSpace(mes))
                        {
                                var rs = new TResponse { IsSuccess = false, Message = mes };
                                return ExceptionMethods.GetResponse(rs, methodName);
                        }

                        // Tạo đối tượng
                        var update = await func(data);

                        // Trả lại dữ liệu
                        var result = new TResponse
                        {
                                IsSuccess = true,
                                Data = update,
                                Message = $"Cập nhật {ContextName} {modelName} thành công!",
                        };
                        // Data holds what func returned, which may differ from the input, while
                        // the message still shows the input's text.
                        return ExceptionMethods.GetResponse(result, methodName);
                }
                catch (Exception ex)
                {
                        // Any exception, including one raised by the awaited update function,
                        // becomes a failure response with Data set to null.
                        var rs = new TResponse
                        {
                                IsSuccess = false,
                                Data = null,
                                Message = ExceptionMethods.GetMessages(ex, $"Cập nhật {ContextName} {modelName} thất bại!", request),
                        };
                        return ExceptionMethods.GetResponse(rs, methodName);
                }
        }

        /// <summary>Tạo range dữ liệu mới với func tự cung cấp.</summary>
        protected TResponse CreateRange<TRequest, TResponse>(TRequest request, Func<TDto[], TDto[]> func)
                where TRequest : MDtoRequestRange<TDto>
                where TResponse : MDtoResponseRange<TDto>, new()
        {
                // Tags every CreateRange response.
                const string methodName = nameof(CreateRange);
                // Uses ?? 0 so length is a plain int, for example 0 for a null request and 3 for
                // three items; it is read before the try so the catch message can use it.
                var length = request?.Data?.Length ?? 0;
                try
                {
                        // Kiểm tra dữ liệu đầu vào
                        var data = request?.Data;
                        // Matches a null array and an empty one; Length can't be negative, so the
                        // <= 0 test only catches zero.
                        if (data is null or { Length: <= 0 })
                        {
                                var rs = new TResponse
                                {
                                        IsSuccess = false,
                                        Data = null,
                                        Message = $"Không có các dữ liệu {ContextName} để thêm!"
                                };
                                // Empty and null batches are refused here, so func is never called
                                // with an empty array.
                                return ExceptionMethods.GetResponse(rs, methodName);
                        }

                        // The whole array is validated in one call, so a single bad item blocks
                        // the entire batch and nothing is passed to func.
                        var mes = GetSaveRequiredMessages(data);
                        if (!string.IsNullOrWhiteSpace(mes))
                        {
                                var rs = new TResponse { IsSuccess = false, Message = mes };
                                // Returns the validator's text unchanged; no item count is added
                                // to it.
                                return ExceptionMethods.GetResponse(rs, methodName);
                        }

                        // Tạo đối tượng
                        var create = func(data);

                        // Trả lại dữ liệu
                        var result = new TResponse
                        {
                                IsSuccess = true,
                                Total = length,
                                Data = create,
                                Message = $"Thêm {length} {ContextName} thành công!",
                        };
                        // Total and the message count come from the input length, not from the
                        // array func returned, so with three items sent the text reads "Thêm 3
                        // ..." even if func returns a different number.
                        return ExceptionMethods.GetResponse(result, methodName);
                }
                catch (Exception ex)
                {
                        // Covers failures from validation and from func; the message still shows
                        // how many items were sent.
                        var rs = new TResponse
                        {
                                IsSuccess = false,
                                Data = null,
                                Message = ExceptionMethods.GetMessages(ex, $"Thêm {length} {ContextName} thất bại!", request),
                        };
                        return ExceptionMethods.GetResponse(rs, methodName);
                }
        }

        /// <summary>Sửa range dữ liệu trong CSDL với func tự cung cấp.</summary>
        protected TResponse UpdateRange<TRequest, TResponse>(TRequest? request, Func<TDto[], TDto[]> func)
                where TRequest : MDtoRequestRange<TDto>
                where TResponse : MDtoResponseRange<TDto>, new()
        {
                // Tags every UpdateRange response.
                const string methodName = nameof(UpdateRange);
                // Unlike CreateRange there is no ?? 0, so length is a nullable int; it is null
                // only when the request or Data is null, and that case returns early below.
                var length = request?.Data?.Length;
                try
                {
                        // Kiểm tra dữ liệu đầu vào
                        var data = request?.Data;
                        // A null or zero-length array stops the update before validation, so func
                        // always gets at least one item.
                        if (data is null or { Length: <= 0 })
                        {
                                var rs = new TResponse
                                {
                                        IsSuccess = false,
                                        Data = null,
                                        Message = $"Không có các dữ liệu {ContextName} để cập nhật!"
                                };
                                // Returns a failure with Data cleared; the nullable length is not
                                // used on this path.
                                return ExceptionMethods.GetResponse(rs, methodName);
                        }

                        // The batch is validated as a whole; any non-blank message aborts it and
                        // no item is updated.
                        var mes = GetSaveRequiredMessages(data);
                        if (!string.IsNullOrWhiteSpace(mes))
                        {
                                var rs = new TResponse { IsSuccess = false, Message = mes };
                                return ExceptionMethods.GetResponse(rs, methodName);
                        }

                        // Tạo đối tượng
                        var updated = func(data);

                        // Trả lại dữ liệu
                        var result = new TResponse
                        {
                                IsSuccess = true,
                                Total = length,
                                Data = updated,
                                Message = $"Cập nhật {length} {ContextName} thành công!",
                        };
                        // By this point length has a value because Data passed the emptiness
                        // check; for five items Total is 5 and the text reads "Cập nhật 5 ...".
                        return ExceptionMethods.GetResponse(result, methodName);
                }
                catch (Exception ex)
                {
                        // In the catch, length is whatever was read before the try, so the message
                        // still carries the item count sent in the request.
                        var rs = new TResponse
                        {
                                IsSuccess = false,
                                Data = null,
                                Message = ExceptionMethods.GetMessages(ex, $"Cập nhật {length} {ContextName} thất bại!", request),
                        };
                        return ExceptionMethods.GetResponse(rs, methodName);
                }
        }

        /// <summary>Sửa range dữ liệu trong CSDL.</summary>
        protected async Task<TResponse> UpdateRangeAsync<TRequest, TResponse>(TRequest? request, Func<TDto[], Task<TDto[]>> func)
                where TRequest : MDtoRequestRange<TDto>
                where TResponse : MDtoResponseRange<TDto>, new()
        {
                // Tags every UpdateRangeAsync response.
                const string methodName = nameof(UpdateRangeAsync);
                // A nullable length, as in UpdateRange; it gets a value once the request and its
                // Data are present.
                var length = request?.Data?.Length;
                try
                {
                        // Kiểm tra dữ liệu đầu vào
                        var data = request?.Data;
                        // Refuses null and empty batches before anything asynchronous starts.
                        if (data is null or { Length: <= 0 })
                        {
                                var rs = new TResponse
                                {
                                        IsSuccess = false,
                                        Data = null,
                                        Message = $"Không có các dữ liệu {ContextName} để cập nhật!"
                                };
                                return ExceptionMethods.GetResponse(rs, methodName);
                        }

                        // Validation is synchronous and finishes before func is awaited, so no
                        // asynchronous work starts for a batch that fails it.
                        var mes = GetSaveRequiredMessages(data);
                        if (!string.IsNullOrWhiteSpace(mes))
                        {
                                var rs = new TResponse { IsSuccess = false, Message = mes };
                                return ExceptionMethods.GetResponse(rs, methodName);
                        }

                        // Tạo đối tượng
                        var update = await func(data);

                        // Trả lại dữ liệu
                        var result = new TResponse
                        {
                                IsSuccess = true,
                                Total = length,
                                Data = update,
                                Message = $"Cập nhật {length} {ContextName} thành công!",
                        };
                        // Total reports how many items were sent, not how many the awaited func
                        // returned.
                        return ExceptionMethods.GetResponse(result, methodName);
                }
                catch (Exception ex)
                {
                        // A faulted task from func rethrows at the await and is turned into a
                        // failure response here.
                        var rs = new TResponse
                        {
                                IsSuccess = false,
                                Data = null,
                                Message = ExceptionMethods.GetMessages(ex, $"Cập nhật {length} {ContextName} thất bại!", request),
                        };
                        return ExceptionMethods.GetResponse(rs, methodName);
                }
        }

        /// <summary>Xóa một dữ liệu trong CSDL với func tự cung cấp.</summary>
        protected TResponse Delete<TRequest, TResponse, TId>(TRequest request, Func<TId, TDto?> func)
                where TRequest : MDtoRequestDelete<TId>
                where TResponse : MDtoResponse<TDto>, new()
        {
                // Tags every Delete response.
                const string methodName = nameof(Delete);
                // Read before the try, so the request must not be null; the id is also used in
                // both the success and the not-found messages.
                var id = request.Id;
                try
                {
                        // Kiểm tra dữ liệu đầu vào
                        var mes = GetDeleteMessages(id);
                        // GetDeleteMessages gets the raw id; a non-blank result blocks the delete
                        // before func is called.
                        if (!string.IsNullOrWhiteSpace(mes))
                        {
                                var rs = new TResponse { IsSuccess = false, Message = mes };
                                return ExceptionMethods.GetResponse(rs, methodName);
                        }

                        // Tạo đối tượng
                        var delete = func(id);

                        // Trả lại dữ liệu
                        if (delete is not null)
                        {
                                // A non-null result from func counts as a successful delete, and
                                // the removed entity goes back as Data.
                                var rs = new TResponse
                                {
                                        IsSuccess = true,
                                        Data = delete,
                                        Message = $"Xóa {ContextName} {id} thành công!"
                                };
                                return ExceptionMethods.GetResponse(rs, methodName);
                        }

                        // A null from func is reported as not found, a failure that names the id,
                        // rather than as an exception.
                        var rt = new TResponse { IsSuccess = false, Message = $"Không tìm thấy {ContextName}: {id}" };
                        return ExceptionMethods.GetResponse(rt, methodName);
                }
                catch (Exception ex)
                {
                        // Exceptions from validation or func become a failure response whose
                        // message includes the id.
                        var rs = new TResponse
                        {
                                IsSuccess = false,
                                Data = null,
                                Message = ExceptionMethods.GetMessages(ex, $"Xóa {ContextName} {id} thất bại!", request),
                        };
                        return ExceptionMethods.GetResponse(rs, methodName);
                }
        }

        /// <summary>Xóa range dữ liệu trong CSDL với func tự cung cấp.</summary>
        protected TResponse DeleteRange<TRequest, TResponse, TId>(TRequest request, Func<TId[], TDto[]?> func)
                where TRequest : MDtoRequestDeleteRange<TId>
                where TResponse : MDtoResponseRange<TDto>, new()
        {
                // Tags every DeleteRange response.
                const string methodName = nameof(DeleteRange);
                // A nullable count of ids, read before the try so the catch message can show it.
                var length = request?.Ids?.Length;
                try
                {
                        // Kiểm tra dữ liệu đầu vào
                        var data = request?.Ids;
                        // A null or empty id list is refused before validation, so func never gets
                        // an empty array.
                        if (data is null or { Length: <= 0 })
                        {
                                var rs = new TResponse
                                {
                                        IsSuccess = false,
                                        Data = null,
                                        Message = $"Không có các dữ liệu {ContextName} để xóa!"
                                };
                                return ExceptionMethods.GetResponse(rs, methodName);
                        }

                        // The whole id array is validated in one call; one problem blocks every
                        // delete in the batch.
                        var mes = GetDeleteMessages(data);
                        if (!string.IsNullOrWhiteSpace(mes))
                        {
                                var rs = new TResponse { IsSuccess = false, Message = mes };
                                return ExceptionMethods.GetResponse(rs, methodName);
                        }

                        // Tạo đối tượng
                        var deleted = func(data);

                        // Trả lại dữ liệu
                        if (deleted is not null)
                        {
                                // The count in the message is the number of ids requested, not the
                                // length of the returned array, so a returned empty array still
                                // yields a success here.
                                var rs = new TResponse
                                {
                                        IsSuccess = true,
                                        Data = deleted,
                                        Message = $"Xóa {length} {ContextName} thành công!"
                                };
                                return ExceptionMethods.GetResponse(rs, methodName);
                        }

                        // Only a null array from func leads here; the message is generic because
                        // no single id can be named.
                        var rt = new TResponse { IsSuccess = false, Message = $"Không tìm thấy các dữ liệu {ContextName} để xóa!" };
                        return ExceptionMethods.GetResponse(rt, methodName);
                }
                catch (Exception ex)
                {
                        // The failure message uses the requested id count, so it stays meaningful
                        // even when func throws partway through.
                        var rs = new TResponse
                        {
                                IsSuccess = false,
                                Data = null,
                                Message = ExceptionMethods.GetMessages(ex, $"Xóa {length} {ContextName} thất bại!", request),
                        };
                        return ExceptionMethods.GetResponse(rs, methodName);
                }
        }

        /// <summary>Lưu range dữ liệu trong CSDL với func tự cung cấp.</summary>
        protected TResponse SaveRange<TRequest, TResponse, TId>(TRequest request, Func<Tuple<TDto[]?, TDto[]?, TId[]?>, Tuple<TDto[]?, TDto[]?, TDto[]?>> func)
                where TRequest : MDtoRequestRanges<TDto, TId>
                where TResponse : MDtoResponseRanges<TDto>, new()
        {
                // Tags every SaveRange response.
                const string methodName = nameof(SaveRange);
                // Any of the three arrays may be null; the request itself is read with
                // null-conditionals, so a null request makes all three null.
                var create = request?.CreateData;
                var update = request?.UpdateData;
                var delete = request?.DeleteIds;

                // check is true if at least one of the three arrays is non-empty; for example,
                // null creates, an empty update array and one delete id still pass.
                var check = create is not null and { Length: > 0 };
                check = check || update is not null and { Length: > 0 };
                check = check || delete is not null and { Length: > 0 };

                // This check runs before the try, so a request with nothing to change returns
                // without calling any validator or func.
                if (!check)
                {
                        // All three result arrays are nulled explicitly so the caller sees no
                        // partial results.
                        var rs = new TResponse
                        {
                                IsSuccess = false,
                                CreatedData = null,
                                UpdatedData = null,
                                DeletedData = null,
                                Message = $"Không có các dữ liệu {ContextName} để thay đổi!"
                        };
                        return ExceptionMethods.GetResponse(rs, methodName);
                }

                // Null arrays count as zero; with two creates, null updates and one delete the
                // counts are 2, 0 and 1.
                var lengthCreate = create is not null ? create.Length : 0;
                var lengthUpdate = update is not null ? update.Length : 0;
                var lengthDelete = delete is not null ? delete.Length : 0;

                try
                {
                        // Kiểm tra dữ liệu đầu vào
                        var mesCreate = GetSaveRequiredMessages(create);
                        // Each array is passed to its validator as is, even when null or empty,
                        // and creates are checked before updates and deletes; the first non-blank
                        // message ends the method.
                        if (!string.IsNullOrWhiteSpace(mesCreate))
                        {
                                var rs = new TResponse { IsSuccess = false, Message = mesCreate };
                                return ExceptionMethods.GetResponse(rs, methodName);
                        }

                        var mesUpdate = GetSaveRequiredMessages(update);
                        if (!string.IsNullOrWhiteSpace(mesUpdate))
                        {
                                var rs = new TResponse { IsSuccess = false, Message = mesUpdate };
                                return ExceptionMethods.GetResponse(rs, methodName);
                        }

                        // Delete ids use the delete validator, which gets the id array rather than
                        // models.
                        var mesDelete = GetDeleteMessages(delete);
                        if (!string.IsNullOrWhiteSpace(mesDelete))
                        {
                                var rs = new TResponse { IsSuccess = false, Message = mesDelete };
                                return ExceptionMethods.GetResponse(rs, methodName);
                        }

                        // Tạo đối tượng
                        var options = new Tuple<TDto[]?, TDto[]?, TId[]?>(create, update, delete);
                        // The result's items line up with the input: created models, updated
                        // models, then deleted models, where the third input item holds ids but
                        // the third output item holds entities.
                        var results = func.Invoke(options);
                        var rsCreate = results.Item1;
                        var rsUpdate = results.Item2;
                        var rsDelete = results.Item3;

                        // Trả lại dữ liệu
                        var msg = new StringBuilder($"Lưu {lengthCreate} / {lengthUpdate} / {lengthDelete} {ContextName} thành công!");
                        // The totals come from the input lengths, not from the arrays func
                        // returned, so they report what was requested.
                        var result = new TResponse
                        {
                                IsSuccess = true,
                                TotalCreated = lengthCreate,
                                TotalUpdated = lengthUpdate,
                                TotalDeleted = lengthDelete,
                                CreatedData = rsCreate,
                                UpdatedData = rsUpdate,
                                DeletedData = rsDelete,
                                Message = msg.ToString()
                        };
                        return ExceptionMethods.GetResponse(result, methodName);
                }
                catch (Exception ex)
                {
                        // Unlike the other catch blocks, no data fields are set here, so they keep
                        // the response type's defaults; the message repeats the three requested
                        // counts.
                        var rs = new TResponse
                        {
                                IsSuccess = false,
                                Message = ExceptionMethods.GetMessages(ex, $"Lưu {lengthCreate} / {lengthUpdate} / {lengthDelete} {ContextName} thất bại!", request),
                        };
                        return ExceptionMethods.GetResponse(rs, methodName);
                }
        }

        #endregion

}
