/*
 * Gives the frame's command byte two names: CommandCode takes each value from CommandList, so
 * Configuration is 0x01 and Control is 0x02.
 */
using System;
namespace Automatic_transfer_board.Helper
{
    /// <summary>
    /// 帧中的命令字节(cmdID)
    /// </summary>
    public enum CommandList : byte
    {
        SetIO = 0x01,       //配置管脚描述
        SetCommand = 0x02   //控制管脚电平
    }

    /// <summary>
    /// 发送命令时使用的命令码，与CommandList一一对应
    /// </summary>
    public enum CommandCode : byte
    {
        Configuration = CommandList.SetIO,
        Control = CommandList.SetCommand
    }
}
