/*
 * Drives an external switch board over a serial port. It records which pins the chosen board type
 * has, maps the host's COM names to board channels, and turns mode requests into pin-and-value
 * control strings. No public method or private helper touches the port itself. Each builds a
 * CommandMsg, puts it on CommandQueue and polls its receiveflag every 10 ms until the background
 * DealStatus loop has sent it and stored the reply. Init must run first: it fills the channel map,
 * the port settings and the queue, starts the loop, and only then sends the pin descriptor. Every
 * mode switch sends a control string and power-cycles the channel's power pin as part of it.
 */
using Automatic_transfer_board.Helper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Ports;

namespace Automatic_transfer_board
{
    /// <summary>
    /// One instance drives one board on one COM port, because the port settings, board type,
    /// channel map and command queue are per-instance fields. Two boards therefore need two
    /// instances, each with its own worker loop. The pin descriptor list in SingletonInfo is the
    /// one piece of state all instances share.
    /// </summary>
    public class CalrebexAutomaticBoard
    {
        /// <summary>
        /// The five serial settings are written once by CalrebexAutomaticBoardInit: the COM name,
        /// 9600 baud, no parity, 8 data bits and one stop bit. DealStatus reads them each time it
        /// builds a port for a command, so changing them after Init only takes effect on the next
        /// command.
        /// </summary>
        string portName;   // 串口名字
        int baudRate;      // 波特率
        Parity parity;    // 校验位
        int dataBits;      // 数据位
        StopBits stopBits;   // 停止位

        /// <summary>
        /// DealStatus replaces this with a fresh SerialPort for every command and closes it
        /// afterwards. Between commands it refers to a closed port, or is null before the first
        /// command.
        /// </summary>
        SerialPort port; //串口对象

        /// <summary>
        /// Holds the board type 0 to 4 from Init. Every mode method switches on it to pick its pin
        /// table. A value outside that range matches no case, which leaves the control and power
        /// strings empty.
        /// </summary>
        int bdtype;
        /// <summary>
        /// Caller threads enqueue and the DealStatus loop is the only consumer. Commands therefore
        /// reach the board one at a time, in the order they were queued, even when several threads
        /// call in at once.
        /// </summary>
        ConcurrentQueue<CommandMsg> CommandQueue;
        /// <summary>
        /// Created in Init and canceled by UnInitialize. The worker reads the copied token at the
        /// top of each loop pass and stops there.
        /// </summary>
        CancellationTokenSource tokenSource;
        CancellationToken token;
        ManualResetEvent resetEvent;
        /// <summary>
        /// Holds the channel-to-COM map copied from the caller in Init. Each mode method looks up
        /// the entry whose COMname matches its argument, and AllChannelReset walks the map in list
        /// order.
        /// </summary>
        List<PinboradChannel2COM> Channel2COMList;

        /// <summary>
        /// 构建扩展板管脚库
        /// </summary>
        /// <param name="boardtype"></param>
        private void BuildIOList(int boardtype)
        {
            // Types 0, 2 and 4 get the same four PA pins. Types 1 and 3 add PA1, PA8, PA11 and
            // PA12, which are exactly the fifth pins in the type 1 and 3 control strings further
            // down. All five types share PB0 to PB15. A type outside 0 to 4 adds nothing, so
            // Configuration then sends whatever descriptor is last in the shared list, or fails if
            // the list is empty.
            switch (boardtype)
            {
                case 0:
                    PinboardIO pinboard0 = new PinboardIO();
                    pinboard0.PAList = new List<string>() { "PA4", "PA5", "PA6", "PA7" };
                    pinboard0.PBList = new List<string>() { "PB0", "PB1", "PB2", "PB3", "PB4", "PB5", "PB6", "PB7", "PB8", "PB9", "PB10", "PB11", "PB12", "PB13", "PB14", "PB15" };
                    // The descriptor is appended to a process-wide list; Configuration sends the
                    // last one, the one this Init registered.
                    SingletonInfo.GetInstance().PinboardIOList.Add(pinboard0);
                    break;
                case 1:
                    PinboardIO pinboard1 = new PinboardIO();
                    pinboard1.PAList = new List<string>() { "PA1", "PA4", "PA5", "PA6", "PA7", "PA8", "PA11", "PA12" };
                    pinboard1.PBList = new List<string>() { "PB0", "PB1", "PB2", "PB3", "PB4", "PB5", "PB6", "PB7", "PB8", "PB9", "PB10", "PB11", "PB12", "PB13", "PB14", "PB15" };
                    SingletonInfo.GetInstance().PinboardIOList.Add(pinboard1);
                    break;
                case 2:
                    PinboardIO pinboard2 = new PinboardIO();
                    pinboard2.PAList = new List<string>() { "PA4", "PA5", "PA6", "PA7" };
                    pinboard2.PBList = new List<string>() { "PB0", "PB1", "PB2", "PB3", "PB4", "PB5", "PB6", "PB7", "PB8", "PB9", "PB10", "PB11", "PB12", "PB13", "PB14", "PB15" };
                    SingletonInfo.GetInstance().PinboardIOList.Add(pinboard2);
                    break;
                case 3:
                    PinboardIO pinboard3 = new PinboardIO();
                    pinboard3.PAList = new List<string>() { "PA1", "PA4", "PA5", "PA6", "PA7", "PA8", "PA11", "PA12" };
                    pinboard3.PBList = new List<string>() { "PB0", "PB1", "PB2", "PB3", "PB4", "PB5", "PB6", "PB7", "PB8", "PB9", "PB10", "PB11", "PB12", "PB13", "PB14", "PB15" };
                    SingletonInfo.GetInstance().PinboardIOList.Add(pinboard3);
                    break;
                case 4:
                    PinboardIO pinboard4 = new PinboardIO();
                    pinboard4.PAList = new List<string>() { "PA4", "PA5", "PA6", "PA7" };
                    pinboard4.PBList = new List<string>() { "PB0", "PB1", "PB2", "PB3", "PB4", "PB5", "PB6", "PB7", "PB8", "PB9", "PB10", "PB11", "PB12", "PB13", "PB14", "PB15" };
                    SingletonInfo.GetInstance().PinboardIOList.Add(pinboard4);
                    break;
            }
        }
        /// <summary>
        /// 涂鸦自动烧写板初始化
        /// </summary>
        /// <param name="comnum">该板拨码盘上的地址</param>
        /// <param name="boardtype">拨码盘类型 0~4</param>
        /// <param name="ListchannelandCOM">当前应用软件的COM与拨码盘通道的对应关系</param>
        /// <param name="error">错误信息</param>
        /// <returns>成功返回0，失败返回非0</returns>
        public int CalrebexAutomaticBoardInit(int comnum, int boardtype, List<PinboradChannel2COM> ListchannelandCOM, ref string errorcode, ref string error)
        {
            // Returns 0 when setup finishes and the board acknowledges the descriptor. It returns
            // 1 when setup throws or the configuration step fails. Once started, the worker task
            // keeps running after a configuration failure, so UnInitialize is still needed to stop
            // it.
            int result = 0;
            try
            {
                //获取所有IO表
                BuildIOList(boardtype);
                // A new list is built so that later adds or removes on the caller's list do not
                // change which channels this board knows. The entries themselves are the same
                // objects the caller holds.
                Channel2COMList = new List<PinboradChannel2COM>();
                //配置当前使用软件的COM与拨码盘通道的对应关系
                foreach (PinboradChannel2COM p in ListchannelandCOM)
                {
                    Channel2COMList.Add(p);
                }

                // With comnum 3 the port name becomes "COM3". The port is not opened here;
                // DealStatus opens it per command.
                portName = "COM" + comnum.ToString();
                baudRate = 9600;
                parity = Parity.None;
                dataBits = 8;
                stopBits = StopBits.One;
                bdtype = boardtype;

                // The queue and token must exist before the worker starts, since DealStatus reads
                // both on its first pass.
                CommandQueue = new ConcurrentQueue<CommandMsg>();
                tokenSource = new CancellationTokenSource();
                token = tokenSource.Token;


                // The task is given the token and runs DealStatus on a thread-pool thread. The
                // loop only returns after the token is canceled.
                Task _stateRecordtask = new Task(() =>
                {
                    DealStatus();
                }, token);
                // The worker has to be running before Configuration is called. Configuration
                // enqueues a command and blocks until DealStatus answers it, so with no consumer
                // it would wait indefinitely.
                _stateRecordtask.Start();


                // Configuration's error text comes back through the ref parameters; Init only
                // turns a nonzero return into 1.
                if (Configuration(ref errorcode, ref error) != 0)
                {
                    result = 1;
                }
            }
            catch (Exception)
            {
                // Any exception during setup returns 1 with this fixed text, for example a null
                // ListchannelandCOM failing in the copy loop. errorcode is left as the caller
                // passed it.
                error = "CalrebexAutomaticBoard Init Fail";
                return 1;
            }
            return result;
        }

