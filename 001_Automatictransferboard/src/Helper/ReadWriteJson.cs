/*
 * Plain data classes that Json.NET serializes into command payloads or reads from board replies;
 * the public fields A and B of IOclass become JSON keys just as the properties do.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace Automatic_transfer_board.Helper
{
    public class CommandMsg
    {
        /// <summary>
        /// MakeUpCommand expects a PinboardIO here for SetIO and a ControlCommand for SetCommand.
        /// </summary>
        public object msg { get; set;}
        public string receiveflag { get; set; }
        public List<Byte> ReceivedataArray { get; set; }
        public Byte Commandcode { get; set; }
    }
    public class Switch
    {
        public int type { get; set; }
        public int channel { get; set; }
        public int mode { get; set; }
    }
    public class UniversalResult
    {
        public string ret { get; set; }
    }
    public class PinboradChannel2COM
    {
        public int Channelnum { get; set; }
        public string COMname { get; set; }
    }
    public class PinboardIO
    {
        public List<string> PAList { get; set; }
        public List<string> PBList { get; set; }
    }
    public class IOclass
    {
        public int[] A;
        public int[] B;
    }
    public class ControlCommand
    {
        public string ctrl { get; set; }
    }
}
