/*
 * Mirrors the combined batch request, with a DTO array and a nullable count for each outcome; the
 * counts are set independently of the arrays, and deletions come back as DTOs although the request
 * sends identifiers.
 */
using IxvoFen.Framework.Business.Dto.Response;

namespace IxvoFen.Framework.Business.Dto.Response;

public class MDtoResponseRanges<TDto> : MDtoResponse
{
    public virtual TDto[] CreatedData { get; set; }
    public virtual TDto[] UpdatedData { get; set; }
    public virtual TDto[] DeletedData { get; set; }

    public virtual int? TotalCreated { get; set; }
    public virtual int? TotalUpdated { get; set; }
    public virtual int? TotalDeleted { get; set; }
}
