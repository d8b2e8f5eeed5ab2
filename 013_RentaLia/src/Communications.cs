/*
 * Runs a TCP server on the loopback address that takes ETX-terminated text requests, passes each
 * complete request to requestDelegate and writes the reply back on the same connection. A
 * BackgroundWorker loop calls tick, which starts an asynchronous accept and blocks on AllDone
 * until AcceptCallback fires. AcceptCallback starts a receive, and ReadCallback (with
 * ReadRestOfData for requests longer than one read) assembles the text and calls Send. The static
 * IsBusy flag marks a request in progress, so overlapping clients get a "Server Busy" reply unless
 * they send a Stop command. A second worker polls the flags set by requestToStop and, once idle or
 * forced, closes the listener and the server window.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using ZalraVex.Interface;
using Messaging;
using Messaging.Messages;
using HardwareLibrary;
using ZalraVex;

namespace RentaLia
{
    internal class Communications
    {
        /// <summary>
        /// Listening socket created by startConnection. CloseSockets sets it back to null, after
        /// which tick no longer starts accepts.
        /// </summary>
        private static Socket _listener;
        /// <summary>
        /// Set by the first stopListening call so that a later call, from the other worker, returns
        /// early.
        /// </summary>
        private static bool _alreadyStopping;
        /// <summary>
        /// Latest client socket seen by a read handler. requestToStop uses it to send a final
        /// result when the system is shutting down.
        /// </summary>
        private static Socket _handler;

        /// <summary>
        /// Terminator that marks a request as complete. Send appends it to replies only when the
        /// version string contains "dll".
        /// </summary>
        public const char ETX = (char)0x03;
        private const char ACK = (char) 0x06;
        /// <summary>
        /// Single byte sent by ReadRestOfData after a read timeout, once the partial request has
        /// been discarded.
        /// </summary>
        private const char NAK = (char) 0x15;

        private static DateTime _stopTime = DateTime.Now;
        internal static bool Stop = false;
        /// <summary>
        /// Set by requestToStop. doWork ends its loop after the current tick, and bgwStopDoIt also
        /// checks IsBusy and ForcedStop.
        /// </summary>
        internal static bool RequestedToStop = false;
        internal static bool ForcedStop = false;
        internal static string ReasonToStop = "";

        /// <summary>
        /// Set when a complete request is handed to requestDelegate. A read handler that found it
        /// already set leaves it set in its finally block, so the handler that is serving the
        /// request is the one that clears it.
        /// </summary>
        internal static bool IsBusy { get; set; }

        private static EiManager _eiManager;
        private static MainWindow _dlgServer;
        private readonly BackgroundWorker _bgw = new BackgroundWorker();

        private readonly BackgroundWorker _bgwStop = new BackgroundWorker();

        /// <summary>
        /// Starts the stop watcher right away, so stop requests are honored even before
        /// startListening runs.
        /// </summary>
        public Communications(MainWindow dlgServer, EiManager eiManager) {
            _dlgServer = dlgServer;
            _eiManager = eiManager;

            _bgwStop.DoWork += bgwStopDoIt;
            _bgwStop.RunWorkerAsync();
        }

        // Enables closing the server window from a non-UI thread.
        private delegate void CloseFormDelegate();

        /// <summary>
        /// When called from a worker thread, queues itself on the window's dispatcher. That second
        /// call passes CheckAccess and runs PleaseClose on the UI thread.
        /// </summary>
        private static void closeForm()
        {
            if (!_dlgServer.Dispatcher.CheckAccess())
            {
                var d = new CloseFormDelegate(closeForm);
                _dlgServer.Dispatcher.BeginInvoke(d, new  object []{});
            }
            else
                _dlgServer.PleaseClose();
        }


        internal delegate string RequestDelegate(string query);

        /// <summary>
        /// Maps the full received text, ETX included, to the reply text. ReadCallback calls it
        /// without a null check, so it must be assigned before the first complete request arrives.
        /// </summary>
        internal static RequestDelegate requestDelegate;

        /// <summary>
        /// Created by doWork. tick resets it and waits on it, and AcceptCallback or stopListening
        /// sets it to release that wait.
        /// </summary>
        public static ManualResetEvent AllDone;

        /// <summary>
        /// On system shutdown it first tries to send a failed Results element carrying the reason
        /// to the last client. After a one-second pause it sets the flags that bgwStopDoIt and
        /// doWork poll.
        /// </summary>
        internal static void requestToStop(string reason, bool forced, bool systemShuttingDown)
        {
            try
            {
                if (systemShuttingDown)
                {
                    if (_handler != null)
                        Send(_handler, "<Results ResultMessage=\"" + reason + "\" ResultStatus=\"false\" />");
                }
            }
            catch (Exception ex)
            {
                MessageBus.Send(new LogMessage
                                    {
                                        Text = string.Format("Exception in Communications.requestToStop : {0}", ex.Message)
                                    });
            }
            Thread.Sleep(1000);

            ReasonToStop = reason;
            RequestedToStop = true;
            ForcedStop = forced;
            MessageBus.Send(new LogMessage {Text = "Request to Stop. " + reason});
        }

        /// <summary>
        /// Polls every 300 ms. With forced false and IsBusy true it keeps waiting until the current
        /// request's handler clears IsBusy. With forced true it stops at once.
        /// </summary>
        private static void bgwStopDoIt(object sender, DoWorkEventArgs args)
        {
            _stopTime = _stopTime.AddHours(22);

            bool done = false;
            while (!done)
            {
                done = ((RequestedToStop && (!IsBusy || ForcedStop)));

                Thread.Sleep(300);
            }
            stopListening();
        }

        /// <summary>
        /// Binds the listener before starting the accept loop, because tick does nothing useful
        /// while _listener is null.
        /// </summary>
        internal void startListening(int port)
        {
            MessageBus.Send(new LogMessage { Text = "Start To Listen on port " + port});
            startConnection(port);

            _bgw.DoWork += doWork;
            _bgw.RunWorkerAsync();
        }

        /// <summary>
        /// Restarts the accept loop without binding again, so it relies on the listener created by
        /// an earlier startListening.
        /// </summary>
        internal void resumeListening()
        {
            _bgw.DoWork += doWork;
            _bgw.RunWorkerAsync();
        }

        /// <summary>
        /// Each iteration serves one accept. RequestedToStop is read only after tick returns, so
        /// the loop ends after the next connection arrives or after stopListening sets AllDone.
        /// </summary>
        private static void doWork(object sender, DoWorkEventArgs e)
        {
            Stop = false;
            AllDone = new ManualResetEvent(false);

            while (!Stop)
            {
                tick();

                if (RequestedToStop)
                    Stop = true;
            }
            stopListening();
        }

        internal static void stopListening()
        {
            try
            {
                if (_alreadyStopping)
                    return;
                _alreadyStopping = true;

                // Closing the listener completes any pending BeginAccept. EndAccept then throws
                // ObjectDisposedException, which AcceptCallback ignores.
                CloseSockets();
                Thread.Sleep(100);

                // Releases a tick that is blocked in WaitOne, so doWork can see the stop flag and
                // leave its loop.
                AllDone.Set();
                closeForm();
            }
            catch(Exception ex)
            {
                MessageBus.Send(new LogMessage{ Text = string.Format("Exception in Communications.stopListening : {0}", ex.Message)});
            }
        }

        /// <summary>
        /// Closes only the listening socket. Client connections are closed by SendCallback or the
        /// read handlers.
        /// </summary>
        private static void CloseSockets()
        {
            try
            {
                MessageBus.Send(new LogMessage { Text = "CloseSockets" });
                if (_listener != null)
                {
                    try { _listener.Close(); }
                    catch(Exception ex) { MessageBus.Send(new LogMessage { Text = string.Format("Exception in Communications.CloseSocket : {0}", ex.Message) }); }
                    _listener = null;
                }
            }
            catch (Exception ex)
            {
                MessageBus.Send(new LogMessage { Text = "Error Closing Sockets: " + ex.Message });
            }
        }

        /// <summary>
        /// Accepts connections from the local machine only, with a backlog of one. A
        /// SocketException, such as a port already in use, is shown to the user and not rethrown.
        /// </summary>
        private static void startConnection(int port)
        {
            var ipAddress = IPAddress.Loopback;
            var localEP = new IPEndPoint(ipAddress, port);

            try
            {
                _listener = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                _listener.Bind(localEP);
                _listener.Listen(1);
            }
            catch(SocketException)
            {
                MessageBus.Send(new ShowExceptionMessage{ Message = string.Format("Port {0} is already in use.  Choose another Base Port in Setup.", port)});
            }
        }

        private static void tick()
        {
            // Reset before BeginAccept so that a Set left over from the previous accept cannot
            // release the wait early.
            AllDone.Reset();

            if (_listener != null)
            {
                _listener.BeginAccept(
                    AcceptCallback,
                    _listener);
                AllDone.WaitOne();
            }
        }

        /// <summary>
        /// The exact "Server Busy" document is sent synchronously and leaves the socket open. Any
        /// other reply goes through BeginSend, and SendCallback then closes the connection. For
        /// example, a Setup echo sent while busy is not the busy document, so it takes the
        /// asynchronous path and Ei.Clear runs.
        /// </summary>
        private static void Send(Socket handler, string data)
        {
            if (EIVersion.GetVersion(false).ToLower().Contains("dll"))
            {
                if (!data.Contains(ETX))
                    data = data + ETX.ToString();
            }

            // ASCII encoding turns any non-ASCII character into '?'.
            var byteData = Encoding.ASCII.GetBytes(data);
            var isBusy = data.TrimEnd(ETX).Equals("<Document ResultMessage=\"Server Busy\"/>");
            try
            {
                try
                {
                    if (isBusy)
                        handler.Send(byteData);
                    else
                        handler.BeginSend(byteData, 0, byteData.Length, SocketFlags.None,
                            SendCallback, handler);
                }
                catch (ObjectDisposedException)
                {
                    MessageBus.Send(new LogMessage { Text = "----- Undelivered Response -----" + data });
                    _dlgServer.Undelivered++;
                }
                catch (SocketException ex)
                {
                    // A reset or aborted connection means the client never got the reply. If the
                    // last transaction was approved and its type is voidable, it is voided using
                    // UniqueTransID as the reference, the outcome is logged and the result message
                    // is shown.
                    if (ex.ErrorCode == (int)SocketError.ConnectionReset || ex.ErrorCode == (int)SocketError.ConnectionAborted)
                    {
                        MessageBus.Send(new LogMessage { Text = "----- Undelivered Response -----" + data });
                        _dlgServer.Undelivered++;
                        if (_eiManager.Ei.ResultsFields.ResultStatus &&
                            Trans.isVoidable(_eiManager.Ei.TransFields.TransType))
                        {
                            try
                            {
                                _eiManager.Ei.TransFields.UniqueTransRef = _eiManager.Ei.ResultsFields.UniqueTransID;
                                var details = _eiManager.Ei.ResultsFields.TransactionType + " - $" + string.Format("{0:0.00}", _eiManager.Ei.TransFields.AmountTotal) + " - Approval: " + _eiManager.Ei.ResultsFields.ApprovalNumberResult;

                                if (_eiManager.Ei.GenericVoid())
                                {
                                    MessageBus.Send(new LogMessage { Text = "----- Transaction Voided: " + details + " -----" });
                                }
                                else
                                {
                                    MessageBus.Send(new LogMessage { Text = "----- Unable to Void Transaction: " + details + " -----" });
                                }

                                MessageBus.Send(new ShowAlertMessage{ Message = _eiManager.Ei.ResultsFields.ResultMessage});
                            }
                            catch (Exception exx)
                            {
                                MessageBus.Send(new LogMessage { Text = string.Format("Exception in Communications.Send : {0}", exx.Message) });
                            }
                        }
                    }
                    
                }
            }
            finally
            {
                // Runs after every reply except the busy document, whether or not delivery
                // succeeded. A busy reply therefore leaves the Ei state of the request in progress
                // untouched.
                if (!isBusy)
                    _eiManager.Ei.Clear();
            }
        }

        /// <summary>
        /// Completes the asynchronous send, then shuts down and closes the socket, so each
        /// connection carries one request and one reply.
        /// </summary>
        private static void SendCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.
                var handler = (Socket) ar.AsyncState;

                // Complete sending the data to the remote device.
                handler.EndSend(ar);

                handler.Shutdown(SocketShutdown.Both);
                handler.Close();
            }
            catch (Exception ex)
            {
                MessageBus.Send(new LogMessage { Text = "Exception on SendCallBack: " + ex });
            }
        }

        /// <summary>
        /// Completes a send like SendCallback but keeps the connection open.
        /// </summary>
        private static void SendCallbackBusy(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.
                var handler = (Socket)ar.AsyncState;

                // Complete sending the data to the remote device.
                handler.EndSend(ar);
            }
            catch (Exception ex)
            {
                MessageBus.Send(new LogMessage { Text = "Exception on SendCallBack: " + ex });
            }
        }

        /// <summary>
        /// Normalizes the text with EiManager.validateXml, parses it and compares the root
        /// element's Command attribute with an exact, case-sensitive match. Any parse or lookup
        /// error is logged and yields false.
        /// </summary>
        private static bool commandIs(string content, string command)
        {
            try
            {
                MessageBus.Send(new LogMessage { Text = "2 CommandIs command: " + command });
                var doc = new XmlDocument();
                content = EiManager.validateXml(content);
                doc.LoadXml(content);

                var root = doc.DocumentElement;
                return root.GetAttribute("Command").Equals(command);
            }
            catch(Exception ex)
            {
                MessageBus.Send(new LogMessage {Text = "Exception 392 in Communications.commandIs : " + ex.Message + " - StackTrace: " + ex.StackTrace});
                MessageBus.Send(new LogMessage { Text = "After Exception CommandIs command: " + command });
            }
            return false;
        }

        private static bool commandIsSetup(string content)
        {
            return commandIs(content, EiManager.eStrCommand.Setup);
        }

        private static bool commandIsStop(string content)
        {
            return commandIs(content, EiManager.eStrCommand.Stop);
        }

        /// <summary>
        /// Handles the first receive on a connection, up to 8096 bytes. If the text has no ETX yet,
        /// ReadRestOfData reads the rest on a background thread. Otherwise the request is answered
        /// here.
        /// </summary>
        private static void ReadCallback(IAsyncResult ar)
        {
            Socket handler = null;
            var isBusy = false;
            var content = string.Empty;
            try
            {
                var state = (StateObject) ar.AsyncState;
                handler = state.workSocket;
                _handler = handler;

                var bytesRead = handler.EndReceive(ar);
                // A read of zero bytes means the client closed the connection, so it returns
                // without a reply.
                if (bytesRead <= 0) return;
                
                state.sb.Append(Encoding.ASCII.GetString(
                    state.buffer, 0, bytesRead));

                content = state.sb.ToString();

                // Records whether another request already held the busy flag before this one,
                // which decides whether the finally block clears IsBusy.
                if (IsBusy)
                {
                    isBusy = true;
                }

                if (!content.Contains(ETX))
                {
                    var readThread = new Thread(()=>ReadRestOfData(state)){ IsBackground = true};
                    readThread.Start();
                    return;
                }

                string output;
                // While busy, a Stop command is still dispatched. A Setup request gets its own
                // text back with ETX removed, and any other request gets the busy document.
                if (IsBusy && !commandIsStop(content))
                {
                    MessageBus.Send(new ShowAlertMessage{ Message = "Server Busy"});
                    output = commandIsSetup(content) ? Regex.Replace(content, Convert.ToString(ETX), "") : "<Document ResultMessage=\"Server Busy\"/>";
                }
                else
                {
                    // Set before calling the delegate so that a connection accepted during
                    // processing sees the server as busy.
                    IsBusy = true;
                    output = requestDelegate(content);
                }

                Send(handler, output);

                // Checked after the reply is sent, on both the busy and the dispatch paths.
                if (commandIsSetup(content))
                    MessageBus.Send(new SetupCompleted());
            }
            catch (Exception ex)
            {
                MessageBus.Send(new LogMessage {Text = "Error OnDataReceived: " + ex.Message});

                if (handler != null && handler.Connected)
                    handler.Close();
            }
            finally
            {
                if (!isBusy)
                    IsBusy = false;
            }
        }

        /// <summary>
        /// Reads with blocking Receive calls and calls itself once per chunk until ETX arrives.
        /// Each call has its own try block, so errors are handled at the level where they occur.
        /// </summary>
        private static void ReadRestOfData(StateObject state)
        {
            Socket handler = null;
            var isBusy = false;
            var content = string.Empty;
            try { 
                handler = state.workSocket;
                _handler = handler;

                // A gap of more than 500 ms between chunks raises a SocketException with TimedOut,
                // which takes the resend path below.
                handler.ReceiveTimeout = 500;
                byte[] buf = new byte[StateObject.BufferSize];
                int bytesRead = handler.Receive(buf, 0, buf.Length, SocketFlags.None);
                if (bytesRead <= 0) return;
                
                state.sb.Append(Encoding.ASCII.GetString(
                    buf, 0, bytesRead));

                content = state.sb.ToString();

                if (IsBusy)
                {
                    isBusy = true;
                }

                if (!content.Contains(ETX))
                {
                    ReadRestOfData(state);
                    return;
                }

                string output;
                if (IsBusy && !commandIsStop(content))
                {
                    MessageBus.Send(new ShowAlertMessage {Message = "Server Busy"});
                    output = commandIsSetup(content) ? Regex.Replace(content, Convert.ToString(ETX), "") : "<Document ResultMessage=\"Server Busy\"/>";
                }
                else
                {
                    IsBusy = true;
                    output = requestDelegate(content);
                }

                Send(handler, output);

                if (commandIsSetup(content))
                    MessageBus.Send(new SetupCompleted());
            }
            catch (SocketException soex)
            {
                if (soex.SocketErrorCode == SocketError.TimedOut)
                {
                    MessageBus.Send(new LogMessage { Text = "Socket timed out while waiting for data. Asking proxy to re-send data." });
                    // Discards the partial request and re-arms the asynchronous receive before
                    // sending NAK, so that the resent request is read from scratch by
                    // ReadCallback.
                    state.sb.Length = 0;
                    handler?.BeginReceive(state.buffer, 0, StateObject.BufferSize, SocketFlags.None, ReadCallback, state);
                    handler?.Send(new byte[] { Convert.ToByte(NAK) });
                }
                else
                {
                    MessageBus.Send(new LogMessage { Text = "SockeException in ReadRestOfData: " + soex.Message });
                    if (handler != null && handler.Connected)
                        handler.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBus.Send(new LogMessage { Text = "Error reading rest of data: " + ex.Message });

                if (handler != null && handler.Connected)
                    handler.Close();
            }
            finally
            {
                if (!isBusy)
                    IsBusy = false;
            }
        }

        /// <summary>
        /// Sets AllDone first so doWork can check the stop flag and start the next accept while
        /// this connection is being served. The socket is handed to Ei only when no request is in
        /// progress, so a connection that arrives while busy does not replace the active request's
        /// socket.
        /// </summary>
        public static void AcceptCallback(IAsyncResult ar)
        {
            try
            {
                // Signal the main thread to continue.
                AllDone.Set();

                // Get the socket that handles the client request.
                var listener = (Socket) ar.AsyncState;
                MessageBus.Send(new LogMessage{Text = "Grabbed listener from Communications.AcceptCallback"});
                var handler = listener.EndAccept(ar);
                MessageBus.Send(new LogMessage { Text = "Grabbed handler from listener in Communications.AcceptCallback" });
                if (!IsBusy)
                {
                    _eiManager.Ei.SetSocket(handler);
                    MessageBus.Send(new LogMessage { Text = "Set socket handler on EI.SetSocket in Communications.AcceptCallback" });
                }

                var state = new StateObject{ workSocket = handler };
                MessageBus.Send(new LogMessage { Text = "Trying to BeginReceive on socket in Communications.AcceptCallback." });
                handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, SocketFlags.None, ReadCallback, state);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                MessageBus.Send(new LogMessage { Text = string.Format("Exception in Communications.AcceptCallback : {0}", ex.Message) });
            }
        }
    }
}
