/*
 * Opens the named port, drives DTR low, pulses RTS high for 100 ms and then low, and closes the
 * port when the using block ends.
 */
using System.IO.Ports;
using System.Threading;
using Calrebex.BurnCollection.Conf;

namespace Calrebex.BurnCollection.Help
{
    public class SerialPortHelper
    {
        public static void HardwareReset(string portName)
        {
            using (SerialPort serialPort = new SerialPort())
            {
                serialPort.PortName = portName;
                serialPort.DataBits = 8;
                serialPort.Open();
                serialPort.DtrEnable = false;
                Thread.Sleep(10);
                serialPort.RtsEnable = true;
                Thread.Sleep(100);
                serialPort.RtsEnable = false;
            }
        }
    }
}
