/*
 * Holds a client id, email and connection name that serialize to the JSON keys client_id, email
 * and connection.
 */
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.Auth0Api
{
    public class ChangePasswordDto
    {
        [JsonProperty("client_id")]
        public string ClientId { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("connection")]
        public string Connection { get; set; }
    }
}
