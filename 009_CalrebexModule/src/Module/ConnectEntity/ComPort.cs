/*
 * Wraps a SerialPort as a connection. Received bytes and pin changes arrive on the port's own
 * events; the bytes are read out and passed to the base class for logging and dispatch, while
 * writes go straight to the port. The settings live in a private copy that Open applies. GetSignal
 * and SetSignal map the named control lines onto RTS and DTR.
 */
using System;
using System.IO.Ports;
using Calrebex.Model;

namespace Calrebex.Module
{
    /// <summary>
    /// 串口连接（8N1，无流控）
    /// </summary>
    public class ComPort : ConnectEntityBase, IComPortSignal
    {
        private readonly SerialPort port = new SerialPort();

        private readonly ComPortParas paras;

        private EventHandler<SerialSignalChangedEventArgs> pinChanged;

        public ComPort(ComPortParas paras)
        {
            // Copies the values, so later edits to the caller's object do not reach this port and
            // only SetParas changes them; a null paras throws here.
            this.paras = new ComPortParas { PortName = paras.PortName, BaudRate = paras.BaudRate };
            // The handlers are attached once for the object's lifetime and keep working across
            // Close and Open.
            port.DataReceived += Port_DataReceived;
            port.PinChanged += Port_PinChanged;
        }

        public override bool IsOpen => port.IsOpen;

        public override bool Open()
        {
            if (port.IsOpen)
            {
                return true;
            }
            try
            {
                // Name and baud rate are applied just before opening, so values stored by SetParas
                // while the port was closed take effect here.
                port.PortName = paras.PortName;
                port.BaudRate = paras.BaudRate;
                port.Open();
                return true;
            }
            catch (Exception ex)
            {
                // Open errors, such as a missing or busy port, become Error log entries and a
                // false result instead of an exception.
                OnError(ex);
                return false;
            }
        }

        public override void Close()
        {
            if (port.IsOpen)
            {
                port.Close();
            }
        }

        public override object GetParas()
        {
            return paras;
        }

        /// <summary>
        /// 设置串口参数：PortName 为空时保留原串口名；串口已打开时波特率立即生效
        /// </summary>
        public override void SetParas(object paras)
        {
            ComPortParas comPortParas = paras as ComPortParas;
            if (comPortParas == null)
            {
                return;
            }
            // A new name is only stored, so an open port keeps its current name until it is closed
            // and opened again.
            if (!string.IsNullOrEmpty(comPortParas.PortName))
            {
                this.paras.PortName = comPortParas.PortName;
            }
            this.paras.BaudRate = comPortParas.BaudRate;
            if (port.IsOpen)
            {
                port.BaudRate = comPortParas.BaudRate;
            }
        }

        public override void ClearBuffer()
        {
            if (port.IsOpen)
            {
                // The driver's buffers are discarded first, then the base class raises Cleared so
                // the server resets its frame handler.
                port.DiscardInBuffer();
                port.DiscardOutBuffer();
            }
            base.ClearBuffer();
        }

        protected override void WriteData(byte[] data, int offset, int count)
        {
            port.Write(data, offset, count);
        }

        public bool GetSignal(SignalType signal)
        {
            // Reset reads the RTS line. Every type not listed, including DTR and PinPD, reports
            // DTR.
            switch (signal)
            {
                case SignalType.DSR:
                    return port.DsrHolding;
                case SignalType.CTS:
                    return port.CtsHolding;
                case SignalType.RTS:
                case SignalType.Reset:
                    return port.RtsEnable;
                default:
                    return port.DtrEnable;
            }
        }

        public void SetSignal(SignalType signal, bool value)
        {
            // DSR and CTS are input lines and are ignored here, while PinPD drives DTR.
            switch (signal)
            {
                case SignalType.RTS:
                case SignalType.Reset:
                    port.RtsEnable = value;
                    break;
                case SignalType.DTR:
                case SignalType.PinPD:
                    port.DtrEnable = value;
                    break;
            }
        }

        /// <summary>
        /// Handlers receive only DSR and CTS changes, raised with this ComPort as sender.
        /// </summary>
        public void RegisterSerialPinChangedEventHandler(EventHandler<SerialSignalChangedEventArgs> handler)
        {
            pinChanged += handler;
        }

        public void RemoveSerialPinChangedEventHandler(EventHandler<SerialSignalChangedEventArgs> handler)
        {
            pinChanged -= handler;
        }

        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Runs on the serial port's event thread and reads only what is buffered at this
                // moment. Read may return fewer bytes; for example, 12 available but 10 read gives
                // a 10-byte chunk.
                int count = port.BytesToRead;
                if (count <= 0)
                {
                    return;
                }
                byte[] data = new byte[count];
                count = port.Read(data, 0, count);
                if (count < data.Length)
                {
                    Array.Resize(ref data, count);
                }
                OnReceived(data);
            }
            catch (Exception ex)
            {
                // Read errors are logged instead of escaping the event thread.
                OnError(ex);
            }
        }

        private void Port_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            // Ring, break and carrier-detect changes are not forwarded.
            if (e.EventType == SerialPinChange.DsrChanged)
            {
                pinChanged?.Invoke(this, new SerialSignalChangedEventArgs { EventType = SerialSignalChange.DSR });
            }
            else if (e.EventType == SerialPinChange.CtsChanged)
            {
                pinChanged?.Invoke(this, new SerialSignalChangedEventArgs { EventType = SerialSignalChange.CTS });
            }
        }
    }
}
