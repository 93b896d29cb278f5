using System;
using System.Text;
using EvriVan.Help.LicenseVerification;
using Xunit;

namespace EvriVan.Tests.EvriVanPart
{
    /// <summary>
    /// The licence check behind the automation modes stays in force: anything that does not decrypt and parse with
    /// the caller's password is refused. No licence is made here.
    /// </summary>
    public class LicenseVerificationTests
    {
        [Fact]
        public void LicenceThatDoesNotDecryptWithThePasswordIsRefused()
        {
            var check = new LicenseVerificationInfo();
            string plain = Convert.ToBase64String(Encoding.UTF8.GetBytes(
                "{\"SoftwareIdentity\":\"SYLEVEX\",\"FactoryCode\":\"hzty\",\"FunctionCode\":\"SYLEVEX_00001\",\"Expire\":\"2099-01-01\"}"));
            Assert.Null(check.Verification(plain, "YOUR_LICENSE_PASSWORD"));
        }
    }
}
