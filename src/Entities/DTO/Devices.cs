/*
 * Carries a device's id, name, ip and public_key, each mapped to an identical key.
 * Required.Default on every member means a payload that lacks any of them still deserializes,
 * leaving 0 for id and null for the strings.
 */
using BRAVITRA.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;


namespace BRAVITRA.Entities.DTO
{
    public class Devices
    {
        [JsonProperty("id", Required = Required.Default)]
        [DataMember(Name = "id", IsRequired = false)]
        public long id { get; set; }

        [JsonProperty("name", Required = Required.Default)]
        [DataMember(Name = "name", IsRequired = false)]
        public string name { get; set; }

        [JsonProperty("ip", Required = Required.Default)]
        [DataMember(Name = "ip", IsRequired = false)]
        public string ip { get; set; }

        [JsonProperty("public_key", Required = Required.Default)]
        [DataMember(Name = "public_key", IsRequired = false)]
        public string public_key { get; set; }
    }
}
