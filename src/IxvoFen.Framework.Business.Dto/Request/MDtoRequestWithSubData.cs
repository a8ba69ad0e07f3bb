/*
 * Adds an optional SubData array of a second type on top of the single Data payload.
 */
using IxvoFen.Framework.Business.Dto.Request;

namespace IxvoFen.Framework.Business.Dto.Request;

public class MDtoRequest<TDto, TSubDto> : MDtoRequest<TDto>
{
    public TSubDto[] SubData { get; set; }
}
