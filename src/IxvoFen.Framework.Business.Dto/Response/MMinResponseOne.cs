/*
 * Compact response whose single payload is a plain string rather than a generic DTO.
 */
using IxvoFen.Framework.Business.Dto.Response;

namespace IxvoFen.Framework.Business.Dto.Response;

public class MMinResponseOne : MMinResponse
{
    public virtual string Data { get; set; }
}
