/*
 * Combined batch request holding DTOs to create, DTOs to update and identifiers to delete; none of
 * the three is Required.
 */
using IxvoFen.Framework.Business.Dto.Request;

namespace IxvoFen.Framework.Business.Dto.Request;

public class MDtoRequestRanges<TDto, TId> : MDtoRequest
{
    public TDto[] CreateData { get; set; }
    public TDto[] UpdateData { get; set; }
    public TId[] DeleteIds { get; set; }
}
