/*
 * Adds a non-virtual SubData array of a second type to the single-payload response.
 */
using IxvoFen.Framework.Business.Dto.Response;

namespace IxvoFen.Framework.Business.Dto.Response;

public class MDtoResponse<TDto, TSubDto> : MDtoResponse<TDto>
{
    public TSubDto[] SubData { get; set; }
}
