/*
 * Base request carrying per-call options; JsonIgnore keeps all three properties out of JSON
 * reading and writing, so callers set them in code.
 */
using System.Text.Json.Serialization;
using IxvoFen.Framework.Business.Dto.Request;

namespace IxvoFen.Framework.Business.Dto.Request;

public class MDtoRequest
{
    [JsonIgnore]
    public string LangCode { get; set; }
    [JsonIgnore]
    public bool? ShowExMessage { get; set; }
    [JsonIgnore]
    public bool? ShowExContent { get; set; }
}
