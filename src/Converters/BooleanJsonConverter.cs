/*
 * Lets Json.NET read bool properties from loose text such as yes/no, y/n or 1/0 as well as
 * true/false. MonitorInfo passes it to JsonConvert when it deserializes a server reply. Writing is
 * left empty.
 */
using Newtonsoft.Json;
using System;

namespace EmsMobileApp.Converters
{
    public class BooleanJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(bool));
        }

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer)
        {
            // The token is turned into a string, lower-cased and trimmed, so " Yes ", "TRUE" and a
            // numeric 1 all match. Values outside the eight cases go to a fresh serializer that
            // lacks this converter.
            var stringValue = reader.Value.ToString().ToLower().Trim();
            switch (stringValue)
            {
                case "true":
                case "yes":
                case "y":
                case "1":
                    return true;

                case "false":
                case "no":
                case "n":
                case "0":
                    return false;
            }

            // If we reach here, we're pretty much going to throw an error so let's let Json.NET throw it's pretty-fy'd error message
            return new JsonSerializer().Deserialize(reader, objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {

        }
    }
}
