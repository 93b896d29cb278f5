/*
 * Picks the module implementation for a model name and, for TY004 modules, switches the module
 * into its RF production-test firmware over a serial link. GetModule returns a TY004Module built
 * from the port and firmware key in ModuleParam, or a BaseModule for any other name. The TY004
 * switch opens the port, calls Function.ResetModel, retries test-mode entry, requests the firmware
 * switch and resets again on success. A finally block closes the port if it is open.
 */
using System;
using System.Threading;
using EvriVan.Help;
using EvriVan.Log;
using Calrebex.Module.ProtocolServer.WiFiCom;

namespace EvriVan.ModuleModel
{
    class ModuleFactory
    {
        public static BaseModule GetModule(string moduleModel, ModuleParam moduleParam = null)
        {
            BaseModule obj = null;
            // Names are compared exactly and case-sensitively. Any other name falls back to
            // BaseModule, whose switch always returns true.
            if (moduleModel == "TY004")
            {
                if (moduleParam != null)
                {
                    obj = new TY004Module(moduleParam.ComPort, moduleParam.FirmwareKey);
                }
                else
                {
                    // A TY004 module needs a port and a key, so a missing ModuleParam throws
                    // instead of returning an unconfigured module.
                    throw new Exception("TY004 Module Param is NULL");
                }
            }
            else
            {
                obj = new BaseModule();
            }
            return obj;
        }
    }

    class ModuleParam
    {
        public string ComPort { get; set; }

        public string FirmwareKey { get; set; }
    }

    class TY004Module : BaseModule
    {
        private string comPort;
        private string firmwareKey;

        public TY004Module(string comPort, string firmwareKey)
        {
            this.comPort = comPort;
            this.firmwareKey = firmwareKey;
        }

        public override bool SwitchToRFProductionTestFirmware()
        {
            // Only this exact key triggers a switch; any other key returns true without opening
            // the port.
            if (firmwareKey == "FIRMWARE_KEY_PLACEHOLDER")
            {
                var returnValue = false;
                WiFiComServer comServer = WiFiComServer.Create(comPort);
                try
                {
                    // 打开串口
                    comServer.ConnectEntity.Open();
                    Thread.Sleep(200);
                    Function.ResetModel(comServer);
                    Thread.Sleep(100);

                    // Clearing after the reset and its pause discards bytes received during the
                    // reset before test-mode commands are sent.
                    comServer.ConnectEntity.ClearBuffer();

                    bool EnterTestModeResult = false;
                    EnterTestModeRsp enterTestModeRsp = new EnterTestModeRsp();
                    // Makes up to 80 SwitchTestMode attempts, each passing 6 and 10, and stops at
                    // the first success. If all 80 fail, no switch is requested and the method
                    // returns false.
                    for (int i = 0; i < 80; i++)
                    {
                        if (comServer.SwitchTestMode(out enterTestModeRsp, 6, 10))
                        {
                            EnterTestModeResult = true;
                            break;
                        }
                        EnterTestModeResult = false;
                        Log.Log.Logger.Info("Fail to SwitchTestMode******");
                    }

                    if (EnterTestModeResult)
                    {
                        var result = comServer.SwitchFirmware(out var switchRet);
                        if (result)
                        {
                            if (switchRet.Ret)
                            {
                                returnValue = true;
                                // The module is reset a second time only after the switch reply
                                // confirms success.
                                ResetModel(comServer);
                            }
                            else
                            {
                                Log.Log.Logger.Info("SwitchToRFProductionTestFirmware error");
                            }
                        }
                        else
                        {
                            Log.Log.Logger.Info("SwitchToRFProductionTestFirmware error No response");
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Only messages starting with TY004Module are logged here. Every exception is
                    // rethrown, wrapped with its message kept, and the finally block still closes
                    // the port.
                    if (exception.Message.StartsWith("TY004Module"))
                    {
                        Log.Log.Logger.Error(exception, "SwitchToRFProductionTestFirmware error");
                    }
                    throw new Exception(exception.Message, exception);
                }
                finally
                {
                    //关掉串口
                    if (comServer != null && comServer.ConnectEntity.IsOpen)
                    {
                        comServer.ConnectEntity.Close();
                    }
                }
                return returnValue;
            }
            return true;
        }

    }
}
