// Stand-in for System.IO.Ports.SerialPort, compiled into EZTerm off Windows only (EZTerm.csproj);
// on Windows the framework's class stays. Mono's SerialPort never raises DataReceived on Linux and
// cannot open a pseudo-terminal, so this one opens PortName as a file in the working directory
// (COM1 is ./COM1, a pseudo-terminal that socat links there), reads it on a background thread and
// raises DataReceived each time bytes arrive. The line settings are kept, not applied: a
// pseudo-terminal has none, and no framing or parity errors, so ErrorReceived is never raised.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;

namespace System.IO.Ports
{
	public delegate void SerialDataReceivedEventHandler(object sender, SerialDataReceivedEventArgs e);

	public class SerialDataReceivedEventArgs : EventArgs
	{
	}

	public class SerialPort : Component
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct PollFd
		{
			public int Fd;
			public short Events, Revents;
		}
		[DllImport("libc")]
		private static extern int poll(ref PollFd fds, uint nfds, int timeout);
		[DllImport("libc")]
		private static extern IntPtr read(int fd, byte[] buf, IntPtr count);

		private FileStream _line;
		private readonly List<byte> _received = new List<byte>();

		public event SerialDataReceivedEventHandler DataReceived;
#pragma warning disable CS0067 // never raised: see the top of this file
		public event SerialErrorReceivedEventHandler ErrorReceived;
#pragma warning restore CS0067

		public SerialPort(IContainer container)
		{
			container.Add(this);
		}

		public int BaudRate { get; set; }
		public int DataBits { get; set; }
		public StopBits StopBits { get; set; }
		public Parity Parity { get; set; }
		public string PortName { get; set; }
		public bool RtsEnable { get; set; }
		public bool DtrEnable { get; set; }

		public bool IsOpen
		{
			get { return _line != null; }
		}

		public int BytesToRead
		{
			get { lock (_received) return _received.Count; }
		}

		public void Open()
		{
			FileStream line = new FileStream(PortName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
			int fd = line.SafeFileHandle.DangerousGetHandle().ToInt32();
			_line = line;
			Thread reader = new Thread(() => Receive(line, fd));
			reader.IsBackground = true;
			reader.Start();
		}

		public void Close()
		{
			lock (_received)
			{
				if (_line != null)
				{
					_line.Close();
				}
				_line = null;
				_received.Clear();
			}
		}

		public void Write(byte[] buffer, int offset, int count)
		{
			if (_line == null)
			{
				throw new InvalidOperationException("The port is closed.");
			}
			_line.Write(buffer, offset, count);
			_line.Flush();
		}

		public int Read(byte[] buffer, int offset, int count)
		{
			lock (_received)
			{
				count = Math.Min(count, _received.Count);
				_received.CopyTo(0, buffer, offset, count);
				_received.RemoveRange(0, count);
				return count;
			}
		}

		protected override void Dispose(bool disposing)
		{
			Close();
			base.Dispose(disposing);
		}

		// Waits at most 100 ms at a time, so that the reader of a closed line ends (a blocking read
		// would not) and never takes what arrives for the next one.
		private void Receive(FileStream line, int fd)
		{
			PollFd pfd = new PollFd { Fd = fd, Events = 1 };
			byte[] chunk = new byte[4096];
			while (true)
			{
				bool ready = poll(ref pfd, 1, 100) > 0;
				int n = 0;
				lock (_received)
				{
					if (_line != line)
					{
						return;
					}
					if (ready)
					{
						n = (int)read(pfd.Fd, chunk, (IntPtr)chunk.Length);
					}
					for (int i = 0; i < n; i++)
					{
						_received.Add(chunk[i]);
					}
				}
				if (n > 0)
				{
					if (DataReceived != null)
					{
						DataReceived(this, new SerialDataReceivedEventArgs());
					}
				}
				else if (ready)
				{
					// interrupted, or the far side is gone: wait before trying again
					Thread.Sleep(100);
				}
			}
		}
	}
}
