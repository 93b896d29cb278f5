/*
 * Builds command frames for the board and reads the status flag from its replies. MakeUpCommand
 * serializes a CommandMsg payload to JSON, using GetIO for pin lists, then frames it with a length
 * and a checksum. AnalysisSwitchBoardStatus reads a reply's length and JSON in the same layout.
 * The remaining methods convert between integers and big-endian byte arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
namespace Automatic_transfer_board.Helper
{
    class Functions
    {
        public static Byte[] MakeUpCommand(CommandMsg data)
        {
            List<Byte> chartosend = new List<byte>() { 0x77, 0xAA,0x00 }; //帧头
            chartosend.Add(data.Commandcode);//cmdID
            List<Byte> DataField = new List<Byte>();
            // Other command codes send an empty payload, so both length bytes are zero.
            switch (data.Commandcode)
            {
                case (Byte)CommandList.SetIO:
                    DataField.AddRange(Encoding.Default.GetBytes(JsonConvert.SerializeObject(GetIO(data.msg as PinboardIO))));
                    break;
                case (Byte)CommandList.SetCommand:
                    DataField.AddRange(Encoding.Default.GetBytes(JsonConvert.SerializeObject(data.msg as ControlCommand)));
                    break;
            }
            // The length is big-endian; a payload of 65536 or more bytes makes Convert.ToByte
            // throw OverflowException.
            chartosend.Add(Convert.ToByte(DataField.Count / 256));//数据长度高8位
            chartosend.Add(Convert.ToByte(DataField.Count % 256));//数据长度低8位
            chartosend.AddRange(DataField);
            // The checksum is the low byte of the sum of all prior bytes, header included: code
            // 0x01 with no payload sums to 0x122, giving 0x22.
            int checkSum = 0;
            for (int i = 0; i < chartosend.Count; i++)
            {
                checkSum += chartosend[i];
            }
            chartosend.Add(Convert.ToByte(checkSum % 256));//校验和
            return chartosend.ToArray();
        }
        /// <summary>
        /// Drops the first two characters of each name, so "PA12" gives 12; an empty list leaves A
        /// or B null.
        /// </summary>
        private static IOclass GetIO(PinboardIO input)
        {
            IOclass io = new IOclass();
            if (input.PAList.Count > 0)
            {
                List<int> list = new List<int>();
                foreach (string item in input.PAList)
                {
                    list.Add(Convert.ToInt32(item.Substring(2)));
                }
                io.A = list.ToArray();
            }
            if (input.PBList.Count > 0)
            {
                List<int> list = new List<int>();
                foreach (string item in input.PBList)
                {
                    list.Add(Convert.ToInt32(item.Substring(2)));
                }
                io.B = list.ToArray();
            }
            return io;
        }
        /// <summary>
        /// Reads the bytes big-endian through hex text: {0x01, 0x2C} gives "012c", which is 300.
        /// </summary>
        public static int Byte2int(Byte[] input)
        {
            string str = "";
            int rtn = 0;
            foreach (Byte b in input)
                str += Convert.ToString(b, 16).PadLeft(2, '0');
            rtn = Convert.ToInt32(str, 16);
            return rtn;
        }
        public static Int32 GetDataLenth(Byte[] input)//变长数据的长度
        {
            // Reverses the caller's array in place; on a little-endian host {0,0,1,2} reads as
            // 258.
            Array.Reverse(input);
            Int32 value = BitConverter.ToInt32(input, 0);
            return value;
        }
        public static Byte[] Int2ByteArray(int data)
        {
            // Produces two bytes, high first: 300 gives "012c", so the result is {0x01, 0x2C}.
            string p = Convert.ToString(data, 16).PadLeft(2 * 2, '0');
            List<Byte> rtn = new List<byte>();
            for (int i = 0; i < 2; i++)
            {
                rtn.Add((Byte)Convert.ToInt32(p.Substring(2 * i, 2), 16));
            }
            return rtn.ToArray();
        }
        public static bool AnalysisSwitchBoardStatus(List<Byte> inputdata)
        {
            bool ret = false;
            // The length sits at bytes 4 and 5 and the JSON starts at offset 6; only a ret value
            // equal to "true" returns true.
            int datalenth = Byte2int(inputdata.Skip(4).Take(2).ToArray());
            UniversalResult tmp = JsonConvert.DeserializeObject<UniversalResult>(Encoding.UTF8.GetString(inputdata.Skip(4 + 2).Take(datalenth).ToArray()));
            if (tmp.ret.Equals("true"))
            {
                ret = true;
            }
            return ret;
        }
    }
}
