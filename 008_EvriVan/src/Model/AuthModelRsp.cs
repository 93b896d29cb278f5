/*
 * Holds an authorization response: a success flag, error code and message, and an AuthResult
 * payload.
 */
namespace EvriVan.Model
{
    public class AuthModelRsp
    {
        public AuthResult result { get; set; }

        public int t { get; set; }

        public bool success { get; set; }

        public string errorMsg { get; set; }

        public string errorCode { get; set; }
    }
}
