/*
 * Holds one deserialized result payload, with a member for each kind of record the remote side
 * returns. A response usually fills only some of these members, and the rest stay null. Because
 * the class is a DataContract, only members marked DataMember take part in serialization.
 * EmitDefaultValue = false leaves null members out of the output.
 */
namespace BRAVITRA.Entities.DTO
{
    using BRAVITRA.Infraestructure.Provider;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class ResultList
    {
        /// <summary>
        /// These two are public fields rather than properties, and they carry no explicit name.
        /// Under the DataContract their keys are the field names, users and access_logs.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public User[] users;

        [DataMember(EmitDefaultValue = false)]
        public Access_Logs[] access_logs;

        /// <summary>
        /// JsonProperty supplies the snake_case key time_zones, which differs from the member name
        /// timesZones. The same pattern follows for every list below.
        /// </summary>
        [JsonProperty("time_zones")]
        [DataMember(EmitDefaultValue = false)]
        public List<TimesZones> timesZones { get; set; }

        [JsonProperty("time_spans")]
        [DataMember(EmitDefaultValue = false)]
        public List<TimeSpan> timeSpans { get; set; }

        [JsonProperty("access_rule_time_zones")]
        [DataMember(EmitDefaultValue = false)]
        public List<AcessRulesTimeZones> access_rule_time_zones { get; set; }

        [JsonProperty("user_access_rules")]
        [DataMember(EmitDefaultValue = false)]
        public List<UserAccessRules> user_access_rules { get; set; }

        [JsonProperty("access_rules")]
        [DataMember(EmitDefaultValue = false)]
        public List<AccessRules> access_rules {  get; set; }

        [JsonProperty("devices")]
        [DataMember(EmitDefaultValue = false)]
        public List<Devices> devices { get; set; }

        [JsonProperty("portals")]
        [DataMember(EmitDefaultValue = false)]
        public List<Portals> portals { get; set; }

        [JsonProperty("portal_access_rules")]
        [DataMember(EmitDefaultValue = false)]
        public List<PortalAccesRules> portal_access_rules { get; set; }

        [JsonProperty("groups")]
        [DataMember(EmitDefaultValue = false)]
        public List<Groups> groups { get; set; }

        [JsonProperty("cards")]
        [DataMember(EmitDefaultValue = false)]
        public List<Cards> cards { get; set; }
    }

    /// <summary>
    /// A card entry that carries only its id and the id of the user that owns it.
    /// </summary>
    public class Cards
    {
        [JsonProperty("id")]
        [DataMember(Name = "id")]
        public long id { get; set; }

        [JsonProperty("user_id")]
        [DataMember(Name = "user_id")]
        public long user_id { get; set; }
    }

    /// <summary>
    /// A password and salt pair. Neither member is given a name, so their keys are password and
    /// salt. A null value is left out when serialized.
    /// </summary>
    [DataContract]
    public class PasswordResponse
    {
        [DataMember(EmitDefaultValue = false)]
        public string password {  get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string salt { get; set; }
    }
}
