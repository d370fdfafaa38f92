/*
 * Opens a serial port at 115200 baud, 8 data bits, no parity and one stop bit, and runs a polling
 * thread over it. Each pass of the thread does one of two things. If bytes are waiting, it reads
 * them, logs them as "Rcv:" text and hands them to newIncommingData. If none are waiting, it
 * writes the oldest command that sendCommand queued. A read or write failure makes the thread
 * close the port itself and raise et_PortDisconnected through stateInformation, while closePort
 * and portCloseByDevice stop the thread through preparePortClose before closing.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace FCPLibrary
{
	class PortManager
	{
		public delegate void IncommingData(Byte[] data);
		public event IncommingData newIncommingData;
		
		public delegate void StateInfo(FCPEvent fcpEvent);
		public event StateInfo stateInformation;
		private bool opened;
		private bool preparePortClose;
		private SerialPort port;
		private Thread thread;
		/// <summary>
		/// First-in first-out queue that callers fill and the polling thread drains; every access
		/// goes through _sync.
		/// </summary>
		List<CommandToSend> sendList = new List<CommandToSend>();
		private object _sync = new Object();
		private MainLog log;
		
		public PortManager()
		{
			opened = false;
		}

		public void setLog(MainLog log)
		{
			this.log = log;	
		}
		
		/// <summary>
		/// Only queues the command and returns; the write happens later on the polling thread.
		/// Commands queued while the port is closed stay in the list and go out once openPort
		/// starts a new thread.
		/// </summary>
		public void sendCommand(CommandToSend command)
		{
			lock (_sync)
			{
				sendList.Add(command);
			}
		}

		/// <summary>
		/// Returns 1 on success and -1 when the port is already open or Open throws. opened is set
		/// before the thread starts because send checks it.
		/// </summary>
		public int openPort(string portName)
		{
			if(opened)
			{
				return -1;
			}

			port = new SerialPort(portName, 115200, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);

			if (port == null)
			{
				return -1;
			}

			bool error = false;
			try
			{
				port.Open();
			}
			catch (Exception)
			{
				error = true;
			}

			if (error)
			{
				return -1;
			}

			opened = true;

			thread = new Thread(new ThreadStart(threadFunction));

			thread.Start();

			return 1;

		}

		public int closePort()
		{
			if(opened)
			{
				// Set before the join so the loop ends after its current pass; the join waits at
				// most 200 ms.
				preparePortClose = true;
				thread.Join(200);
				opened = false;

				try
				{
					port.Close();
				}
				catch (Exception)
				{
				}

				// closePort reports 0 in the event, while portCloseByDevice and closePortNoJoin
				// report 1.
				FCPEvent fcpEvent = new FCPEvent(FCPEvent.EventType.et_PortDisconnected, 0, "Com Port Disconnected!");

				try
				{
					stateInformation?.Invoke(fcpEvent);
				}
				catch (Exception) { }
			}
			else
			{
				return -1;
			}

			return 1;
		}


		/// <summary>
		/// Same steps as closePort, but it reports 1 in the event and returns 0 whether or not the
		/// port was open.
		/// </summary>
		public int portCloseByDevice()
		{
			if(opened)
			{
				preparePortClose = true;
				thread.Join(200);
				opened = false;
				try
				{
					port.Close();
				}
				catch (Exception)
				{
				}
				FCPEvent fcpEvent = new FCPEvent(FCPEvent.EventType.et_PortDisconnected, 1, "Com Port Disconnected!");
				try
				{
					stateInformation?.Invoke(fcpEvent);
				}
				catch (Exception) { }
			}
			return 0;
		}

		/// <summary>
		/// Called from the polling thread itself, so it skips the join; clearing opened makes send
		/// refuse further writes.
		/// </summary>
		private int closePortNoJoin()
		{
			if (opened)
			{
				preparePortClose = true;
				opened = false;
				try
				{
					port.Close();
				}
				catch (Exception)
				{
				}
				FCPEvent fcpEvent = new FCPEvent(FCPEvent.EventType.et_PortDisconnected, 1, "Com Port Disconnected!");
				try
				{
					stateInformation?.Invoke(fcpEvent);
				}
				catch (Exception) { }
			}
			return 0;
		}

		/// <summary>
		/// Returns 1 after writing, -1 when the port is not open and -2 when Write throws; the
		/// thread treats -2 as a lost port. Each byte is logged as one char, so 0x41 shows as 'A'.
		/// </summary>
		private int send(Byte[] data)
		{
			if (opened)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("Snd: ");
				for (int i = 0; i < data.Length; i++)
				{
					sb.Append((char)data[i]);
				}
				string text = sb.ToString();

				if (log != null)
				{
					log.log(text);
				}

				Console.WriteLine(text);

				try
				{
					port.Write(data, 0, data.Length);
				}
				catch (Exception)
				{
					return -2;
				}
			}
			else
			{
				return -1;
			}

			return 1;
		}

		public bool isOpened()
		{
			return opened;
		}

		private void threadFunction()
		{
			// Cleared at start so a close request left over from an earlier thread does not end
			// this one at once.
			preparePortClose = false;
			bool breakIt = false;
			do
			{
				int bytes = 0;
				bool pacSend = false;
				try
				{
					bytes = port.BytesToRead;
				}
				catch (Exception)
				{
					closePortNoJoin();
					bytes = 0;
					breakIt = true;
				}

				if (bytes > 0)
				{
					// Sized from BytesToRead; only the bytes the read returns are passed on, none
					// when it fails.
					Byte[] inBuffer = new Byte[bytes];
					try
					{
						bytes = port.Read(inBuffer, 0, bytes);
					}
					catch (Exception)
					{
						closePortNoJoin();
						bytes = 0;
						breakIt = true;
					}
					Array.Resize(ref inBuffer, bytes);
					StringBuilder sb = new StringBuilder();
					sb.Append("Rcv: ");
					for(int i=0; i < inBuffer.Length; i++ )
					{
						sb.Append((char)inBuffer[i]);
					}
					string text = sb.ToString();

					if (log != null)
					{
						log?.log(text);
					}

					Console.WriteLine(text);

					try
					{
						// Handler exceptions are logged under "PM" and do not stop the loop.
						newIncommingData?.Invoke(inBuffer);
					}
					catch (Exception ex)
					{
						log?.log("PM", 0, ex);
					}

					pacSend = true;
				}
				else
				{
					bool isToSend = false;
					Byte[] data = new Byte[0];
					lock (_sync)
					{
						if (sendList.Count > 0)
						{
							isToSend = true;
							data = sendList[0].Command;
							sendList.RemoveAt(0);
							pacSend = true;
						}
					}
					if (isToSend)
					{
						if (send(data) == -2)
						{
							closePortNoJoin();
							bytes = 0;
							breakIt = true;

						}

					}
				}

				if (preparePortClose)
				{
					breakIt = true;
				}
				else
				{

					// Sleeps only on idle passes, so while data flows the loop reads and writes
					// back to back.
					if (!pacSend)
					{
						Thread.Sleep(1);
					}
				}
			}
			while (!breakIt);
		}
	}
}
