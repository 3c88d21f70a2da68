/*
 * Turns an untyped payload into T: Newtonsoft tokens convert directly, and other objects
 * round-trip through System.Text.Json.
 */
using Newtonsoft.Json.Linq;

namespace ELROVEX.DSL.LSP;

public static class ObjectExtensions
{
    public static T? ToObject<T>(this object obj) where T : class
    {
        if (obj is JToken jToken)
        {
            return jToken.ToObject<T>();
        }
        else
        {
            return System.Text.Json.JsonSerializer.Deserialize<T>(System.Text.Json.JsonSerializer.Serialize(obj));
        }
    }
}
