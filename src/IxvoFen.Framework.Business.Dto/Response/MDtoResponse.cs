/*
 * Base implementation of IResponse; every member is virtual so derived responses can override it,
 * and DateTime stays null unless set.
 */
using System;
using IxvoFen.Framework.Business.Dto.Response;

namespace IxvoFen.Framework.Business.Dto.Response;

public class MDtoResponse : IResponse
{
    public virtual string Code { get; set; }
    public virtual bool IsSuccess { get; set; }
    public virtual string Message { get; set; }
    public virtual DateTime? DateTime { get; set; }
    public virtual string FunctionName { get; set; }
}
