/*
 * Wrappers for count queries: users and time_zones each hold a list of count rows.
 */
namespace BRAVITRA.Entities.DTO
{
    using System.Collections.Generic;

    public class UsersCountResponse
    {
        [Newtonsoft.Json.JsonProperty("users")]
        public List<CountResult> Users { get; set; }
    }

    public class TimeZonesCountResponse
    {
        [Newtonsoft.Json.JsonProperty("time_zones")]
        public List<CountResult> TimeZones { get; set; }
    }

    public class CountResult
    {
        /// <summary>
        /// The JSON key is the literal text COUNT(*), so Total is filled only when the payload uses
        /// exactly that key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("COUNT(*)")]
        public int Total { get; set; }
    }
}
