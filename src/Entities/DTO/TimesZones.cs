/*
 * An id and name pair for a time zone, mapped to the keys id and name.
 */
namespace BRAVITRA.Entities.DTO
{
    using System.Runtime.Serialization;

    public class TimesZones
    {
        [Newtonsoft.Json.JsonProperty("id")]
        [DataMember(Name = "id")]
        public long id { get; set; }

        [Newtonsoft.Json.JsonProperty("name")]
        [DataMember(Name = "name")]
        public string name { get; set; }
    }
}
