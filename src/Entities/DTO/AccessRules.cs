/*
 * Wraps a single id whose key equals the property name; Required.Default lets the key be absent,
 * which leaves 0.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BRAVITRA.Entities.DTO
{
    public class AccessRules
    {
        [JsonProperty("id", Required = Required.Default)]
        [DataMember(Name = "id", IsRequired = false)]
        public long id { get; set; }

    }
}
