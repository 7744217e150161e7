/*
 * Converts values to and from JSON for native calls: wrappers and object arrays are reduced to
 * plain values before serializing, and parsed class-and-uuid pairs turn back into wrappers through
 * _ObjectCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using TELREVIK.iOS.Native.Foundation;

namespace TELREVIK.iOS.Native.Internals {
  // Values cross to native as JSON; a wrapped object travels as {"class": native class, "uuid": its id}.
  public static class _Serializer {
    public static string _Serialize(object value) {
      return JsonSerializer.Serialize(_Plain(value));
    }
    public static object _Deserialize(string text) {
      // Null or empty text gives null without parsing.
      return string.IsNullOrEmpty(text) ? null : _Value(JsonDocument.Parse(text).RootElement);
    }
    static object _Plain(object value) {
      var wrapper = value as NSObject;
      if( wrapper != null ) {
        return new Dictionary<string, string> { { "class", wrapper._className }, { "uuid", wrapper.Uuid } };
      }
      var array = value as object[];
      // Only object[] is walked element by element, so new object[] { "card", 3 } becomes
      // ["card",3]; lists and other values go to JsonSerializer unchanged.
      return array == null ? value : Array.ConvertAll(array, _Plain);
    }
    static object _Value(JsonElement element) {
      switch( element.ValueKind ) {
        case JsonValueKind.Array:
          return element.EnumerateArray().Select(_Value).ToArray();
        case JsonValueKind.Object:
          var fields = element.EnumerateObject().ToDictionary(p => p.Name, p => _Value(p.Value));
          object className, uuid;
          // Only an object with exactly these two fields becomes a wrapper; a third field keeps it
          // a dictionary.
          if( fields.Count == 2 && fields.TryGetValue("class", out className) && fields.TryGetValue("uuid", out uuid) ) {
            // The first type in the assembly whose short name matches is used, so "NSError" gives
            // NSError; an unknown name falls back to NSObject.
            Type type = typeof(NSObject).Assembly.GetTypes().FirstOrDefault(t => t.Name == (string)className) ?? typeof(NSObject);
            return _ObjectCache._Create(type, uuid as string);
          }
          return fields;
        case JsonValueKind.String:
          return element.GetString();
        case JsonValueKind.Number:
          // Every number comes back as a double, so 3 is returned as 3.0.
          return element.GetDouble();
        case JsonValueKind.True:
          return true;
        case JsonValueKind.False:
          return false;
        default:
          return null;
      }
    }
  }
}
