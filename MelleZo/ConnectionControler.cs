/*
 * Drives the port and FCP connection to the device from a background thread that init starts. On
 * each pass the loop looks at the current ConnectionState and takes the next step, such as opening
 * the port, starting or stopping FCP, or waiting. fcpAction, fed by FCP events, moves the state on
 * when those steps succeed or fail. manualConnect and manualClose only set flags, which the loop
 * acts on once the state allows. close only asks the loop to stop, after which the thread shuts
 * down FCP and the port in order and then closes FCPControler.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using FCPLibrary;

namespace MelleZo
{
    class ConnectionControler
    {
        static ConnectionControler _instance = new ConnectionControler();


        /// <summary>
        /// Each step first sets a pending state (Connecting, FCPConnection, FCPClosing or
        /// PortClosing) and then asks FCPControler to act. fcpAction moves the state on when the
        /// matching event arrives.
        /// </summary>
        public enum ConnectionState
        {
            CS_PortNoConnected,
            CS_PortConnecting,
            CS_PortConnectedNoFCP,
            CS_FCPConnection,
            CS_FCPReady,
            CS_FCPClosing,
            CS_PortClosing,
            CS_StartFCPError
        };

        /// <summary>
        /// Raised with true when the state enters CS_FCPReady and with false when it leaves it. It
        /// fires on whichever thread called setState.
        /// </summary>
        public delegate void ConnectionStateDel(bool state);
        public event ConnectionStateDel connectionStateEvent;

        /// <summary>
        /// Reports the device port appearing, disappearing or changing name while nothing is
        /// connected. Only the manual path raises it.
        /// </summary>
        public delegate void DeviceStateDel(bool state, string port);
        public event DeviceStateDel deviceStateEvent;

        private Thread thread = null;

        /// <summary>
        /// Set by close and polled by both the loop and wait.
        /// </summary>
        private bool finishTread = false;

        private bool tryToAutoConnect = false;

        private ConnectionState currentState;

        private bool closingProcess;
        /// <summary>
        /// timeCount and numberOfTrials are shared pass and retry counters, reset at the
        /// transitions that use them.
        /// </summary>
        private int timeCount;

        private int numberOfTrials;
        /// <summary>
        /// Hold the last device presence that was reported, so deviceStateEvent fires only when it
        /// changes.
        /// </summary>
        private bool portReady;
        private bool manualyConnectionProcess;

        private object _sync = new object();

        /// <summary>
        /// manualyCloseProcess is a close request that has not been acted on yet.
        /// manualyClosingProcess marks that FCP is being stopped for such a request.
        /// </summary>
        private bool manualyCloseProcess;
        private bool manualyClosingProcess;

        private string portID = "";
        /// <summary>
        /// Holds the port name from the latest manualConnect call. It is opened exactly as given
        /// and is not checked against findPort.
        /// </summary>
        private string portToConnect = "";

        public static ConnectionControler getInstance()
        {
            if (_instance == null)
            {
                _instance = new ConnectionControler();
            }
            return _instance;
        }

        ConnectionControler()
        {
        }

        public void init()
        {
            finishTread = false;
            closingProcess = false;


            // A new thread is started on every call.
            thread = new Thread(new ThreadStart(threadFunction));
            thread.Start();
        }

        /// <summary>
        /// Returns immediately without waiting for the thread, and the shutdown work runs on the
        /// thread after the loop sees the flag.
        /// </summary>
        public void close()
        {
            finishTread = true;
        }

        ///////////////////
        //--   Control -- 
        /// /////////////////
        /// 
        void setState(ConnectionState newState)
        {
            ConnectionState oldState = ConnectionState.CS_PortNoConnected;
            lock (_sync)
            {
                oldState = currentState;
                currentState = newState;
            }

            // Handlers run outside the lock, and only when the state really changes. Leaving
            // CS_FCPReady reports false and entering it reports true.
            if (oldState != newState)
            {
                if (oldState == ConnectionState.CS_FCPReady)
                {
                    try
                    {
                        if (connectionStateEvent != null)
                            connectionStateEvent(false);
                    }
                    catch (Exception e)
                    {
                        FCPControler.getInstance()?.log("CCN", 1, e);
                    }
                }
                else if (newState == ConnectionState.CS_FCPReady)
                {
                    try
                    {
                        if (connectionStateEvent != null)
                            connectionStateEvent(true);
                    }
                    catch (Exception e)
                    {
                        FCPControler.getInstance()?.log("CCN", 2, e);
                    }
                }
            }
        }

        string findPort()
        {
            string[] names = FCPControler.getPortNames();

            List<string> portsIDs = FCPControler.ComPortNames("1C71", "C021");

            string port = "";
            bool found = false;

            // Picks the first name from getPortNames that also appears, ignoring case, in the list
            // ComPortNames returns for the two given IDs. The result is "" when no name matches.
            for (int i = 0; i < names.Length; i++)
            {
                for (int j = 0; j < portsIDs.Count; j++)
                {
                    if (String.Compare(portsIDs[j], names[i], true) == 0)
                    {
                        found = true;
                        port = names[i];

                        break;
                    }
                }

                if (found)
                    break;
            }

            if (found)
            {
                return port;
            }
            else
            {
                return "";
            }
        }

        bool checkPort()
        {
            string port = findPort();

            // Returning true only means an open was requested. Whether it worked arrives later
            // through fcpAction.
            if (port.Length > 0)
            {
                setState(ConnectionState.CS_PortConnecting);
                FCPControler.getInstance().openPort(port);
                return true;
            }

            return false;
        }

        bool wait(int time)
        {
            // Sleeps in 10 ms slices so that a stop request is noticed quickly. The time is cut
            // down to whole slices, so wait(55) waits about 50 ms and wait(5) returns false at
            // once. Returns true only if finishTread was seen.
            int lenght = time / 10;

            for (int i = 0; i < lenght; i++)
            {
                Thread.Sleep(10);

                if (finishTread)
                {
                    return true;
                }
            }

            return false;
        }

        public void fcpAction(FCPEvent fcp_event)
        {
            // Only these six event types change the state, and all other types are ignored.
            // et_StopFCPOK returns to CS_PortConnectedNoFCP, where the loop then either closes the
            // port or starts FCP again.
            switch (fcp_event.Type)
            {
                case FCPEvent.EventType.et_PortConnected:
                    setState(ConnectionState.CS_PortConnectedNoFCP);

                    break;

                case FCPEvent.EventType.et_PortDisconnected:
                    setState(ConnectionState.CS_PortNoConnected);

                    break;

                case FCPEvent.EventType.et_PortOpenError:
                    setState(ConnectionState.CS_PortNoConnected);

                    break;

                case FCPEvent.EventType.et_StartFCPOK:
                    setState(ConnectionState.CS_FCPReady);

                    break;

                case FCPEvent.EventType.et_StartFCPError:
                    setState(ConnectionState.CS_StartFCPError);

                    break;

                case FCPEvent.EventType.et_StopFCPOK:
                    setState(ConnectionState.CS_PortConnectedNoFCP);

                    break;
                   
            }
        }

        private void autoCloseConnection()
        {
            // Runs only while closingProcess is set. FCP is stopped first, and if CS_FCPClosing
            // lasts more than 10 passes of about 50 ms (roughly half a second), the port is closed
            // anyway.
            if (closingProcess)
            {
                if (currentState == ConnectionState.CS_FCPReady)
                {
                    setState(ConnectionState.CS_FCPClosing);
                    FCPControler.getInstance().closeFCP();
                    numberOfTrials = 0;
                }
                else if (currentState == ConnectionState.CS_FCPClosing)
                {
                    numberOfTrials++;

                    if (!wait(50))
                    {
                        if (numberOfTrials > 10)
                        {
                            setState(ConnectionState.CS_PortClosing);
                            FCPControler.getInstance().closePort();
                            numberOfTrials = 0;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Only sets flags, and the close happens when the loop next sees CS_FCPReady. It also
        /// cancels a manual connect that has not started yet.
        /// </summary>
        public void manualClose()
        {
            manualyCloseProcess = true;
            manualyConnectionProcess = false;
        }

        public void manualConnect(string port)
        {
            // Cancels a close that has not been acted on yet, so the latest request wins.
            manualyCloseProcess = false;
            manualyConnectionProcess = true;
            portToConnect = port;
        }

        private void manualConnect()
        {
            // This is the manual path. Each call handles one step for the current state and
            // usually waits, and the loop calls it again and again.
            if (!tryToAutoConnect)
            {
                if (currentState == ConnectionState.CS_PortNoConnected)
                {
                    string port = findPort();

                    bool stateChange = false;
                    bool tmpPortReady = false;

                    // Device presence is polled on every pass while disconnected. A change means a
                    // port appears, disappears, or returns under another name, for example COM3
                    // replaced by COM5.
                    if (port.Length > 0)
                    {
                        if (!portReady)
                        {
                            stateChange = true;
                        }
                        else if (String.Compare(portID, port, true) != 0)
                        {
                            stateChange = true;
                        }

                        tmpPortReady = true;
                    }
                    else
                    {
                        if (portReady)
                        {
                            stateChange = true;
                        }
                        tmpPortReady = false;
                    }

                    if (stateChange)
                    {
                        portReady = tmpPortReady;
                        portID = port;

                        try
                        {
                            if (deviceStateEvent != null)
                                deviceStateEvent(portReady, portID);
                        }
                        catch (Exception e)
                        {
                            FCPControler.getInstance()?.log("CCN", 0, e);
                        }
                    }

                    if (manualyConnectionProcess)
                    {
                        // Opens the port the caller asked for, which may differ from the port that
                        // was found. The state is set first, so the port's own event can't be
                        // overwritten by it.
                        setState(ConnectionState.CS_PortConnecting);
                        FCPControler.getInstance().openPort(portToConnect);
                        manualyConnectionProcess = false;
                        timeCount = 0;
                        numberOfTrials = 0;


                        wait(100);
                    }
                    else
                    {

                        wait(200);
                    }

                }
                else if (currentState == ConnectionState.CS_PortConnecting)
                {
                    // Waits for fcpAction to report the result of the open, and timeCount only
                    // counts the 100 ms passes.
                    wait(100);

                    timeCount++;
                }
                else if (currentState == ConnectionState.CS_PortConnectedNoFCP)
                {
                    // Set after a manual close has stopped FCP, so the port is closed now instead
                    // of FCP being restarted.
                    if (manualyClosingProcess)
                    {
                        numberOfTrials = 0;
                        setState(ConnectionState.CS_PortClosing);
                        FCPControler.getInstance().closePort();
                        manualyClosingProcess = false;
                    }
                    else
                    {
                        // With no close pending, FCP is started automatically as soon as the port
                        // is open.
                        setState(ConnectionState.CS_FCPConnection);
                        FCPControler.getInstance().startFCP();

                        timeCount = 0;
                    }
                }
                else if (currentState == ConnectionState.CS_FCPConnection)
                {
                    bool stop = wait(100);

                    timeCount++;

                    // After more than 100 passes (about 10 s) the count starts over but the state
                    // does not change. Only an FCP event moves it on.
                    if (!stop && timeCount > 100)
                    {
                        timeCount = 0;
                    }
                }
                else if (currentState == ConnectionState.CS_FCPReady)
                {
                    // A manual close is acted on only here, so a request made in any other state
                    // waits until FCP is ready.
                    if (manualyCloseProcess)
                    {
                        setState(ConnectionState.CS_FCPClosing);
                        FCPControler.getInstance().closeFCP();
                        numberOfTrials = 0;
                        manualyCloseProcess = false;
                        manualyClosingProcess = true;
                    }
                    else
                    {
                        wait(300);
                    }
                }
                else if (currentState == ConnectionState.CS_FCPClosing)
                {
                    // The counters wrap after 10 and 20 passes without changing the state, so the
                    // closing states are left only through fcpAction.
                    numberOfTrials++;

                    if (!wait(50))
                    {
                        if(numberOfTrials > 10)
                            numberOfTrials = 0;
                    }
                }
                else if (currentState == ConnectionState.CS_PortClosing)
                {
                    numberOfTrials++;

                    if (!wait(50))
                    {
                        if(numberOfTrials > 20)
                            numberOfTrials = 0;
                    }
                }
                else if (currentState == ConnectionState.CS_StartFCPError)
                {
                    // A failed FCP start closes the port. Once the port is disconnected, the loop
                    // starts over by polling for the device.
                    setState(ConnectionState.CS_PortClosing);
                    FCPControler.getInstance().closePort();
                    numberOfTrials = 0;
                }
            }
        }

        private void autoConnection()
        {
            // This is the automatic path, skipped while a close is in progress. It opens the first
            // matching port on its own and keeps retrying.
            if (tryToAutoConnect && !closingProcess)
            {
                if (currentState == ConnectionState.CS_PortNoConnected)
                {
                    if (checkPort())
                    {
                        timeCount = 0;
                        numberOfTrials = 0;

                        wait(100);
                    }
                    else
                    {
                        wait(500);
                    }
                }
                else if (currentState == ConnectionState.CS_PortConnecting)
                {
                    wait(100);

                    timeCount++;
                }
                else if (currentState == ConnectionState.CS_PortConnectedNoFCP)
                {
                    setState(ConnectionState.CS_FCPConnection);
                    FCPControler.getInstance().startFCP();

                    numberOfTrials++;

                    // After more than 20 start attempts the port is closed; the state has already
                    // moved to FCPConnection above, so the port's event then takes it on.
                    if(numberOfTrials > 20)
                    {
                        FCPControler.getInstance().closePort();
                    }

                    timeCount = 0;
                }
                else if (currentState == ConnectionState.CS_FCPConnection)
                {
                    bool stop = wait(100);

                    timeCount++;

                    // If FCP has not reported ready after more than 200 passes (about 20 s), the
                    // state drops back to CS_PortConnectedNoFCP. The next pass then starts FCP
                    // again and counts another attempt.
                    if (!stop && timeCount > 200)
                    {
                        timeCount = 0;
                        setState(ConnectionState.CS_PortConnectedNoFCP);
                    }
                }
                else if (currentState == ConnectionState.CS_FCPReady)
                {
                    wait(500);
                }
            }
        }

        private void threadFunction()
        {
            bool exitFromLoop = false;

            Thread.Sleep(500);

            do
            {
                // The flag is checked once per pass, and wait also returns early on it, so the
                // loop ends shortly after close is called.
                if (finishTread)
                {
                    exitFromLoop = true;
                }
                else
                {
                    if (tryToAutoConnect)
                    {
                        autoConnection();
                        autoCloseConnection();
                    }
                    else
                    {
                        manualConnect();
                    }
                }
            } while (!exitFromLoop);

            // During shutdown, FCP is stopped before the port, with 300 ms pauses between steps. A
            // port in any state other than disconnected is closed.
            if (currentState == ConnectionState.CS_FCPReady)
            {
                FCPControler.getInstance().closeFCP();
                Thread.Sleep(300);
                FCPControler.getInstance().closePort();
                Thread.Sleep(300);
            }
            else if (currentState != ConnectionState.CS_PortNoConnected)
            {
                FCPControler.getInstance().closePort();
                Thread.Sleep(300);
            }

            // FCPControler itself is closed last, whatever state the connection was in.
            FCPControler.getInstance().close();

        }

    }
}
