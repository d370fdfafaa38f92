/*
 * Coordinates one outstanding command at a time between the code that sends it and the code that
 * handles its response. setAction claims the single slot in state.commad when it holds NONE, and
 * setRespond stores the result for the matching command. The waitForAction methods poll
 * readActionResult until a result, an abort, a port disconnect or a timeout ends the wait. Calls
 * to actionPerformed mark activity that restarts the timeout, and the upload and download waits
 * also report progress from values given to setUpload and setDownload. After half the timeout
 * passes with no activity, a wait sets ignoreState and calls sendResqueCmd.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace FCPLibrary
{
	class StateClass
	{

		private static StateClass instance = new StateClass();
		public delegate void UploadProcess(int index, int size);
		public event UploadProcess uploadProcessEvent;
		public delegate void DownloadProcess(int index, int size);
		public event DownloadProcess downloadProcessEvent;
		/// <summary>
		/// respond, errorAction and state.commad together form the slot and are changed under
		/// _sync; actionPerform is guarded separately by _sync2.
		/// </summary>
		private bool respond;
		private int errorAction;
		private bool actionPerform;
		private DataSender dataSender;
		private bool portConnected;
		/// <summary>
		/// Checked by every wait loop and reset to false when any wait exits, so setting it cancels
		/// only the wait that sees it. That wait returns false with timeOut false and error
		/// unchanged.
		/// </summary>
		private bool abort;
		private MainLog log;
		private int uploadSize;
		private int uploadIndex;

		public StateClass()
		{
		}

		public void setDataSender(DataSender dataSender)
		{
			this.dataSender = dataSender;
		}

		public void setPortConnected(bool state)
		{
			portConnected = state;
		}

		public bool Abort
		{
			get
			{
				return abort;
			}
			set
			{
				abort = value;
			}
		}

		CommandState state = new CommandState();
		private object _sync = new Object();
		private object _sync2 = new Object();
		private uint downloadSize;
		private uint downloadIndex;
		private bool ignoreState;
		private bool resque;

		public void setLog(MainLog log)
		{
			this.log = log;
		}

		/// <summary>
		/// Only the command kind is copied from action. With block false, a busy slot returns false
		/// at once. With block true, the call retries every 2 ms until the slot is NONE, with no
		/// time limit. respond and errorAction are cleared so an earlier result is not read for
		/// this command.
		/// </summary>
		public bool setAction(CommandState action, bool block = false)
		{
			bool breakit = false;
			do
			{
				lock (_sync)
				{
					if (state.commad == CommandState.Commad.NONE)
					{
						state.commad = action.commad;
						respond = false;
						errorAction = 0;
						breakit = true;
					}
				}

				if(breakit)
				{
					break;
				}


				if(!block)
				{
					break;
				}

				Thread.Sleep(2);

			}
			while (!breakit);

			return breakit;
		}

		/// <summary>
		/// Accepted only while the slot holds the same command kind; otherwise it returns false and
		/// the error value is dropped.
		/// </summary>
		public bool setRespond(CommandState action, int error)
		{
			bool action_exist = false;
			lock (_sync)
			{
				if (state.commad == action.commad)
				{
					action_exist = true;
					errorAction = error;
					respond = true;				
				}
			}

			return action_exist;
		}

		/// <summary>
		/// On success it frees the slot and copies the error; when no result is waiting, error is
		/// left as passed in.
		/// </summary>
		public bool readActionResult(ref int error)
		{
			bool actionDone = false;
			lock (_sync)
			{
				if(respond)
				{
					state.commad = CommandState.Commad.NONE;
					respond = false;
					error = errorAction;
					actionDone = true;
				}
			}

			return actionDone;
		}

		/// <summary>
		/// Frees the slot and discards any result already stored.
		/// </summary>
		public void clearActionResult()
		{
			lock (_sync)
			{
				state.commad = CommandState.Commad.NONE;
				respond = false;
			}
		}



		/// <summary>
		/// Returns true only when a result arrived, with its code in error. A disconnected port
		/// ends the wait with error 1. A time of zero or less turns off both the timeout and the
		/// resend. For example, with time 1000 and no activity, the resend goes out at 500 ms and
		/// restarts the timer. The timeout then comes 1000 ms later, so 1500 ms idle in all.
		/// </summary>
		public bool waitForAction(int time, ref int error, ref bool timeOut)
		{
			bool res = false;
			bool got = false;
			Stopwatch timer = new Stopwatch();
			timeOut = false;
			bool restrans = false;

			timer.Start();
			do
			{

				if (readActionResult(ref error))
				{
					// readActionResult has freed the slot; another command may hold it by now.
					got = true;
					res = true;
				}
				else
				{
					if (abort)
					{
						got = true;
						state.commad = CommandState.Commad.NONE;
						clearActionResult();
					}
					else
					{
						if (!portConnected)
						{
							error = 1;
							got = true;
							state.commad = CommandState.Commad.NONE;
						}
						else
						{

							bool calback_ok = false;
							lock (_sync2)
							{
								if (actionPerform)
								{
									calback_ok = true;
									actionPerform = false;

								}
							}

							if (calback_ok)
							{
								// Activity restarts the timer and re-arms the resend, so in this
								// method the half-time resend can go out again after each burst of
								// activity.
								timer.Restart();
								restrans = false;
							}
							else
							{
								Thread.Sleep(3);
							}
							if(!restrans)
							{
								if(time > 0)
								{
									if (timer.ElapsedMilliseconds >= time*0.5)
									{
										timer.Restart();
										ignoreState = true;
										restrans = true;
										sendResqueCmd();
									}
								}
							}

							if (time > 0)
							{
								if (timer.ElapsedMilliseconds >= time)
								{
									got = true;
									state.commad = CommandState.Commad.NONE;
									timeOut = true;
									clearActionResult();
								}
							}
						}
					}
				}

			} while (!got);

			timer.Stop();

			ignoreState = false;
			abort = false;
			return res;
		}




		/// <summary>
		/// Works like waitForAction, except restrans is never cleared, so the resend goes out at
		/// most once per wait. Every 21st actionPerformed call seen raises uploadProcessEvent with
		/// the values from setUpload; handler exceptions are logged under "SC" with 0.
		/// </summary>
		public bool waitForActionUpload(int time, ref int error, ref bool timeOut)
		{
			bool res = false;
			bool got = false;
			Stopwatch timer = new Stopwatch();
			int update_timer = 0;
			timeOut = false;

			bool restrans = false;

			timer.Start();
			do
			{

				if (readActionResult(ref error))
				{
					// readActionResult has freed the slot; another command may hold it by now.
					got = true;
					res = true;
				}
				else
				{
					if (abort)
					{
						got = true;
						state.commad = CommandState.Commad.NONE;
						clearActionResult();
					}
					else
					{
						if (!portConnected)
						{
							error = 1;
							got = true;
							state.commad = CommandState.Commad.NONE;
						}
						else
						{
							bool calback_ok = false;
							lock (_sync2)
							{
								if (actionPerform)
								{
									calback_ok = true;
									actionPerform = false;

								}
							}

							if (calback_ok)
							{
								timer.Restart();

								update_timer++;
								if (update_timer > 20)
								{
									try
									{
										uploadProcessEvent?.Invoke(uploadIndex, uploadSize);
									}
									catch (Exception ex)
									{
										log?.log("SC", 0, ex);
									}

									update_timer = 0;
								}
							}
							else
							{
								Thread.Sleep(3);
							}

							if(!restrans)
							{
								if (time > 0)
								{
									if (timer.ElapsedMilliseconds >= time*0.5)
									{
										timer.Restart();
										ignoreState = true;
										restrans = true;
										sendResqueCmd();
									}
								}
							}
							if (time > 0)
							{
								if (timer.ElapsedMilliseconds >= time)
								{
									got = true;
									state.commad = CommandState.Commad.NONE;
									timeOut = true;
									clearActionResult();
								}
							}
						}
					}

				}

			} while (!got);

			timer.Stop();

			ignoreState = false;
			abort = false;

			return res;
		}




		/// <summary>
		/// Mirrors waitForActionUpload, with downloadProcessEvent fed from setDownload; both uint
		/// values are cast to int for the event, and handler exceptions are logged with 1.
		/// </summary>
		public bool waitForActionDownload(int time, ref int error, ref bool timeOut)
		{
			bool res = false;
			bool got = false;
			Stopwatch timer = new Stopwatch();
			int update_timer = 0;
			timeOut = false;

			bool restrans = false;

			timer.Start();
			do
			{

				if (readActionResult(ref error))
				{
					// readActionResult has freed the slot; another command may hold it by now.
					got = true;
					res = true;
				}
				else
				{
					if (abort)
					{
						got = true;
						state.commad = CommandState.Commad.NONE;
						clearActionResult();
					}
					else
					{
						if (!portConnected)
						{
							error = 1;
							got = true;
							state.commad = CommandState.Commad.NONE;
						}
						else
						{

							bool calback_ok = false;
							lock (_sync2)
							{
								if (actionPerform)
								{
									calback_ok = true;
									actionPerform = false;

								}
							}

							if (calback_ok)
							{
								timer.Restart();

								update_timer++;
								if (update_timer > 20)
								{
									try
									{
										downloadProcessEvent?.Invoke((int)downloadIndex, (int)downloadSize);
									}
									catch (Exception ex)
									{
										log?.log("SC", 1, ex);
									}
									update_timer = 0;
								}
							}
							else
							{
								Thread.Sleep(3);
							}

							if(!restrans)
							{
								if (time > 0)
								{
									if (timer.ElapsedMilliseconds >= time*0.5)
									{
										timer.Restart();
										ignoreState = true;
										restrans = true;
										sendResqueCmd();
									}
								}
							}
							if (time > 0)
							{
								if (timer.ElapsedMilliseconds >= time)
								{
									got = true;
									timeOut = true;
									state.commad = CommandState.Commad.NONE;
									clearActionResult();
								}
							}
						}
					}
				}

			} while (!got);

			timer.Stop();
			ignoreState = false;
			abort = false;
			return res;
		}



		/// <summary>
		/// Called by the response side while a command is still progressing. A waiting loop
		/// consumes the flag once per poll, so several calls between two polls count as one.
		/// </summary>
		public void actionPerformed()
		{
			lock (_sync2)
			{
				actionPerform = true;
			}
		}

		/// <summary>
		/// Not locked; the upload wait reads these only when it raises its progress event.
		/// </summary>
		public void setUpload(int index, int size)
		{
			uploadSize = size;
			uploadIndex = index;
		}

		public void setDownload(uint index, uint size)
		{
			downloadSize = size;
			downloadIndex = index;
		}

		/// <summary>
		/// True from the first resend of a wait until that wait returns.
		/// </summary>
		public bool getIgnoreState()
		{
			return ignoreState;
		}

		public bool sendResque()
		{
			if(resque)
			{
				resque = false;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Does nothing until setDataSender has supplied a sender.
		/// </summary>
		public void sendResqueCmd()
		{
			if(dataSender != null)
			{
				dataSender.sendCHKSTT();
			}
		}
	}
}
