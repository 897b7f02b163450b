/*
 * Holds one color temperature integer, serialized by Json.NET under the key colorTemperature.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace brireria.Core.Device.Control.ColorTemperature.Model
{
    [DataContract]
    public class ColorTemperatureData
    {
        [JsonProperty("colorTemperature")]
        public int Value { get; set; }
    }
}
