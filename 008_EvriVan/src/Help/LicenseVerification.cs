/*
 * Turns a license string into LicenseInfo by Base64 decoding, AES decryption and JSON parsing. All
 * three steps run inside one try, so a failure at any of them ends in the same null result and the
 * caller cannot tell which step failed.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace EvriVan.Help.LicenseVerification
{
    /// <summary>
    /// License内容
    /// </summary>
    public class LicenseInfo
    {
        /// <summary>
        /// 软件标识
        /// </summary>
        public string SoftwareIdentity { get; set; }

        /// <summary>
        /// 工厂编码
        /// </summary>
        public string FactoryCode { get; set; }

        /// <summary>
        /// 功能编码
        /// </summary>
        public string FunctionCode { get; set; }

        /// <summary>
        /// 到期时间
        /// </summary>
        public DateTime Expire { get; set; }
    }

    /// <summary>
    /// License校验。License文件是Base64文本：16字节向量 + AES-256-CBC密文（密钥为口令的SHA-256），明文为LicenseInfo的JSON。
    /// 解不开或解析不了返回null；到期时间由调用方检查。
    /// </summary>
    public class LicenseVerificationInfo
    {
        public LicenseInfo Verification(string license, string password)
        {
            try
            {
                // Trim drops surrounding whitespace or line breaks read from a file; text that is
                // not valid Base64 throws FormatException and ends in null.
                byte[] data = Convert.FromBase64String(license.Trim());
                using (Aes aes = Aes.Create())
                {
                    aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(password));
                    byte[] iv = new byte[16];
                    // Input shorter than 16 bytes makes Array.Copy throw, and a wrong password
                    // normally fails the padding check in DecryptCbc; both are caught below.
                    Array.Copy(data, iv, 16);
                    byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(data, 16, data.Length - 16), iv);
                    // Missing JSON fields keep their defaults, so a decrypted but incomplete
                    // document still yields an object, while the JSON literal null yields null.
                    LicenseInfo info = JsonConvert.DeserializeObject<LicenseInfo>(Encoding.UTF8.GetString(plain));
                    return info;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
