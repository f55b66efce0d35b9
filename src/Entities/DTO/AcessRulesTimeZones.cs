/*
 * Pairs an access rule id with a time zone id; each DataMember name equals its property name, so
 * the keys are the same whichever serializer reads the object.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BRAVITRA.Entities.DTO
{
    public class AcessRulesTimeZones
    {
      
        [DataMember(Name = "access_rule_id", IsRequired = false)]
        public long access_rule_id { get; set; }

        [DataMember(Name = "time_zone_id", IsRequired = false)]
        public long time_zone_id { get; set; }
    }
}
