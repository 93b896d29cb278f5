/*
 * Wi-Fi protocol types, where MQTT, LwIP and LinuxLwIP alias WiFi, Android and Linux, and
 * key-value entry names.
 */
namespace Calrebex.IndependentAuthorize.ComServer.Model.WiFi
{
    public enum WiFiProtocolType
    {
        WiFi,
        Android,
        Linux,
        MQTT = WiFi, LwIP = Android, LinuxLwIP = Linux,
    }
    public enum KV_KEY
    { 
        deviceCertificate,
        privateKey,
        SPInfo
    }
}
