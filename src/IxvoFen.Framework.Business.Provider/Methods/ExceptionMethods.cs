using System.Text.Json;
using IxvoFen.Framework.Business.Dto.Request;
using IxvoFen.Framework.Business.Dto.Response;

namespace IxvoFen.Framework.Business.Provider.Methods;

public static class ExceptionMethods
{
    /// <summary>
    /// Stamps the reply with the name of the function that made it and the time.
    /// </summary>
    public static TResponse GetResponse<TResponse>(this TResponse response, string functionName) where TResponse : IResponse
    {
        response.FunctionName = functionName;
        response.DateTime = DateTime.Now;
        return response;
    }

    /// <summary>
    /// The failure text: the given message, then the cause's own message when the request asks
    /// for it (ShowExMessage), then the request as JSON (ShowExContent).
    /// </summary>
    public static string GetMessages(this Exception exception, string message, object request)
    {
        var messages = new List<string> { message };
        if (request is MDtoRequest dtoRequest)
        {
            var cause = exception;
            while (cause.InnerException != null) cause = cause.InnerException;

            if (dtoRequest.ShowExMessage == true) messages.Add(cause.Message);
            if (dtoRequest.ShowExContent == true) messages.Add(JsonSerializer.Serialize(request, request.GetType()));
        }
        return string.Join(" ", messages);
    }
}
