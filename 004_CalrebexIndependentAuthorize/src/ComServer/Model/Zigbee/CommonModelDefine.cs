using System;

#region Action Type
namespace Calrebex.IndependentAuthorize.ComServer.Model.Zigbee
{
    /// <summary> 任务类型枚举定义 </summary>
    public enum ProductionTestType
    {
        /// <summary>
        /// Values start at 0, in declaration order.
        /// </summary>
        Module,       // Module
        GateWay,        // IPC
        Single,
    }


    /// <summary> 灯动作类型枚举定义 </summary>
    public enum LightActionType
    {
        AllOn,       // 全亮
        AllOff,        // 全灭
        Twinkle,        // 闪烁
    }
    /// <summary> 灯类型枚举定义 </summary>
    public enum ColorLightType
    {
        /// <summary>
        /// Brightness is set to 6 explicitly, so the value 5 is not used.
        /// </summary>
        Red,       // 红
        Green,        // 绿
        Blue,        // 蓝
        Cold,        // 冷
        Warm,        // 暖
        Brightness = 6        // 亮
    }

    /// <summary> 电池状态类型枚举定义 </summary>
    public enum BatteryStatusType
    {
        /// <summary>
        /// Numbered 0 and 1 in declaration order; renaming or reordering changes the numbers.
        /// </summary>
        Voltage,       // Voltage
        Battery,        // Battery
    }
    /// <summary> 窗帘状态类型枚举定义 </summary>
    public enum MotorActionType
    {
        /// <summary>
        /// Positive is 0, Reversal 1, Stop 2 and Reciprocating 3.
        /// </summary>
        Positive,       // 正
        Reversal,        // 反
        Stop,       // 停
        Reciprocating        // 往复
    }


    /// <summary> 继电器动作类型枚举定义 </summary>
    public enum RelayActionType
    {
        /// <summary>
        /// Same names and order as LightActionType, so the numbers match too.
        /// </summary>
        AllOn,       // 全亮
        AllOff,        // 全灭
        Twinkle,        // 闪烁
    }

    /// <summary> 开闭型传感器类型枚举定义 </summary>
    public enum OnOffSensorType
    {
        /// <summary>
        /// Numbered 0 to 7 in the order listed; adding a value in the middle shifts all the later
        /// numbers.
        /// </summary>
        GateMagnetic,       // 门磁传感器
        Infrared,        // 红外传感器
        Photosensitive,        // 光敏传感器
        Smoke,        // 烟雾传感器
        Gas,        // 气感传感器
        WaterImmersion,        // 水浸感器
        Shock,        // 震动传感器
        Tampe,        // 防拆感器
     }

    /// <summary> 模拟型传感器类型枚举定义 </summary>
    public enum AnalogSensorType
    {
        /// <summary>
        /// The only analog sensor type, with value 0.
        /// </summary>
        TempHumi,       // 温湿度传感器
    }

}
#endregion Action Type
