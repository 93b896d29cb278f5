/*
 * Names two key-value entries for Bluetooth: device certificate and private key.
 */
namespace Calrebex.IndependentAuthorize.ComServer.Model.Bluetooth
{
    public enum KV_KEY
    {
        deviceCertificate,
        privateKey,
    }
}
