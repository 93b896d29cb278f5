/*
 * Default module behaviour: the firmware switch does nothing and reports success, and a shared
 * helper resets a module through serial control signals.
 */
using System;
using System.Threading;
using EvriVan.Help;
using EvriVan.Log;
using Calrebex.Module;

namespace EvriVan.ModuleModel
{
    public class BaseModule
    {
        public virtual bool SwitchToRFProductionTestFirmware()
        {
            return true;
        }

        protected static void ResetModel<T>(T obj) where T : class, ICommunicationServer, new()
        {
            try
            {
                // Drives PinPD low, then holds Reset high for 100 ms and releases it. Any
                // exception is logged and swallowed, so callers cannot tell that a reset failed.
                obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.PinPD, false);
                Thread.Sleep(10);
                obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.Reset, true);
                Thread.Sleep(100);
                obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.Reset, false);
            }
            catch (Exception e)
            {
                Log.Log.SetInfo($"ResetModel：{e.Message}");
            }

        }

    }
}
