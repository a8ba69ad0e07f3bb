/*
 * Sets the single-payload response's type to string, giving a non-generic type for text results.
 */
using IxvoFen.Framework.Business.Dto.Response;

namespace IxvoFen.Framework.Business.Dto.Response;

public class MDtoResponseString : MDtoResponse<string>
{
}
