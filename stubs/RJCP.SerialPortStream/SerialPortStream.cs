// Stand-in for RJCP.SerialPortStream: a Stream over System.IO.Ports.SerialPort with the members the UPC transports and host call.
using System;
using System.IO;
using System.IO.Ports;

namespace RJCP.IO.Ports
{
    /// <summary>
    /// Unlike SerialPort, a read that times out or meets a closed port gives -1 from ReadByte and 0
    /// from Read instead of throwing.
    /// </summary>
    public class SerialPortStream : Stream
    {
        private readonly SerialPort FPort;

        public SerialPortStream()
        {
            FPort = new SerialPort();
        }

        public SerialPortStream(string port, int baud)
        {
            FPort = new SerialPort(port, baud);
        }

        public string PortName
        {
            get { return FPort.PortName; }
            set { FPort.PortName = value; }
        }

        public int BaudRate
        {
            get { return FPort.BaudRate; }
            set { FPort.BaudRate = value; }
        }

        public virtual bool IsOpen => FPort.IsOpen;

        public void Open()
        {
            FPort.Open();
        }

        public override int ReadTimeout
        {
            get { return FPort.ReadTimeout; }
            set { FPort.ReadTimeout = value; }
        }

        public override bool CanTimeout => true;
        public override bool CanRead => FPort.IsOpen;
        public override bool CanWrite => FPort.IsOpen;
        public override bool CanSeek => false;

        public override int ReadByte()
        {
            var buf = new byte[1];
            return Read(buf, 0, 1) == 1 ? buf[0] : -1;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                return FPort.Read(buffer, offset, count);
            }
            catch (TimeoutException)
            {
                return 0;
            }
            catch (Exception) when (!FPort.IsOpen)
            {
                // The port was closed while the read waited.
                return 0;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            FPort.Write(buffer, offset, count);
        }

        public override void WriteByte(byte value)
        {
            Write(new[] { value }, 0, 1);
        }

        /// <summary>
        /// Does nothing here; RJCP's Flush waits until the bytes in its write buffer have been
        /// sent.
        /// </summary>
        public override void Flush()
        {
        }

        public override void Close()
        {
            FPort.Close();
            base.Close();
        }

        public override long Length => throw new NotSupportedException();
        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
