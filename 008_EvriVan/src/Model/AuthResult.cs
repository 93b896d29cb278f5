/*
 * Holds the credentials returned by authorization: access and PSK keys, identifiers, the
 * certificate and private key as strings, and an integer CRC32 field for each of those two.
 */
using Newtonsoft.Json;

namespace EvriVan.Model
{
    [JsonObject("Result")]
    public class AuthResult
    {
        public string accessKey { get; set; }

        public string requestId { get; set; }

        public string uuid { get; set; }

        public string mac { get; set; }

        public string pskKey { get; set; }

        public string certificateContent { get; set; }

        public string privateKey { get; set; }

        public int crc32CertificateContent { get; set; }

        public int crc32PrivateKey { get; set; }
    }
}
