/*
 * Wraps caller-supplied lookup and create delegates in one request-to-response pipeline, so that
 * derived services get uniform success and failure responses. Each method reads its input from a
 * request DTO and runs a validation message check first. It then invokes the delegate and turns a
 * null or non-null result into a TResponse with IsSuccess, Data and a message built from
 * ContextName. Every response, success or failure, is passed through ExceptionMethods.GetResponse
 * together with the calling method's name. Exceptions raised inside the try block become failure
 * responses whose text comes from ExceptionMethods.GetMessages, so callers receive a response
 * object rather than an exception.
 */
using IxvoFen.Framework.Business.Dto.Request;
using IxvoFen.Framework.Business.Dto.Response;
using IxvoFen.Framework.Business.Provider.Methods;
using IxvoFen.Framework.Business.Provider.Services;

namespace IxvoFen.Framework.Business.Provider.Repository.Services;

public abstract partial class BusinessRepositoryService<TDto, TRepository> : BusinessService<TDto>
    where TDto : class
{
    /// <summary>
    /// Getter-only and assigned once in the constructor, so derived services share one repository
    /// instance for their whole lifetime; its type is left open by TRepository.
    /// </summary>
    protected TRepository Repository { get; }

    protected BusinessRepositoryService(TRepository repository)
    {
        Repository = repository;
    }

    /// <summary>
    /// Looks up a single TDto by request.Id. A non-blank message from GetFindMessages returns a
    /// failure before func runs. A non-null result from func is a success, and null is a "not
    /// found" failure; both messages include ContextName and the id.
    /// </summary>
    protected TResponse Find<TRequest, TResponse, TId>(TRequest request, Func<TId, TDto?> func) where TRequest : MDtoRequestFind<TId> where TResponse : MDtoResponse<TDto>, new()
    {
        var functionName = nameof(Find);
        // The id is read before the try block, so a null request throws to the caller instead of
        // becoming a failure response; the same holds in FindBy, FindByAsync, FindMany,
        // FindManyAsync, GetValue and GetValueAsync.
        var id = request.Id;
        try
        {
            var validateMessage = GetFindMessages(id);
            if (!string.IsNullOrWhiteSpace(validateMessage))
            {
                var validate = new TResponse { IsSuccess = false, Message = validateMessage };
                return ExceptionMethods.GetResponse(validate, functionName);
            }

            var result = func(id);

            if (result is not null)
            {
                var success = new TResponse { IsSuccess = true, Data = result, Message = $"Tim {ContextName} {id} thành công!" };
                return ExceptionMethods.GetResponse(success, functionName);
            }

            var instance = new TResponse { IsSuccess = false, Message = $"Không tìm thấy {ContextName}: {id}" };
            return ExceptionMethods.GetResponse(instance, functionName);
        }
        catch (Exception ex)
        {
            // The fallback text and the request object are handed to GetMessages, which builds the
            // final message; Data is cleared so a failed response never carries a partial result.
            var error = new TResponse { IsSuccess = false, Data = null, Message = ExceptionMethods.GetMessages(ex, $"Tim {ContextName} {id} thất bại!", request) };
            return ExceptionMethods.GetResponse(error, functionName);
        }
    }

    /// <summary>
    /// Same flow as Find, but the caller's name label is put into both messages. For example, name
    /// "Email" gives the success text "... theo Email = {id} ...", so the label should describe
    /// what the id represents.
    /// </summary>
    protected TResponse FindBy<TRequest, TResponse, TId>(string name, TRequest request, Func<TId, TDto?> func) where TRequest : MDtoRequestFind<TId> where TResponse : MDtoResponse<TDto>, new()
    {
        var functionName = nameof(FindBy);
        TId id = request.Id;
        try
        {
            var validateMessage = GetFindMessages(id);
            if (!string.IsNullOrWhiteSpace(validateMessage))
            {
                var validate = new TResponse { IsSuccess = false, Message = validateMessage };
                return ExceptionMethods.GetResponse(validate, functionName);
            }

            var result = func(id);

            if (result is not null)
            {
                var success = new TResponse { IsSuccess = true, Data = result, Message = $"Tim {ContextName} theo {name} = {id} thành công!" };
                return ExceptionMethods.GetResponse(success, functionName);
            }

            var instance = new TResponse { IsSuccess = false, Message = $"Không tìm thấy {ContextName} theo {name} = {id}" };
            return ExceptionMethods.GetResponse(instance, functionName);
        }
        catch (Exception ex)
        {
            var error = new TResponse { IsSuccess = false, Data = null, Message = ExceptionMethods.GetMessages(ex, $"Tim {ContextName} theo {name} = {id} thất bại!", request) };
            return ExceptionMethods.GetResponse(error, functionName);
        }
    }

    /// <summary>
    /// Asynchronous twin of FindBy. Because func is awaited inside the try block, a faulted task is
    /// caught and turned into a failure response just like a synchronous throw.
    /// </summary>
    protected async Task<TResponse> FindByAsync<TRequest, TResponse, TId>(string name, TRequest request, Func<TId, Task<TDto?>> func) 
        where TRequest: MDtoRequestFind<TId> 
        where TResponse : MDtoResponse<TDto>, new()
    {
        var functionName = nameof(FindByAsync);
        TId id = request.Id;
        try
        {
            var validateMessage = GetFindMessages(id);
            if (!string.IsNullOrWhiteSpace(validateMessage))
            {
                var validate = new TResponse { IsSuccess = false, Message = validateMessage };
                return ExceptionMethods.GetResponse(validate, functionName);
            }

            var result = await func(id);

            if (result is not null)
            {
                var success = new TResponse { IsSuccess = true, Data = result, Message = $"Tim {ContextName} theo {name} = {id} thành công!" };
                return ExceptionMethods.GetResponse(success, functionName);
            }

            var instance = new TResponse { IsSuccess = false, Message = $"Không tìm thấy {ContextName} theo {name} = {id}" };
            return ExceptionMethods.GetResponse(instance, functionName);
        }
        catch (Exception ex)
        {
            var error = new TResponse { IsSuccess = false, Data = null, Message = ExceptionMethods.GetMessages(ex, $"Tim {ContextName} theo {name} = {id} thất bại!", request) };
            return ExceptionMethods.GetResponse(error, functionName);
        }
    }

    /// <summary>
    /// Returns an array of TDto matching one key value and uses a range response type. A null id is
    /// rejected first with a message naming propertyName. After that, a validation message check
    /// runs, and then func is called.
    /// </summary>
    protected TResponse FindMany<TRequest, TResponse, TId>(string propertyName, TRequest request, Func<TId, TDto?[]> func) where TRequest : MDtoRequestFind<TId> where TResponse : MDtoResponseRange<TDto>, new()
    {
        var functionName = nameof(FindMany);
        var id = request.Id;
        try
        {
            // This check only matters when TId is a reference or nullable type; for a plain value
            // type such as int, id is never null and the flow goes straight to validation.
            if (id is null)
            {
                var requiredIdFailure = new TResponse { IsSuccess = false, Data = null, Message = $"Không có {ContextName} > {propertyName} để tìm!" };
                return ExceptionMethods.GetResponse(requiredIdFailure, functionName);
            }

            var validateMessage = GetDeleteMessages(id);
            if (!string.IsNullOrWhiteSpace(validateMessage))
            {
                var validate = new TResponse { IsSuccess = false, Message = validateMessage };
                return ExceptionMethods.GetResponse(validate, functionName);
            }

            var result = func(id);

            // Only a null array counts as "not found"; an empty array is non-null, so it is
            // reported as a success with zero items.
            if (result is not null)
            {
                var success = new TResponse { IsSuccess = true, Data = result, Message = $"Tìm {ContextName} > {propertyName} = {id} thành công!" };
                return ExceptionMethods.GetResponse(success, functionName);
            }

            var instance = new TResponse { IsSuccess = false, Message = $"Không tìm thấy dữ liệu {ContextName} > {propertyName} = {id}!" };
            return ExceptionMethods.GetResponse(instance, functionName);
        }
        catch (Exception ex)
        {
            var error = new TResponse { IsSuccess = false, Data = null, Message = ExceptionMethods.GetMessages(ex, $"Tìm {ContextName}  > {propertyName} = {id} thất bại!", request) };
            return ExceptionMethods.GetResponse(error, functionName);
        }
    }

    /// <summary>
    /// Asynchronous twin of FindMany with the same null-id check, validation order and
    /// null-versus-empty rule; an awaited fault is caught like a synchronous exception.
    /// </summary>
    protected async Task<TResponse> FindManyAsync<TRequest, TResponse, TId>(string propertyName, TRequest request, Func<TId, Task<TDto?[]>> func)
        where TRequest : MDtoRequestFind<TId>
        where TResponse : MDtoResponseRange<TDto>, new()
    {
        var functionName = nameof(FindManyAsync);
        var id = request.Id;
        try
        {
            if (id is null)
            {
                var requiredIdFailure = new TResponse { IsSuccess = false, Data = null, Message = $"Không có {ContextName} > {propertyName} để tìm!" };
                return ExceptionMethods.GetResponse(requiredIdFailure, functionName);
            }

            var validateMessage = GetDeleteMessages(id);
            if (!string.IsNullOrWhiteSpace(validateMessage))
            {
                var validate = new TResponse { IsSuccess = false, Message = validateMessage };
                return ExceptionMethods.GetResponse(validate, functionName);
            }

            var result = await func(id);

            if (result is not null)
            {
                var success = new TResponse { IsSuccess = true, Data = result, Message = $"Tìm {ContextName} > {propertyName} = {id} thành công!" };
                return ExceptionMethods.GetResponse(success, functionName);
            }

            var instance = new TResponse { IsSuccess = false, Message = $"Không tìm thấy dữ liệu {ContextName} > {propertyName} = {id}!" };
            return ExceptionMethods.GetResponse(instance, functionName);
        }
        catch (Exception ex)
        {
            var error = new TResponse { IsSuccess = false, Data = null, Message = ExceptionMethods.GetMessages(ex, $"Tìm {ContextName}  > {propertyName} = {id} thất bại!", request) };
            return ExceptionMethods.GetResponse(error, functionName);
        }
    }

    /// <summary>
    /// Loads every TDto through func with no id or validation step. The request is used only as
    /// context for the error message. A null array gives a failure, and any non-null array,
    /// including an empty one, gives a success.
    /// </summary>
    protected TResponse All<TRequest, TResponse>(TRequest request, Func<TDto?[]> func, bool allowAll = false)
        where TRequest : MDtoRequest
        where TResponse : MDtoResponseRange<TDto>, new()
    {
        var functionName = nameof(All);
        var typeLabel = "tất cả";
        try
        {
            var result = func();

            if (result is not null)
            {
                var success = new TResponse { IsSuccess = true, Data = result, Message = $"Tìm {typeLabel} {ContextName} thành công!" };
                return ExceptionMethods.GetResponse(success, functionName);
            }

            var instance = new TResponse { IsSuccess = false, Message = $"Không tìm thấy {typeLabel} dữ liệu {ContextName}!" };
            return ExceptionMethods.GetResponse(instance, functionName);
        }
        catch (Exception ex)
        {
            var error = new TResponse { IsSuccess = false, Data = null, Message = ExceptionMethods.GetMessages(ex, $"Tìm {typeLabel} {ContextName} thất bại!", request) };
            return ExceptionMethods.GetResponse(error, functionName);
        }
    }

    /// <summary>
    /// Looks up several TDto by request.Ids. Unlike the single-id methods, it reaches the request
    /// with null-conditional access, so a null request or null Ids does not throw here and is
    /// handled by the emptiness check instead.
    /// </summary>
    protected TResponse FindRange<TRequest, TResponse, TId>(TRequest request, Func<TId?[], TDto?[]> func, bool allowAll = false)
        where TRequest : MDtoRequestFindRange<TId>
        where TResponse : MDtoResponseRange<TDto>, new()
    {
        var functionName = nameof(FindRange);
        // Captured before the try so the catch message can use it too. The number shown in
        // messages is the count of requested ids, not of rows found. For example, three ids with
        // two matches still reads "Tìm 3 ... thành công!". When Ids is null the count is null and
        // prints as nothing.
        var arrayLength = request?.Ids?.Length;
        try
        {
            var ids = request?.Ids;
            // With allowAll false, a null or empty id array fails immediately. With allowAll true,
            // the same null or empty array moves on to validation and is passed to func unchanged,
            // so func must cope with null.
            if (!allowAll && (ids is null || !ids.Any()))
            {
                var requiredIdsFailure = new TResponse { IsSuccess = false, Data = null, Message = $"Không có các Ids {ContextName} để tìm!" };
                return ExceptionMethods.GetResponse(requiredIdsFailure, functionName);
            }

            var validateMessage = GetDeleteMessages(ids);
            if (!string.IsNullOrWhiteSpace(validateMessage))
            {
                var validate = new TResponse { IsSuccess = false, Message = validateMessage };
                return ExceptionMethods.GetResponse(validate, functionName);
            }

            var result = func(ids);

            if (result is not null)
            {
                var success = new TResponse { IsSuccess = true, Data = result, Message = $"Tìm {arrayLength} {ContextName} thành công!" };
                return ExceptionMethods.GetResponse(success, functionName);
            }

            var instance = new TResponse { IsSuccess = false, Message = $"Không tìm thấy {arrayLength} dữ liệu {ContextName}!" };
            return ExceptionMethods.GetResponse(instance, functionName);
        }
        catch (Exception ex)
        {
            var error = new TResponse { IsSuccess = false, Data = null, Message = ExceptionMethods.GetMessages(ex, $"Tìm {arrayLength} {ContextName} thất bại!", request) };
            return ExceptionMethods.GetResponse(error, functionName);
        }
    }

    /// <summary>
    /// Fetches one derived value instead of a whole TDto, with the response typed on TValue. The
    /// caller supplies functionName, which is what GetResponse receives, and valueLabel names the
    /// value in messages. Validation and null handling follow Find.
    /// </summary>
    protected TResponse GetValue<TRequest, TResponse, TId, TValue>(string functionName, TRequest request, string valueLabel, Func<TId, TValue?> func) where TRequest : MDtoRequestFind<TId> where TResponse : MDtoResponse<TValue>, new()
    {
        var id = request.Id;
        try
        {
            var validateMessage = GetFindMessages(id);
            if (!string.IsNullOrWhiteSpace(validateMessage))
            {
                var validate = new TResponse { IsSuccess = false, Message = validateMessage };
                return ExceptionMethods.GetResponse(validate, functionName);
            }

            var result = func(id);

            if (result is not null)
            {
                var success = new TResponse { IsSuccess = true, Data = result, Message = $"Tim {valueLabel} {ContextName} {id} thành công!" };
                return ExceptionMethods.GetResponse(success, functionName);
            }

            var instance = new TResponse { IsSuccess = false, Message = $"Không tìm thấy {valueLabel} {ContextName}: {id}" };
            return ExceptionMethods.GetResponse(instance, functionName);
        }
        catch (Exception ex)
        {
            // Data = default is used here instead of null because TValue is unconstrained; for a
            // value-type TValue, this stores that type's default, such as 0.
            var error = new TResponse { IsSuccess = false, Data = default, Message = ExceptionMethods.GetMessages(ex, $"Tim {valueLabel} {ContextName} {id} thất bại!", request) };
            return ExceptionMethods.GetResponse(error, functionName);
        }
    }

    /// <summary>
    /// Asynchronous twin of GetValue. func is awaited inside the try block, so faults are caught,
    /// and the caller-supplied functionName is used on every response path.
    /// </summary>
    protected async Task<TResponse> GetValueAsync<TRequest, TResponse, TId, TValue>(
       string functionName,
       TRequest request,
       string valueLabel,
       Func<TId, Task<TValue?>> func)
        where TRequest : MDtoRequestFind<TId>
        where TResponse : MDtoResponse<TValue>, new()
    {
        TId? id = request.Id;
        try
        {
            var validateMessage = GetFindMessages(id);
            if (!string.IsNullOrWhiteSpace(validateMessage))
            {
                var validate = new TResponse { IsSuccess = false, Message = validateMessage };
                return ExceptionMethods.GetResponse(validate, functionName);
            }

            var result = await func(id);

            if (result is not null)
            {
                var success = new TResponse { IsSuccess = true, Data = result, Message = $"Tim {valueLabel} {ContextName} {id} thành công!" };
                return ExceptionMethods.GetResponse(success, functionName);
            }

            var instance = new TResponse { IsSuccess = false, Message = $"Không tìm thấy {valueLabel} {ContextName}: {id}" };
            return ExceptionMethods.GetResponse(instance, functionName);
        }
        catch (Exception ex)
        {
            var error = new TResponse { IsSuccess = false, Data = default, Message = ExceptionMethods.GetMessages(ex, $"Tim {valueLabel} {ContextName} {id} thất bại!", request) };
            return ExceptionMethods.GetResponse(error, functionName);
        }
    }

    /// <summary>
    /// Shortcut for the common case where the stored model is TDto itself. It forwards to the
    /// three-type overload with TModel fixed to TDto, so both share one validation and response
    /// flow.
    /// </summary>
    protected TResponse Create<TRequest, TResponse>(TRequest request, Func<TDto, TDto?> func) where TRequest : MDtoRequest<TDto> where TResponse : MDtoResponse<TDto>, new()
    {
        return Create<TDto, TRequest, TResponse>(request, func);
    }

    /// <summary>
    /// Same shortcut for updates. It forwards with TModel fixed to TDto so that callers need only
    /// two type arguments.
    /// </summary>
    protected TResponse Update<TRequest, TResponse>(TRequest request, Func<TDto, TDto?> func) where TRequest : MDtoRequest<TDto> where TResponse : MDtoResponse<TDto>, new()
    {
        return Update<TDto, TRequest, TResponse>(request, func);
    }

    /// <summary>
    /// Inserts a model that is TDto or a subtype of it. A missing request or missing Data fails
    /// first, then GetSaveRequiredMessages can block the save, and only then does func run.
    /// </summary>
    protected TResponse Create<TModel, TRequest, TResponse>(TRequest request, Func<TModel, TModel?> func)
        where TModel : class, TDto
        where TRequest : MDtoRequest<TModel>
        where TResponse : MDtoResponse<TModel>, new()
    {
        var functionName = nameof(Create);
        try
        {
            // The null-conditional access means a null request is reported as "no data to add"
            // instead of throwing.
            var dto = request?.Data;
            if (dto is null)
            {
                var inputFailure = new TResponse { IsSuccess = false, Data = null, Message = $"Không có dữ liệu {ContextName} để thêm!" };
                return ExceptionMethods.GetResponse(inputFailure, functionName);
            }

            var validateMessage = GetSaveRequiredMessages(dto);
            if (!string.IsNullOrWhiteSpace(validateMessage))
            {
                var validate = new TResponse { IsSuccess = false, Message = validateMessage };
                return ExceptionMethods.GetResponse(validate, functionName);
            }

            // The value returned by func is placed in the response as is; unlike the find methods,
            // there is no null check here, so a null return is still reported with IsSuccess true.
            TModel? model = func(dto);

            var success = new TResponse { IsSuccess = true, Data = model, Message = $"Thêm {ContextName} thành công!" };
            return ExceptionMethods.GetResponse(success, functionName);
        }
        catch (Exception ex)
        {
            // Any exception from validation or from func ends here. The original request is passed
            // along so GetMessages can use it when building the error text.
            var error = new TResponse { IsSuccess = false, Data = null, Message = ExceptionMethods.GetMessages(ex, $"Thêm {ContextName} thất bại!", request) };
            return ExceptionMethods.GetResponse(error, functionName);
        }
    }
}
