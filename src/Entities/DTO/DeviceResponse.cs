/*
 * Reads a device_id key into DeviceId; if the key is missing, Required.Default leaves the value 0.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace BRAVITRA.Entities.DTO
{
    public class DeviceResponse
    {
        [JsonProperty("device_id", Required = Required.Default)]
        public long DeviceId { get; set; }        
    }
}
