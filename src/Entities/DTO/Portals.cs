/*
 * Describes a portal by id and name plus the ids of the two areas it connects, from and to. All
 * four keys are optional under Required.Default, so a missing area id reads as 0, which cannot be
 * told apart from a real id of 0.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BRAVITRA.Entities.DTO
{
    public class Portals
    {
        [JsonProperty("id", Required = Required.Default)]
        [DataMember(Name = "id", IsRequired = false)]
        public long id { get; set; }

        [JsonProperty("name", Required = Required.Default)]
        [DataMember(Name = "name", IsRequired = false)]
        public string name { get; set; }

        [JsonProperty("area_from_id", Required = Required.Default)]
        [DataMember(Name = "area_from_id", IsRequired = false)]
        public long area_from_id { get; set; }

        [JsonProperty("area_to_id", Required = Required.Default)]
        [DataMember(Name = "area_to_id", IsRequired = false)]
        public long area_to_id { get; set; }

    }
}
