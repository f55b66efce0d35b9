/*
 * Maps session_is_valid to SessionIsValid, which stays false when absent.
 */
using Newtonsoft.Json;

namespace BRAVITRA.Infraestructure.Provider
{
    public class SessionValidationResponse
    {
        [JsonProperty("session_is_valid")]
        public bool SessionIsValid { get; set; }
    }
}
