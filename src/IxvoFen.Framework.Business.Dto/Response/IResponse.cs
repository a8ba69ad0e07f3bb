/*
 * Common contract for response envelopes: a status code, a success flag, a message, an optional
 * timestamp and a function name.
 */
using System;

namespace IxvoFen.Framework.Business.Dto.Response;

public interface IResponse
{
    string Code { get; set; }
    bool IsSuccess { get; set; }
    string Message { get; set; }
    DateTime? DateTime { get; set; }
    string FunctionName { get; set; }
}
