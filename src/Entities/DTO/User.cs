/*
 * Serializes a user under DataContract rules: only marked members are included, and
 * EmitDefaultValue = false omits any member still at its default, so an id of 0, a null name or an
 * end_time of 0 is left out of the output instead of being written as 0 or null.
 */
using System.Runtime.Serialization;

namespace BRAVITRA.Entities.DTO
{
    [DataContract]
    public class User
    {
        [DataMember(EmitDefaultValue = false)]
        public long id;
        [DataMember(EmitDefaultValue = false)]
        public string name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string registration;
        [DataMember(EmitDefaultValue = false)]
        public string password;
        [DataMember(EmitDefaultValue = false)]
        public string salt;
        [DataMember(EmitDefaultValue = false)]
        public int user_type_id;
        [DataMember(EmitDefaultValue = false)]
        public int begin_time;
        [DataMember(EmitDefaultValue = false)]
        public int end_time;
        [DataMember(EmitDefaultValue = false)]
        public int image_timestamp;
        [DataMember(EmitDefaultValue = false)]
        public int last_access;
    }
}