        /// <summary>
        /// 对板子进行配置
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        private int Configuration(ref string errorcode, ref string error)
        {
            int result = 0;
            try
            {
                // The descriptor travels as the message payload with CommandCode.Configuration.
                // How it is packed into bytes is decided by Functions.MakeUpCommand when the
                // worker sends it.
                CommandMsg msg = new CommandMsg();
                //发送当前拨码盘的描述文件
                if (SingletonInfo.GetInstance().PinboardIOList.Count > 0)
                {
                    // The last registered descriptor is the one BuildIOList added for this board.
                    msg.msg = SingletonInfo.GetInstance().PinboardIOList.Last();
                    msg.receiveflag = "";
                    msg.Commandcode = (int)CommandCode.Configuration;
                    CommandQueue.Enqueue(msg);
                    // The loop ends only when DealStatus sets receiveflag to "success" or "fail"
                    // for this very message. The same pattern, with a 10 ms check interval, is
                    // used by every sender below.
                    while (string.IsNullOrEmpty(msg.receiveflag))
                    {
                        Thread.Sleep(10);
                    }
                    // The descriptor counts as accepted only if reply bytes arrived and
                    // AnalysisSwitchBoardStatus returns true for them. No reply within the
                    // worker's wait gives "fail" and the receive error instead.
                    if (msg.receiveflag.Equals("success"))
                    {
                        bool flag = Functions.AnalysisSwitchBoardStatus(msg.ReceivedataArray);
                        if (flag)
                        {
                            result = 0;
                        }
                        else
                        {
                            result = 1;
                            error = "Pinboard hardware failed to execute instruction";
                        }
                    }
                    else
                    {
                        result = 1;
                        error = "Pinboard data receive fail";
                    }
                }
                else
                {
                    result = 1;
                    error = "Pinboard Configure fail";
                }
            }
            catch (Exception)
            {

            }

            return result;
        }


        /// <summary>
        /// 反初始化
        /// </summary>
        /// <param name="error">返回错误信息</param>
        /// <returns>成功返回0，失败返回非0</returns>
        public int UnInitialize(ref string errorcode, ref string error)
        {
            int result = 0;
            try
            {
                // Cancellation is noticed by DealStatus at its next check, after any command in
                // progress has been flagged. Commands still in the queue are not sent.
                tokenSource.Cancel();
                GC.Collect();
            }
            catch
            {
                // If Init never ran, tokenSource is null and Cancel throws, so this returns 1 with
                // this text.
                error = "UnInitialize";
                return 1;
            }
            return result;
        }

