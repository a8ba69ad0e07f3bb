/*
 * Single-payload response; Data is virtual and holds its type's default until set.
 */
using IxvoFen.Framework.Business.Dto.Response;

namespace IxvoFen.Framework.Business.Dto.Response;

public class MDtoResponse<TDto> : MDtoResponse
{
    public virtual TDto Data { get; set; }
}
