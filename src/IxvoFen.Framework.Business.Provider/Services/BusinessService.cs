using System.ComponentModel.DataAnnotations;

namespace IxvoFen.Framework.Business.Provider.Services;

/// <summary>
/// Base of the business services: the rules that keys and data must pass before the store is
/// reached. Each rule gives a message when it refuses, and null when it lets the input through.
/// </summary>
public abstract class BusinessService<TDto> where TDto : class
{
    /// <summary>
    /// The name that the messages give the data.
    /// </summary>
    protected virtual string ContextName => typeof(TDto).Name;

    protected virtual string GetFindMessages<TId>(TId id, string label = "Id")
    {
        return IsMissing(id) ? $"Không có {label} {ContextName} để tìm!" : null;
    }

    protected virtual string GetDeleteMessages<TId>(TId id, string label = "Id")
    {
        return IsMissing(id) ? $"Không có {label} {ContextName} để xóa!" : null;
    }

    protected virtual string GetDeleteMessages<TId>(TId[] ids, string label = "Id")
    {
        return ids != null && ids.Any(id => IsMissing(id)) ? $"Không có {label} {ContextName} để xóa!" : null;
    }

    /// <summary>
    /// Runs the data annotations of every property ([Required] and the like).
    /// </summary>
    protected virtual string GetSaveRequiredMessages(TDto dto)
    {
        var results = new List<ValidationResult>();
        Validator.TryValidateObject(dto, new ValidationContext(dto), results, true);
        return results.Count > 0 ? string.Join(" ", results.Select(r => r.ErrorMessage)) : null;
    }

    protected virtual string GetSaveRequiredMessages(TDto[] dtos)
    {
        var messages = dtos?.Select(GetSaveRequiredMessages).Where(m => !string.IsNullOrWhiteSpace(m)).ToArray();
        return messages is { Length: > 0 } ? string.Join(" ", messages) : null;
    }

    private static bool IsMissing<TId>(TId id)
    {
        return id is null || (id is string text && string.IsNullOrWhiteSpace(text));
    }
}
