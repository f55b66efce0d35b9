/*
 * Links a portal id to an access rule id, using keys identical to the property names.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BRAVITRA.Entities.DTO
{

    public class PortalAccesRules
    {
        [JsonProperty("portal_id", Required = Required.Default)]
        [DataMember(Name = "portal_id", IsRequired = false)]
        public long portal_id { get; set; }

        /// <summary>
        /// Typed as string, whereas the rule ids in UserAccessRules and AcessRulesTimeZones are
        /// long.
        /// </summary>
        [JsonProperty("access_rule_id", Required = Required.Default)]
        [DataMember(Name = "access_rule_id", IsRequired = false)]
        public string access_rule_id { get; set; }

    }
}
