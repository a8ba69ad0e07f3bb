/*
 * Compact response implementing IResponse with the same virtual members as MDtoResponse but
 * without inheriting from it, so neither type converts to the other.
 */
using System;
using IxvoFen.Framework.Business.Dto.Response;

namespace IxvoFen.Framework.Business.Dto.Response;

public class MMinResponse : IResponse
{
    public virtual string Code { get; set; }
    public virtual bool IsSuccess { get; set; }
    public virtual string Message { get; set; }
    public virtual DateTime? DateTime { get; set; }
    public virtual string FunctionName { get; set; }
}
