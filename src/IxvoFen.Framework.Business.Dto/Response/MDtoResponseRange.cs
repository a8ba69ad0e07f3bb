/*
 * Batch response with a DTO array; Total is stored separately and is not derived from the array's
 * length.
 */
using IxvoFen.Framework.Business.Dto.Response;

namespace IxvoFen.Framework.Business.Dto.Response;

public class MDtoResponseRange<TDto> : MDtoResponse
{
    public virtual TDto[] Data { get; set; }
    public virtual int? Total { get; set; }
}
