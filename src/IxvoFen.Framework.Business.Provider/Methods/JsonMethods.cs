/*
 * Reads a JSON string into a T using the caller's serializer options.
 */
using System.Text.Json;

namespace IxvoFen.Framework.Business.Provider.Methods;

public static class JsonMethods
{
    public static T ToObject<T>(this string json, JsonSerializerOptions so)
    {
        return JsonSerializer.Deserialize<T>(json, so);
    }
}
