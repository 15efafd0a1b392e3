using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Rendario.SocketLibrary
{
    /// <summary>
    /// High-level class for socket creation, management and usage
    /// for TCP exchange with server and similar clients
    /// </summary>
    public class BasicTcpSocket
    {
        #region Variables

        /// <summary>
        /// Stays null after the default constructor. Only RemoteAddress and LocalAddress check for
        /// null; every other member that reads it needs a socket assigned first.
        /// </summary>
        internal Socket _innerSocket;
        /// <summary>
        /// One receive reads at most 4096 bytes, so a longer TCP message can arrive split across
        /// several SocketMessageAvailable events.
        /// </summary>
        private byte[]  _dataBuffer = new byte[4096];

        #endregion

        #region Properties

        /// <summary>
        /// Buffer for incoming data
        /// </summary>
        public byte[] DataBuffer
        {
            get { return _dataBuffer; }
            // Receives started after this use the new array and its length. Clones made earlier
            // keep the old array.
            set { _dataBuffer = value; }
        }

        /// <summary>
        /// Socket connection flag
        /// </summary>
        public bool Connected
        {
            get { return _innerSocket.Connected; }
        }

        /// <summary>
        /// Remote host address, the client socket is connected to 
        /// </summary>
        public string RemoteAddress
        {
            get { return _innerSocket == null ? null : (_innerSocket.RemoteEndPoint as IPEndPoint).Address.ToString(); }
        }

        /// <summary>
        /// Local host address, the client socket is connected from
        /// </summary>
        public string LocalAddress
        {
            get { return _innerSocket == null ? null : (_innerSocket.LocalEndPoint as IPEndPoint).Address.ToString(); }
        }

        /// <summary>
        /// Socket object handle
        /// </summary>
        public int Handle
        {
            get { return _innerSocket.Handle.ToInt32(); }
        }

        /// <summary>
        /// Protocol type
        /// </summary>
        public ProtocolType ProtocolType
        {
            get { return _innerSocket.ProtocolType; }
        }

        /// <summary>
        /// Address family
        /// </summary>
        public AddressFamily AddressFamily
        {
            get { return _innerSocket.AddressFamily; }
        }

        /// <summary>
        /// Blocking attribute
        /// </summary>
        public bool Blocking
        {
            get { return _innerSocket.Blocking; }
        }

        #endregion

        #region Create

        /// <summary>
        /// Default constructor
        /// </summary>
        public BasicTcpSocket()
        {
        }

        /// <summary>
        /// Constructor on existing socket to support asynchronous server
        /// </summary>
        /// <param name="innerSocket"></param>
        public BasicTcpSocket(Socket innerSocket)
        {
            _innerSocket = innerSocket;
        }

        #endregion

        #region Event handling

        public delegate void BeginSendHandler (object sender, EventArgs args);
        public event   BeginSendHandler BeginSend;

        /// <summary>
        /// Raises send begin event
        /// </summary>
        private void RaiseBeginSendEvent(object sender)
        {
            if (BeginSend != null)
            {
                EventArgs args = new EventArgs();
                BeginSend(sender, args);
            }
        }

        public delegate void EndSendHandler   (object sender, EventArgs args);
        public event   EndSendHandler EndSend;

        /// <summary>
        /// Raises send end event
        /// </summary>
        private void RaiseEndSendEvent(object sender)
        {
            if (EndSend != null)
            {
                EventArgs args = new EventArgs();
                EndSend(sender, args);
            }
        }

        public delegate void SocketMessageAvailableHandler (object sender, SocketMessageArgs args);
        public event   SocketMessageAvailableHandler SocketMessageAvailable;

        /// <summary>
        /// Raises message event
        /// </summary>
        private void RaiseSocketMessageAvailableEvent(BasicTcpSocket basicClient, byte[] message, int length)
        {
            if (SocketMessageAvailable != null)
            {
                SocketMessageArgs args = new SocketMessageArgs(basicClient, message, length);
                SocketMessageAvailable(this, args);
            }
        }

        public delegate void SocketDisconnectHandler (object sender, EventArgs args);
        public event   SocketDisconnectHandler SocketDisconnect;

        /// <summary>
        /// Raises socket disconnection event
        /// </summary>
        private void RaiseSocketDisconnectEvent(object sender)
        {
            if (SocketDisconnect != null)
            {
                EventArgs args = new EventArgs();
                SocketDisconnect(sender, args);
            }
        }

        public delegate void SocketExceptionHandler (object sender, SocketExceptionArgs args);
        public event   SocketExceptionHandler SocketException;

        private void RaiseSocketExceptionEvent(int errorCode, string errorMessage, string exceptionType)
        {
            if (SocketException != null)
            {
                SocketExceptionArgs args = new SocketExceptionArgs(errorCode, errorMessage, exceptionType);
                SocketException(this, args);
            }
        }

        #endregion

        /// <summary>
        /// Converts buffer to ASCII string
        /// </summary>
        /// <param name="length">buffer length</param>
        /// <returns>ASCII string message converted from a byte array</returns>
        public string GetBufferedMessage(int length)
        {
            return MessageFromBuffer(_dataBuffer, length);
        }

        /// <summary>
        /// Sends message to socket on another end asynchronously
        /// </summary>
        /// <param name="message">message to send</param>
        /// <param name="length">length of message to send</param>
        public bool Send(byte[] message, int length)
        {
            // Returns false without sending when not connected, when length is zero or negative,
            // or when message is empty. A null message throws here.
            if (!_innerSocket.Connected || length <= 0 || message.Length == 0) return false;
            
            this.RaiseBeginSendEvent(this);
            // The state object is a clone sharing this socket and buffer. The callback is bound to
            // this instance, so its events reach this instance's subscribers.
            _innerSocket.BeginSend(message, 0, length, SocketFlags.None, new AsyncCallback(this.AsyncSendCallback), this.Clone());
            return true;
        }

        /// <summary>
        /// Sends message to socket on another end
        /// </summary>
        /// <param name="message">ASCII string</param>
        public bool Send(string message)
        {
            // message.Length counts chars. ASCII encoding gives one byte per char, with non-ASCII
            // chars sent as '?', so the byte count matches.
            return Send(MessageToBuffer(message), message.Length);
        }

        /// <summary>
        /// Closes socket
        /// </summary>
        public void Close()
        {
            if (_innerSocket.Connected)
            {
                // Raised before Shutdown so handlers still see a connected socket.
                RaiseSocketDisconnectEvent(this);               // client is about to disconnect

                _innerSocket.Shutdown(SocketShutdown.Both);     // normal socket disconnection procedure
            }
            // Runs even when not connected, so the handle is released in every case.
            _innerSocket.Close();
        }

        #region AsyncCallback

        public void AsyncSendCallback(IAsyncResult ar)
        {
            BasicTcpSocket basicClient = (BasicTcpSocket)ar.AsyncState;
            try
            {
                // Returns without raising EndSend or SocketException when the socket is gone or
                // disconnected.
                if (basicClient._innerSocket == null || !basicClient.Connected)
                    return;

                basicClient._innerSocket.EndSend(ar);
            }
            catch (Exception e)
            {
                // -1 because a general exception carries no socket error code.
                RaiseSocketExceptionEvent(-1, e.Message, e.GetType().FullName);
                return;
            }

            RaiseEndSendEvent(basicClient);
        }

        /// <summary>
        /// Wait for message
        /// </summary>
        private void DataReceive(IAsyncResult asyn)
        {
            BasicTcpSocket basicClient = asyn.AsyncState as BasicTcpSocket;

            try
            {
                // EndReceive returns 0 when the peer has closed the connection gracefully.
                int bytesReceived = basicClient._innerSocket.EndReceive(asyn);

                if (bytesReceived > 0)                                                          // the message is in the buffer
                {
                    // The next receive is armed only after handlers return, and it reuses the same
                    // array. Handlers that keep data must copy it before returning.
                    RaiseSocketMessageAvailableEvent(basicClient, basicClient.DataBuffer, bytesReceived);
                    BeginWait(basicClient);
                }
                else                                                                            // empty message => disconnect
                    RaiseSocketDisconnectEvent(basicClient);
            }
            catch (ObjectDisposedException)                                                     // occurs when server closes sockets while they are still running
            {

                // A pending receive completes this way after Close.
                RaiseSocketDisconnectEvent(basicClient);
            }
            catch (SocketException socketException)
            {
                // A reset by the peer counts as a disconnect. Any other socket error goes to
                // SocketException and stops the receive loop.
                if (socketException.ErrorCode == ErrorCode.ConnectionReset)
                    RaiseSocketDisconnectEvent(basicClient);
                else
                    RaiseSocketExceptionEvent(socketException.ErrorCode, socketException.Message, socketException.GetType().FullName);
            }
        }

        #endregion

        private void BeginWait(BasicTcpSocket socket)
        {
            // Bound to this instance rather than the clone, because the clone has no event
            // subscribers.
            socket._innerSocket.BeginReceive(socket._dataBuffer, 0, socket._dataBuffer.Length, SocketFlags.None, new AsyncCallback(this.DataReceive), socket.Clone());
        }

        internal void BeginWait()
        {
            // Starts the receive loop. Each non-empty completion re-arms it, until zero bytes
            // arrive or an error occurs.
            _innerSocket.BeginReceive(_dataBuffer, 0, _dataBuffer.Length, SocketFlags.None, new AsyncCallback(this.DataReceive), this.Clone());
        }

        #region Message conversion

        /// <summary>
        /// Converts receive buffer to string
        /// </summary>
        /// <param name="buffer">buffer to convert</param>
        /// <param name="length">length of the buffer to convert</param>
        /// <returns>ASCII string message</returns>
        public static string MessageFromBuffer(byte[] buffer, int length)
        {
            // length must not exceed buffer.Length. Bytes above 0x7F decode as '?'.
            return Encoding.ASCII.GetString(buffer, 0, length);
        }

        /// <summary>
        /// Converts string to buffer (byte array)
        /// </summary>
        /// <param name="message">string to convert</param>
        /// <returns>buffer with the message</returns>
        public static byte[] MessageToBuffer(string message)
        {
            return Encoding.ASCII.GetBytes(message);
        }

        /// <summary>
        /// Clones the object for non-blocking heavy-background operations
        /// </summary>
        /// <returns>a copy of the current object</returns>
        public BasicTcpSocket Clone()
        {
            // Shares the socket and buffer, not copies of them, and carries no event subscribers.
            BasicTcpSocket newBasicClient = new BasicTcpSocket(_innerSocket);
            newBasicClient._dataBuffer = this._dataBuffer;

            return newBasicClient;
        }

        #endregion
    }
}
