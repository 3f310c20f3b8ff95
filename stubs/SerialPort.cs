// Stand-in for the serial port (System.IO.Ports.SerialPort), compiled only off Windows, where Mono's can't
// open a pseudo terminal nor raise DataReceived: it opens the device file PortName and reads it in the background.
using System.Collections.Generic;
using System.Threading;

namespace System.IO.Ports
{
    public class SerialPort
    {
        public string PortName;
        public int BaudRate;
        public Parity Parity;
        public int DataBits;
        public StopBits StopBits;
        public event SerialDataReceivedEventHandler DataReceived;

        private FileStream input, output; //one FileStream can't both read and write a terminal
        private List<byte> received = new List<byte>(); //bytes read from the device, not yet handed out

        public bool IsOpen
        {
            get { return output != null; }
        }

        public void Open()
        {
            output = new FileStream(PortName, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
            input = new FileStream(PortName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            Thread reader = new Thread(ReadDevice);
            reader.IsBackground = true;
            reader.Start(input);
        }

        public void Close()
        {
            output?.Dispose();
            input?.Dispose();
            output = null;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            output.Write(buffer, offset, count);
            output.Flush();
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            lock (received)
            {
                count = Math.Min(count, received.Count);
                received.CopyTo(0, buffer, offset, count);
                received.RemoveRange(0, count);
                return count;
            }
        }

        public void DiscardInBuffer()
        {
            lock (received)
                received.Clear();
        }

        private void ReadDevice(object device)
        {
            byte[] buffer = new byte[1000];
            int count;
            try
            {
                while ((count = ((FileStream)device).Read(buffer, 0, buffer.Length)) > 0)
                {
                    lock (received)
                        received.AddRange(new ArraySegment<byte>(buffer, 0, count));
                    DataReceived?.Invoke(this, null);
                }
            }
            catch (IOException)
            {
                //device gone
            }
            catch (ObjectDisposedException)
            {
                //port closed
            }
        }
    }
}