        /// <summary>
        /// 烧录预置场景
        /// </summary>
        /// <param name="Comname">通道对应的COM名</param>
        /// <param name="error">返回错误信息</param>
        /// <returns>成功返回0，失败返回非0</returns>
        private int PreburnPresets(string Comname, ref string errorcode, ref string error)
        {
            // Returns 0 only if the preset control command is acknowledged. The two power commands
            // around it can change error but never result.
            int result = 0;
            try
            {
                string controlstr = "";
                string channelstr = "";
                //依据通道配置配置拨码盘参数
                PinboradChannel2COM cc = Channel2COMList.Find(p => p.COMname == Comname);

                // Only type 1 has a preset here. For any other type both strings stay empty: the
                // control command carries an empty string, and no power command is sent before it.
                // AllChannelReset calls this method for every type.
                switch (bdtype)
                {
                    case 1: //四路
                        switch (cc.Channelnum)
                        {
                            case 1:
                                // For type 1 the preset sets the four channel pins to 1 and the
                                // fifth pin to 0. These strings are identical to type 3's
                                // PreBurnMode strings. PreBurnMode then sets the fifth pin to 1 in
                                // a second command.
                                controlstr = "A5-1,A4-1,A6-1,A7-1,A1-0";
                                channelstr = "B12";
                                break;
                            case 2:
                                controlstr = "B1-1,B0-1,B2-1,B3-1,A8-0";
                                channelstr = "B13";
                                break;
                            case 3:
                                controlstr = "B5-1,B4-1,B6-1,B7-1,A11-0";
                                channelstr = "B14";
                                break;
                            case 4:
                                controlstr = "B9-1,B8-1,B10-1,B11-1,A12-0";
                                channelstr = "B15";
                                break;
                        }
                        // The channel's power pin goes to 0 before the preset is sent. The return
                        // value of this call is not checked; only its error text may be left
                        // behind.
                        PowerControl(channelstr, 0, ref errorcode, ref error);
                        break;
                }
                //产生发送命令
                CommandMsg msg = new CommandMsg();
                ControlCommand control = new ControlCommand();
                control.ctrl = controlstr;
                msg.msg = control;
                msg.receiveflag = "";
                msg.Commandcode = (int)CommandCode.Control;
                CommandQueue.Enqueue(msg);
                while (string.IsNullOrEmpty(msg.receiveflag))
                {
                    Thread.Sleep(10);
                }
                if (msg.receiveflag.Equals("success"))
                {
                    bool flag = Functions.AnalysisSwitchBoardStatus(msg.ReceivedataArray);
                    if (flag)
                    {
                        result = 0;
                    }
                    else
                    {
                        result = 1;
                        error = "Pinboard hardware failed to execute instruction";
                    }
                }
                else
                {
                    result = 1;
                    error = "Pinboard data receive fail";
                }
                // Power goes back on whatever the preset's outcome. For types without a preset,
                // channelstr is empty and the command sent is "-1".
                PowerControl(channelstr, 1, ref errorcode, ref error);
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// PreBurn模式
        /// </summary>
        /// <param name="Comname">通道对应的COM名</param>
        /// <param name="error">返回错误信息</param>
        /// <returns>成功返回0，失败返回非0</returns>
        public int PreBurnMode(string Comname,ref string errorcode, ref string error)
        {
            int result = 0;
            try
            {
                string controlstr = "";
                string channelstr = "";
                //依据通道配置配置拨码盘参数
                PinboradChannel2COM cc = Channel2COMList.Find(p => p.COMname == Comname);

                switch (bdtype)
                {
                    // In every type the channel number picks the same pins. Channel 1 uses A4 to
                    // A7 with power pin B12, channel 2 uses B0 to B3 with B13, channel 3 uses B4
                    // to B7 with B14, and channel 4 uses B8 to B11 with B15. Between modes, only
                    // the 0 or 1 after each pin changes.
                    case 0:     //二路,3.3V
                        switch (cc.Channelnum)
                        {
                            case 1:
                                controlstr = "A5-1,A4-1,A6-1,A7-1";
                                channelstr = "B12";
                                break;
                            case 2:
                                controlstr = "B1-1,B0-1,B2-1,B3-1";
                                channelstr = "B13";
                                break;
                            case 3:
                                controlstr = "B5-1,B4-1,B6-1,B7-1";
                                channelstr = "B14";
                                break;
                            case 4:
                                controlstr = "B9-1,B8-1,B10-1,B11-1";
                                channelstr = "B15";
                                break;
                        }
                        break;
                    // Type 1 switches in two steps. PreburnPresets first sends the preset with the
                    // channel powered off and powers it back on; after a 300 ms pause, the string
                    // below sets the fifth pin to 1. This type gets no further power reset
                    // afterwards.
                    case 1: //四路
                        switch (cc.Channelnum)
                        {
                            case 1:
                                controlstr = "A5-1,A4-1,A6-1,A7-1,A1-1";
                                channelstr = "B12";
                                break;
                            case 2:
                                controlstr = "B1-1,B0-1,B2-1,B3-1,A8-1";
                                channelstr = "B13";
                                break;
                            case 3:
                                controlstr = "B5-1,B4-1,B6-1,B7-1,A11-1";
                                channelstr = "B14";
                                break;
                            case 4:
                                controlstr = "B9-1,B8-1,B10-1,B11-1,A12-1";
                                channelstr = "B15";
                                break;
                        }
                        //保证预置烧完后才进行场景切换
                        int presetsrela=PreburnPresets(Comname, ref errorcode, ref error);
                        // A preset failure returns 1 at once, before the final string is sent.
                        // error already holds the text PreburnPresets left in it.
                        if (presetsrela!= 0)
                        {
                            return 1;
                        }
                        Thread.Sleep(300);
                        break;
                    // Type 2 sets the first three channel pins to 0 and the fourth to 1.
                    // UpgradeMode sends these same strings for type 2.
                    case 2://二路5V版本
                        switch (cc.Channelnum)
                        {
                            case 1:
                                controlstr = "A5-0,A4-0,A6-0,A7-1";
                                channelstr = "B12";
                                break;
                            case 2:
                                controlstr = "B1-0,B0-0,B2-0,B3-1";
                                channelstr = "B13";
                                break;
                            case 3:
                                controlstr = "B5-0,B4-0,B6-0,B7-1";
                                channelstr = "B14";
                                break;
                            case 4:
                                controlstr = "B9-0,B8-0,B10-0,B11-1";
                                channelstr = "B15";
                                break;
                        }
                        break;
                    // Type 3 sends in one command the string that PreburnPresets sends for type 1,
                    // with the fifth pin at 0. The channel is then power-cycled by the reset
                    // below.
                    case 3:     //新版量产
                        switch (cc.Channelnum)
                        {
                            case 1:
                                controlstr = "A5-1,A4-1,A6-1,A7-1,A1-0";
                                channelstr = "B12";
                                break;
                            case 2:
                                controlstr = "B1-1,B0-1,B2-1,B3-1,A8-0";
                                channelstr = "B13";
                                break;
                            case 3:
                                controlstr = "B5-1,B4-1,B6-1,B7-1,A11-0";
                                channelstr = "B14";
                                break;
                            case 4:
                                controlstr = "B9-1,B8-1,B10-1,B11-1,A12-0";
                                channelstr = "B15";
                                break;
                        }
                        break;
                    // For type 4, PreBurnMode, RFMode and UpgradeMode all send the all-0 strings.
                    // Only AuthorizationMode sets the first two pins to 1.
                    case 4: //旧版量产
                        switch (cc.Channelnum)
                        {
                            case 1:
                                controlstr = "A5-0,A4-0,A6-0,A7-0";
                                channelstr = "B12";
                                break;
                            case 2:
                                controlstr = "B1-0,B0-0,B2-0,B3-0";
                                channelstr = "B13";
                                break;
                            case 3:
                                controlstr = "B5-0,B4-0,B6-0,B7-0";
                                channelstr = "B14";
                                break;
                            case 4:
                                controlstr = "B9-0,B8-0,B10-0,B11-0";
                                channelstr = "B15";
                                break;
                        }
                        break;
                }
                //产生发送命令
                CommandMsg msg = new CommandMsg();
                ControlCommand control = new ControlCommand();
                control.ctrl = controlstr;

                msg.msg = control;
                msg.receiveflag = "";
                msg.Commandcode = (int)CommandCode.Control;
                CommandQueue.Enqueue(msg);
                while (string.IsNullOrEmpty(msg.receiveflag))
                {
                    Thread.Sleep(10);
                }
                if (msg.receiveflag.Equals("success"))
                {
                    bool flag = Functions.AnalysisSwitchBoardStatus(msg.ReceivedataArray);
                    if (flag)
                    {
                        result = 0;
                    }
                    else
                    {
                        result = 1;
                        error = "Pinboard hardware failed to execute instruction";
                    }
                }
                else
                {
                    result = 1;
                    error = "Pinboard data receive fail";
                }
                // Type 1 is already power-cycled inside PreburnPresets, so only the other types
                // reset here. The reset runs even after a failed control command, whose result stays.
                if (bdtype != 1)
                {
                    // A delay of 0 means the off and on commands are queued back to back. The gap
                    // between them is at least the worker's 20 ms pause after the off command.
                    if (ChannelPowerReset(channelstr, 0) != 0)
                    {
                        result = 1;
                        // This replaces any earlier control-command error text with the power-on
                        // failure.
                        error = channelstr + " Failed to power back on";
                    }
                }
            }
            catch
            {
                // An exception, such as for a COM name with no channel in the mapping, means the
                // switch did not happen.
                result = 1;
                error = "Pinboard PreBurnMode fail";
            }
            return result;
        }

        /// <summary>
        /// RF产测模式
        /// </summary>
        /// <param name="Comname">通道对应的COM名</param>
        /// <param name="error">返回错误信息</param>
        /// <returns>成功返回0，失败返回非0</returns>
        public int RFMode(string Comname, ref string errorcode, ref string error)
        {
            int result = 0;
            try
            {
                string controlstr = "";
                string channelstr = "";
                //依据通道配置配置拨码盘参数
                PinboradChannel2COM cc = Channel2COMList.Find(p => p.COMname == Comname);

                switch (bdtype)
                {
                    // For type 0 the first two pins go to 1 and the last two to 0. Types 2 and 4
                    // send these same strings in AuthorizationMode.
                    case 0:     //二路,3.3V
                        switch (cc.Channelnum)
                        {
                            case 1:
                                controlstr = "A5-1,A4-1,A6-0,A7-0";
                                channelstr = "B12";
                                break;
                            case 2:
                                controlstr = "B1-1,B0-1,B2-0,B3-0";
                                channelstr = "B13";
                                break;
                            case 3:
                                controlstr = "B5-1,B4-1,B6-0,B7-0";
                                channelstr = "B14";
                                break;
                            case 4:
                                controlstr = "B9-1,B8-1,B10-0,B11-0";
                                channelstr = "B15";
                                break;
                        }
                        break;
                    // Types 1 and 3 send the same strings here, with all five pins at 1. These are
                    // also type 1's final PreBurnMode strings. Type 1 reaches them here with a
                    // single command and one power reset, without the preset step.
                    case 1: //四路
                        switch (cc.Channelnum)
                        {
                            case 1:
                                controlstr = "A5-1,A4-1,A6-1,A7-1,A1-1";
                                channelstr = "B12";
                                break;
                            case 2:
                                controlstr = "B1-1,B0-1,B2-1,B3-1,A8-1";
                                channelstr = "B13";
                                break;
                            case 3:
                                controlstr = "B5-1,B4-1,B6-1,B7-1,A11-1";
                                channelstr = "B14";
                                break;
                            case 4:
                                controlstr = "B9-1,B8-1,B10-1,B11-1,A12-1";
                                channelstr = "B15";
                                break;
                        }
                        break;
                    // Type 2 sets all four pins to 0 here, the same strings type 0 uses for
                    // AuthorizationMode and UpgradeMode.
                    case 2:     //二路5V版本
                        switch (cc.Channelnum)
                        {
                            case 1:
                                controlstr = "A5-0,A4-0,A6-0,A7-0";
                                channelstr = "B12";
                                break;
                            case 2:
                                controlstr = "B1-0,B0-0,B2-0,B3-0";
                                channelstr = "B13";
                                break;
                            case 3:
                                controlstr = "B5-0,B4-0,B6-0,B7-0";
                                channelstr = "B14";
                                break;
                            case 4:
                                controlstr = "B9-0,B8-0,B10-0,B11-0";
                                channelstr = "B15";
                                break;
                        }
                        break;
                    case 3:     //新版量产
                        switch (cc.Channelnum)
                        {
                            case 1:
                                controlstr = "A5-1,A4-1,A6-1,A7-1,A1-1";
                                channelstr = "B12";
                                break;
                            case 2:
                                controlstr = "B1-1,B0-1,B2-1,B3-1,A8-1";
                                channelstr = "B13";
                                break;
                            case 3:
                                controlstr = "B5-1,B4-1,B6-1,B7-1,A11-1";
                                channelstr = "B14";
                                break;
                            case 4:
                                controlstr = "B9-1,B8-1,B10-1,B11-1,A12-1";
                                channelstr = "B15";
                                break;
                        }
                        break;
                    // Type 4's RFMode strings match its PreBurnMode and UpgradeMode strings.
                    case 4: //旧版量产
                        switch (cc.Channelnum)
                        {
                            case 1:
                                controlstr = "A5-0,A4-0,A6-0,A7-0";
                                channelstr = "B12";
                                break;
                            case 2:
                                controlstr = "B1-0,B0-0,B2-0,B3-0";
                                channelstr = "B13";
                                break;
                            case 3:
                                controlstr = "B5-0,B4-0,B6-0,B7-0";
                                channelstr = "B14";
                                break;
                            case 4:
                                controlstr = "B9-0,B8-0,B10-0,B11-0";
                                channelstr = "B15";
                                break;
                        }
                        break;
                }
                //产生发送命令
                CommandMsg msg = new CommandMsg();
                ControlCommand control = new ControlCommand();
                control.ctrl = controlstr;

                msg.msg = control;
                msg.receiveflag = "";
                msg.Commandcode = (int)CommandCode.Control;
                CommandQueue.Enqueue(msg);
                while (string.IsNullOrEmpty(msg.receiveflag))
                {
                    Thread.Sleep(10);

                }
                if (msg.receiveflag.Equals("success"))
                {
                    bool flag = Functions.AnalysisSwitchBoardStatus(msg.ReceivedataArray);
                    if (flag)
                    {
                        result = 0;
                    }
                    else
                    {
                        result = 1;
                        error = "Pinboard hardware failed to execute instruction";
                    }
                }
                else
                {
                    result = 1;
                    error = "Pinboard data receive fail";
                }
                // The channel is power-cycled even after a failed control command, whose result
                // stays. With an empty channelstr the command sent is just "-0" and then "-1".
                if (ChannelPowerReset(channelstr, 0) != 0)
                {
                    // ChannelPowerReset keeps its error text in locals. A power failure here
                    // therefore sets result to 1 but leaves error as the control step left it.
                    result = 1;
                }
            }
            catch
            {
                // An exception, such as for a COM name with no channel in the mapping, means the
                // switch did not happen.
                result = 1;
                error = "Pinboard RFMode fail";
            }
            return result;
        }

        /// <summary>
        /// 切换到授权烧写模式
        /// </summary>
        /// <param name="Comname">通道对应的COM名</param>
        /// <param name="error">返回错误信息</param>
        /// <returns>成功返回0，失败返回非0</returns>
        public int AuthorizationMode(string Comname, ref string errorcode, ref string error)
        {
            int result = 0;
            try
            {
                string controlstr = "";
                string channelstr = "";
                //依据通道配置配置拨码盘参数
                PinboradChannel2COM cc = Channel2COMList.Find(p => p.COMname == Comname);

                // AuthorizationMode and UpgradeMode send the same strings for types 0, 1 and 3.
                // They differ only for types 2 and 4, where this method sets the first two pins to
                // 1.
                switch (bdtype)
                {
                    case 0:     //二路,3.3V
                        switch (cc.Channelnum)
                        {
                            case 1:
                                controlstr = "A5-0,A4-0,A6-0,A7-0";
                                channelstr = "B12";
                                break;
                            case 2:
                                controlstr = "B1-0,B0-0,B2-0,B3-0";
                                channelstr = "B13";
                                break;
                            case 3:
                                controlstr = "B5-0,B4-0,B6-0,B7-0";
                                channelstr = "B14";
                                break;
                            case 4:
                                controlstr = "B9-0,B8-0,B10-0,B11-0";
                                channelstr = "B15";
                                break;
                        }
                        break;
                    // For types 1 and 3 the four channel pins go to 0 and the fifth pin to 1.
                    case 1: //四路
                        switch (cc.Channelnum)
                        {
                            case 1:
                                controlstr = "A5-0,A4-0,A6-0,A7-0,A1-1";
                                channelstr = "B12";
                                break;
                            case 2:
                                controlstr = "B1-0,B0-0,B2-0,B3-0,A8-1";
                                channelstr = "B13";
                                break;
                            case 3:
                                controlstr = "B5-0,B4-0,B6-0,B7-0,A11-1";
                                channelstr = "B14";
                                break;
                            case 4:
                                controlstr = "B9-0,B8-0,B10-0,B11-0,A12-1";
                                channelstr = "B15";
                                break;
                        }
                        break;
                    // For type 2 the first two pins go to 1 and the last two to 0, the strings
                    // type 0 uses in RFMode.
                    case 2:     //二路5V版本
                        switch (cc.Channelnum)
                        {
                            case 1:
                                controlstr = "A5-1,A4-1,A6-0,A7-0";
                                channelstr = "B12";
                                break;
                            case 2:
                                controlstr = "B1-1,B0-1,B2-0,B3-0";
                                channelstr = "B13";
                                break;
                            case 3:
                                controlstr = "B5-1,B4-1,B6-0,B7-0";
                                channelstr = "B14";
                                break;
                            case 4:
                                controlstr = "B9-1,B8-1,B10-0,B11-0";
                                channelstr = "B15";
                                break;
                        }
                        break;
                    case 3:     //新版量产
                        switch (cc.Channelnum)
                        {
                            case 1:
                                controlstr = "A5-0,A4-0,A6-0,A7-0,A1-1";
                                channelstr = "B12";
                                break;
                            case 2:
                                controlstr = "B1-0,B0-0,B2-0,B3-0,A8-1";
                                channelstr = "B13";
                                break;
                            case 3:
                                controlstr = "B5-0,B4-0,B6-0,B7-0,A11-1";
                                channelstr = "B14";
                                break;
                            case 4:
                                controlstr = "B9-0,B8-0,B10-0,B11-0,A12-1";
                                channelstr = "B15";
                                break;
                        }
                        break;
                    case 4: //旧版量产
                        switch (cc.Channelnum)
                        {
                            case 1:
                                controlstr = "A5-1,A4-1,A6-0,A7-0";
                                channelstr = "B12";
                                break;
                            case 2:
                                controlstr = "B1-1,B0-1,B2-0,B3-0";
                                channelstr = "B13";
                                break;
                            case 3:
                                controlstr = "B5-1,B4-1,B6-0,B7-0";
                                channelstr = "B14";
                                break;
                            case 4:
                                controlstr = "B9-1,B8-1,B10-0,B11-0";
                                channelstr = "B15";
                                break;
                        }
                        break;
                }
                //产生发送命令
                CommandMsg msg = new CommandMsg();
                ControlCommand control = new ControlCommand();
                control.ctrl = controlstr;

                msg.msg = control;
                msg.receiveflag = "";
                msg.Commandcode = (int)CommandCode.Control;
                CommandQueue.Enqueue(msg);
                while (string.IsNullOrEmpty(msg.receiveflag))
                {
                    Thread.Sleep(10);
                }
                if (msg.receiveflag.Equals("success"))
                {
                    bool flag = Functions.AnalysisSwitchBoardStatus(msg.ReceivedataArray);
                    if (flag)
                    {
                        result = 0;
                    }
                    else
                    {
                        result = 1;
                        error = "Pinboard hardware failed to execute instruction";
                    }
                }
                else
                {
                    result = 1;
                    error = "Pinboard data receive fail";
                }
                // Same as in RFMode: a failed control command or power cycle fails the switch.
                if (ChannelPowerReset(channelstr, 0) != 0)
                {
                    result = 1;
                }
            }
            catch
            {
                // An exception, such as for a COM name with no channel in the mapping, means the
                // switch did not happen.
                result = 1;
                error = "Pinboard AuthorizationMode fail";
            }
            return result;
        }


        /// <summary>
        /// 进入固件烧录模式
        /// </summary>
        /// <param name="Comname">通道对应的COM名</param>
        /// <param name="error">返回错误信息</param>
        /// <returns>成功返回0，失败返回非0</returns>
        public int UpgradeMode(string Comname, ref string errorcode, ref string error)
        {
            int result = 0;
            try
            {
                string controlstr = "";
                string channelstr = "";
                //依据通道配置配置拨码盘参数
                PinboradChannel2COM cc = Channel2COMList.Find(p => p.COMname == Comname);

                // Type 0 sends all-0 strings here, as it does in AuthorizationMode.
                switch (bdtype)
                {
                    case 0:     //二路,3.3V
                        switch (cc.Channelnum)
                        {
                            case 1:
                                controlstr = "A5-0,A4-0,A6-0,A7-0";
                                channelstr = "B12";
                                break;
                            case 2:
                                controlstr = "B1-0,B0-0,B2-0,B3-0";
                                channelstr = "B13";
                                break;
                            case 3:
                                controlstr = "B5-0,B4-0,B6-0,B7-0";
                                channelstr = "B14";
                                break;
                            case 4:
                                controlstr = "B9-0,B8-0,B10-0,B11-0";
                                channelstr = "B15";
                                break;
                        }
                        break;
                    case 1: //四路
                        switch (cc.Channelnum)
                        {
                            case 1:
                                controlstr = "A5-0,A4-0,A6-0,A7-0,A1-1";
                                channelstr = "B12";
                                break;
                            case 2:
                                controlstr = "B1-0,B0-0,B2-0,B3-0,A8-1";
                                channelstr = "B13";
                                break;
                            case 3:
                                controlstr = "B5-0,B4-0,B6-0,B7-0,A11-1";
                                channelstr = "B14";
                                break;
                            case 4:
                                controlstr = "B9-0,B8-0,B10-0,B11-0,A12-1";
                                channelstr = "B15";
                                break;
                        }
                        break;
                    // Type 2 is the only type whose UpgradeMode sets just the fourth pin to 1. The
                    // strings equal its PreBurnMode strings, so for type 2 the two modes differ
                    // only in name.
                    case 2:     //二路5V版本
                        switch (cc.Channelnum)
                        {
                            case 1:
                                controlstr = "A5-0,A4-0,A6-0,A7-1";
                                channelstr = "B12";
                                break;
                            case 2:
                                controlstr = "B1-0,B0-0,B2-0,B3-1";
                                channelstr = "B13";
                                break;
                            case 3:
                                controlstr = "B5-0,B4-0,B6-0,B7-1";
                                channelstr = "B14";
                                break;
                            case 4:
                                controlstr = "B9-0,B8-0,B10-0,B11-1";
                                channelstr = "B15";
                                break;
                        }
                        break;
                    case 3: //新版量产
                        switch (cc.Channelnum)
                        {
                            case 1:
                                controlstr = "A5-0,A4-0,A6-0,A7-0,A1-1";
                                channelstr = "B12";
                                break;
                            case 2:
                                controlstr = "B1-0,B0-0,B2-0,B3-0,A8-1";
                                channelstr = "B13";
                                break;
                            case 3:
                                controlstr = "B5-0,B4-0,B6-0,B7-0,A11-1";
                                channelstr = "B14";
                                break;
                            case 4:
                                controlstr = "B9-0,B8-0,B10-0,B11-0,A12-1";
                                channelstr = "B15";
                                break;
                        }
                        break;
                    // Type 4 sends all-0 strings here, as in its PreBurnMode and RFMode.
                    case 4: //旧版量产
                        switch (cc.Channelnum)
                        {
                            case 1:
                                controlstr = "A5-0,A4-0,A6-0,A7-0";
                                channelstr = "B12";
                                break;
                            case 2:
                                controlstr = "B1-0,B0-0,B2-0,B3-0";
                                channelstr = "B13";
                                break;
                            case 3:
                                controlstr = "B5-0,B4-0,B6-0,B7-0";
                                channelstr = "B14";
                                break;
                            case 4:
                                controlstr = "B9-0,B8-0,B10-0,B11-0";
                                channelstr = "B15";
                                break;
                        }
                        break;
                }
                //产生发送命令
                CommandMsg msg = new CommandMsg();
                ControlCommand control = new ControlCommand();
                control.ctrl = controlstr;

                msg.msg = control;
                msg.receiveflag = "";
                msg.Commandcode = (int)CommandCode.Control;
                CommandQueue.Enqueue(msg);
                while (string.IsNullOrEmpty(msg.receiveflag))
                {
                    Thread.Sleep(10);
                }
                if (msg.receiveflag.Equals("success"))
                {
                    bool flag = Functions.AnalysisSwitchBoardStatus(msg.ReceivedataArray);
                    if (flag)
                    {
                        result = 0;
                    }
                    else
                    {
                        result = 1;
                        error = "Pinboard hardware failed to execute instruction";
                    }
                }
                else
                {
                    result = 1;
                    error = "Pinboard data receive fail";
                }
                // Same as in RFMode: a failed control command or power cycle fails the switch.
                if (ChannelPowerReset(channelstr, 0) != 0)
                {
                    result = 1;
                }
            }
            catch
            {
                // An exception, such as for a COM name with no channel in the mapping, means the
                // switch did not happen.
                result = 1;
                error = "Pinboard UpgradeMode fail";
            }
            return result;
        }


        /// <summary>
        /// 通道上电复位
        /// </summary>
        /// <param name="IOname">通道电源管脚</param>
        /// <param name="delaytime">断电后的等待时间(ms)</param>
        /// <returns>成功返回0，失败返回非0</returns>
        int ChannelPowerReset(string IOname, int delaytime = 0)
        {
            // Switches one power pin off and then on. For example, IOname "B14" sends "B14-0" and,
            // after delaytime ms, "B14-1". Returns 0 only if both commands are acknowledged.
            int result = 0;
            string errorcode = "";
            // PowerControl writes its error text into these locals, where it is dropped; callers
            // of this method only see 0 or 1.
            string error = "";
            try
            {
                // If the off command fails, the on command is not sent and 1 is returned.
                if (PowerControl(IOname, 0, ref errorcode, ref error) == 0)
                {
                    // Every caller in this class passes 0. With 0, Thread.Sleep only gives up the
                    // rest of the current time slice.
                    Thread.Sleep(delaytime);
                    if (PowerControl(IOname, 1, ref errorcode, ref error) != 0)
                    {
                        result = 1;
                    }
                }
                else
                {
                    result = 1;
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// 对外部板子上电或断电
        /// </summary>
        /// <param name="IOname">通道电源管脚</param>
        /// <param name="Power">1上电，0断电</param>
        /// <param name="error">返回错误信息</param>
        /// <returns>成功返回0，失败返回非0</returns>
        public int PowerControl(string IOname, int Power, ref string errorcode, ref string error)
        {
            // This method is public, so callers can also switch a single pin directly. It blocks
            // like the mode methods until the worker has handled the command.
            int result = 0;

            try
            {

                //产生发送命令
                CommandMsg msg = new CommandMsg();
                ControlCommand control = new ControlCommand();
                // With IOname "B12" and Power 0 the string is "B12-0", the same pin-dash-value
                // form the mode tables list. Power is formatted as given and not range-checked.
                control.ctrl = IOname + "-" + Power.ToString();
                msg.msg = control;
                msg.receiveflag = "";
                msg.Commandcode = (int)CommandCode.Control;
                CommandQueue.Enqueue(msg);
                // Because the worker handles one message at a time, concurrent calls from several
                // threads wait behind each other in queue order.
                while (string.IsNullOrEmpty(msg.receiveflag))
                {
                    Thread.Sleep(10);
                }
                if (msg.receiveflag.Equals("success"))
                {
                    // A command only succeeds when a reply arrived and AnalysisSwitchBoardStatus
                    // accepts it; either failure returns 1 with its own error text.
                    bool flag = Functions.AnalysisSwitchBoardStatus(msg.ReceivedataArray);
                    if (flag)
                    {
                        result = 0;
                    }
                    else
                    {
                        result = 1;
                        error = "Pinboard hardware failed to execute instruction";
                    }
                }
                else
                {
                    result = 1;
                    error = "Pinboard data receive fail";
                }
            }
            catch
            {
            }

            return result;
        }
        /// <summary>
        /// Puts every mapped channel back into its preset state and power-cycles it, in
        /// Channel2COMList order. It stops at the first failure, leaving the remaining channels
        /// untouched. It needs Init first, which creates Channel2COMList.
        /// </summary>
        public int AllChannelReset(ref string errorcode, ref string error)
        {
            int result = 0;
            // An empty map returns 1 without sending anything.
            if (Channel2COMList.Count > 0)
            {
                foreach (PinboradChannel2COM p in Channel2COMList)
                {
                    // For type 1 this already power-cycles the channel around the preset. For
                    // other types it sends an empty control string and the power-on command "-1",
                    // and its acknowledgement alone decides r.
                    int r = PreburnPresets(p.COMname,ref errorcode, ref error);
                    if (r == 1)
                    {
                        result = 1;
                        error = "Pinboard PreburnPresets fail";
                        break;
                    }
                    string Channelname = "";
                    // Find returns the first entry with p's COMname, which is p itself unless two
                    // entries share a name.
                    PinboradChannel2COM cc = Channel2COMList.Find(p2 => p2.COMname == p.COMname);
                    // Every type maps channels 1 to 4 onto B12 to B15, as the mode methods do.
                    // Another channel number leaves Channelname empty, and the reset then sends
                    // "-0" and "-1".
                    switch (bdtype)
                    {
                        case 0:     //二路,3.3V
                            switch (cc.Channelnum)
                            {
                                case 1:
                                    Channelname = "B12";
                                    break;
                                case 2:
                                    Channelname = "B13";
                                    break;
                                case 3:
                                    Channelname = "B14";
                                    break;
                                case 4:
                                    Channelname = "B15";
                                    break;
                            }
                            break;
                        case 1:     //四路
                            switch (cc.Channelnum)
                            {
                                case 1:
                                    Channelname = "B12";
                                    break;
                                case 2:
                                    Channelname = "B13";
                                    break;
                                case 3:
                                    Channelname = "B14";
                                    break;
                                case 4:
                                    Channelname = "B15";
                                    break;
                            }
                            break;
                        case 2:     //二路5V版本
                            switch (cc.Channelnum)
                            {
                                case 1:
                                    Channelname = "B12";
                                    break;
                                case 2:
                                    Channelname = "B13";
                                    break;
                                case 3:
                                    Channelname = "B14";
                                    break;
                                case 4:
                                    Channelname = "B15";
                                    break;
                            }
                            break;
                        case 3:     //新版量产
                            switch (cc.Channelnum)
                            {
                                case 1:
                                    Channelname = "B12";
                                    break;
                                case 2:
                                    Channelname = "B13";
                                    break;
                                case 3:
                                    Channelname = "B14";
                                    break;
                                case 4:
                                    Channelname = "B15";
                                    break;
                            }
                            break;
                        case 4:
                            switch (cc.Channelnum)
                            {
                                case 1:
                                    Channelname = "B12";
                                    break;
                                case 2:
                                    Channelname = "B13";
                                    break;
                                case 3:
                                    Channelname = "B14";
                                    break;
                                case 4:
                                    Channelname = "B15";
                                    break;
                            }
                            break;
                    }

                    // For type 1 this is the channel's second off-on cycle in the same pass, after
                    // the one inside PreburnPresets.
                    int r1 = ChannelPowerReset(Channelname, 0);
                    if (r1 == 1)
                    {
                        result = 1;
                        // A failed power reset reports the same text as a failed preset, so error
                        // alone does not tell the two apart.
                        error = "Pinboard PreburnPresets fail";
                        break;
                    }
                }
            }
            else
            {
                result = 1;
                error = "Pinboard select channel count< 0";
            }
            return result;
        }
        /// <summary>
        /// 处理任务队列数据
        /// </summary>
        private void DealStatus()
        {
            // Runs on the task started by Init for the board's whole life. It polls the queue
            // until the token is canceled and handles at most one command per pass.
            while (true)
            {
                // Cancellation is checked only here, so a command already dequeued is always
                // finished and flagged before the loop exits.
                if (token.IsCancellationRequested)
                {
                    return;
                }
                if (!CommandQueue.IsEmpty)
                {
                    //取出队首命令
                    CommandMsg temp;
                    // This loop is the only consumer, so TryDequeue after a non-empty check always
                    // gets an item.
                    CommandQueue.TryDequeue(out temp);
                    try
                    {
                        // A new SerialPort is built and opened for every command and closed after it,
                        // so the port is held only while one exchange is in flight. If the port cannot
                        // be opened, written or read, the command fails, so its caller wakes up.
                        port = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
                        port.ReadBufferSize = 1024;
                        port.WriteBufferSize = 1024;

                        // A freshly built SerialPort is not yet open, so Open runs on every
                        // command. If opening fails, for example because another program holds the
                        // port, the catch flags the command as failed.
                        if (!port.IsOpen)
                        {
                            port.Open();
                        }

                        // MakeUpCommand turns the message into the bytes written to the board; the
                        // byte layout is defined there.
                        byte[] dataarray = Functions.MakeUpCommand(temp);

                        port.Write(dataarray, 0, dataarray.Length);
                        // Up to 150 polls with a 1 ms sleep each, so at least about 150 ms, are
                        // spent waiting for the first byte of the reply.
                        int cunt = 150;
                        while (port.BytesToRead == 0 && cunt > 0)
                        {
                            cunt--;
                            Thread.Sleep(1);
                        }
                        if (port.BytesToRead > 0)
                        {
                            // After the first byte arrives, 50 ms more lets the rest come in.
                            // Whatever is buffered then is read as the whole reply.
                            Thread.Sleep(50);
                            byte[] readBuffer = new byte[port.BytesToRead];
                            port.Read(readBuffer, 0, readBuffer.Length);
                            // ReceivedataArray is filled before receiveflag is set, because the
                            // waiting caller reads the bytes as soon as it sees "success".
                            temp.ReceivedataArray = new List<byte>();
                            temp.ReceivedataArray = readBuffer.ToList();
                            temp.receiveflag = "success";
                        }
                        else
                        {
                            // No byte within the wait marks the command as failed. Callers report
                            // this as "Pinboard data receive fail".
                            temp.receiveflag = "fail";
                        }
                    }
                    catch
                    {
                        temp.receiveflag = "fail";
                    }

                    // Closing after each command frees the COM port between commands. The null
                    // check covers a first command whose SerialPort constructor threw before port
                    // was ever set.
                    port?.Close();
                }
                // This pause runs after every pass, so commands are at least 20 ms apart and an
                // idle queue is checked about 50 times a second.
                Thread.Sleep(20);
            }
        }
    }
}
