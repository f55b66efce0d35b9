/*
 * Carries one time span: its own id and name, the time zone id it belongs to, start and end
 * values, one long per weekday and three holiday fields. The class has no DataContract attribute,
 * and each DataMember name equals its property name, so the serialized keys are the property names
 * in either case.
 */
using System.Runtime.Serialization;

namespace BRAVITRA.Entities.DTO
{
    /// <summary>
    /// The name clashes with System.TimeSpan, so a file that also imports System must alias this
    /// type, as IIdFaceProvider does, or write it fully qualified.
    /// </summary>
    public class TimeSpan
    {
        [DataMember(Name = "name", IsRequired = false)]
        public string name { get; set; }

        [DataMember(Name = "id", IsRequired = false)]
        public long id { get; set; }

        [DataMember(Name = "time_zone_id", IsRequired = false)]
        public long time_zone_id { get; set; }

        [DataMember(Name = "start", IsRequired = false)]
        public long start { get; set; }

        [DataMember(Name = "end", IsRequired = false)]
        public long end { get; set; }

        [DataMember(Name = "sun", IsRequired = false)]
        public long sun { get; set; }

        [DataMember(Name = "mon", IsRequired = false)]
        public long mon { get; set; }

        [DataMember(Name = "tue", IsRequired = false)]
        public long tue { get; set; }

        [DataMember(Name = "wed", IsRequired = false)]
        public long wed { get; set; }

        [DataMember(Name = "thu", IsRequired = false)]
        public long thu { get; set; }

        [DataMember(Name = "fri", IsRequired = false)]
        public long fri { get; set; }

        [DataMember(Name = "sat", IsRequired = false)]
        public long sat { get; set; }

        [DataMember(Name = "hol1", IsRequired = false)]
        public long hol1 { get; set; }

        [DataMember(Name = "hol2", IsRequired = false)]
        public long hol2 { get; set; }

        [DataMember(Name = "hol3", IsRequired = false)]
        public long hol3 { get; set; }
    }
}
