/*
 * Enums for SubG light colours, light, relay and motor actions, and sensor kinds; they mirror the
 * Zigbee namespace's enums but are distinct types.
 */
namespace EvriVan.ModuleType.SubG
{
    public enum ColorLightType
    {
        Red,
        Green,
        Blue,
        Cold,
        Warm
    }

    public enum LightActionType
    {
        AllOn,
        AllOff,
        Twinkle
    }

    /// <summary>
    /// Same members as LightActionType, yet a separate type, so values need a cast between them.
    /// </summary>
    public enum RelayActionType
    {
        AllOn,
        AllOff,
        Twinkle
    }

    public enum OnOffSensorType
    {
        GateMagnetic,
        Infrared,
        Photosensitive,
        Smoke,
        Gas,
        WaterImmersion,
        Shock,
    }

    public enum AnalogSensorType
    {
        TempHumi,
    }

    public enum MotorActionType
    {
        Positive,
        Reversal,
        Stop,
        Reciprocating
    }
}
