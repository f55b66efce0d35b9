/*
 * Links a user id to an access rule id.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BRAVITRA.Entities.DTO
{

    public class UserAccessRules
    {
        [JsonProperty("user_id", Required = Required.Default)]
        [DataMember(Name = "user_id", IsRequired = false)]
        public long user_id { get; set; }

        /// <summary>
        /// The property is named access_rules_id, but JsonProperty maps it to the key
        /// access_rule_id, so Json.NET reads and writes the singular key.
        /// </summary>
        [JsonProperty("access_rule_id", Required = Required.Default)]
        [DataMember(Name = "access_rule_id", IsRequired = false)]
        public long access_rules_id { get; set; }


    }
}
