/*
 * Wraps a connected socket. An asynchronous receive loop fills one buffer and feeds each received
 * byte, in order, to a Protocol, while Send writes synchronously. Socket errors, and the peer
 * closing its side, are reported through the Error event instead of being thrown.
 * ObjectDisposedException is swallowed, so a receive still pending when Dispose closes the socket
 * ends quietly. StartReceive attaches the protocol and starts the loop, and Dispose tears down the
 * protocol and then the socket.
 */
using System;
using System.Net.Sockets;
using System.Net;

namespace renriTra.Comm
{
    public class Connection : IDisposable
    {
        public class ErrorArgs : EventArgs
        {
            public readonly string Message;

            public ErrorArgs(string sMessage)
            {
                Message = sMessage;
            }
        }
        public event EventHandler<ErrorArgs> Error;
        protected virtual void OnError(ErrorArgs oArgs)
        {
            if (Error != null)
            {
                Error(this, oArgs);
            }
        }

        public class BytesReceivedArgs : EventArgs
        {
            public readonly int Count;
            public BytesReceivedArgs(int nCount)
            {
                Count = nCount;
            }
        }
        public event EventHandler<BytesReceivedArgs> BytesReceived;
        protected virtual void OnBytesReceived(BytesReceivedArgs oArgs)
        {
            if (BytesReceived != null)
            {
                BytesReceived(this, oArgs);
            }
        }

        public Connection(Socket soRemote) : this (soRemote, 1024) { }

        public Connection(Socket soRemote, int nBufferSize)
        {
            if (soRemote == null)
                throw new ArgumentNullException("soRemote");
            m_oSocket = soRemote;
            // The endpoint text is captured now so ToString keeps working after the socket is
            // closed, whereas RemoteEndPoint queries the live socket.
            m_sRemoteEndPoint = soRemote.RemoteEndPoint.ToString();
            // nBufferSize caps how many bytes one receive can deliver; the shorter constructor
            // uses 1024.
            m_aRxBuffer = new byte[nBufferSize];
        }

        public void StartReceive(Protocol oProtocol)
        {
            if (oProtocol == null)
                throw new ArgumentNullException("oProtocol");

            m_oProtocol = oProtocol;
            // Setup the receive callback
            try
            {
                m_oSocket.BeginReceive(m_aRxBuffer, 0, m_aRxBuffer.Length, SocketFlags.None, new AsyncCallback(Callback_Receive), null);
            }
            catch (SocketException ex)
            {
                OnError(new ErrorArgs(ex.Message));
            }
            catch (ObjectDisposedException) { }

            // HandleConnected runs even when posting the first receive failed and Error was
            // raised.
            oProtocol.HandleConnected();
        }

        /// <summary>
        /// BytesReceived is raised before the bytes reach the protocol. The next receive is posted
        /// only after the loop has read them, so the shared buffer is not overwritten while it is
        /// being read.
        /// </summary>
        private void Callback_Receive(IAsyncResult oResult)
        {
            try
            {
                int nCount = m_oSocket.EndReceive(oResult);
                if (nCount > 0)
                {
                    OnBytesReceived(new BytesReceivedArgs(nCount));
                    for (int n = 0; n < nCount; n++)
                    {
                        m_oProtocol.OnRxChar(m_aRxBuffer[n]);
                    }
                }
                else
                {
                    OnError(new ErrorArgs("Connection closed by peer"));
                    return;
                }
                // The loop keeps going until the peer closes its side or an exception ends it;
                // after that, no further receive is posted.
                m_oSocket.BeginReceive(m_aRxBuffer, 0, m_aRxBuffer.Length, SocketFlags.None, new AsyncCallback(Callback_Receive), null);
            }
            catch (SocketException ex)
            {
                OnError(new ErrorArgs(ex.Message));
            }
            catch (ObjectDisposedException) { }
        }

        public void Send(byte[] aData, int nLength)
        {
            try
            {
                m_oSocket.Send(aData, 0, nLength, SocketFlags.None);
            }
            catch (SocketException ex)
            {
                OnError(new ErrorArgs(ex.Message));
            }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// This flag is only stored; nothing in this class sets or reads it.
        /// </summary>
        public bool IsOnline
        {
            get { return m_bOnline; }
            set { m_bOnline = value; }
        }

        public void Send(byte[] aData)
        {
            Send(aData, aData.Length);
        }

        public Protocol Protocol { get { return m_oProtocol; } }
        public IPEndPoint RemoteEndPoint { get { return (IPEndPoint)m_oSocket.RemoteEndPoint; } }

        public override string ToString()
        {
            return m_sRemoteEndPoint;
        }

        public virtual void Dispose()
        {
            // Clearing Error first keeps failures during teardown from reaching handlers;
            // BytesReceived handlers stay attached.
            Error = null;

            if (m_oProtocol != null)
            {
                m_oProtocol.Dispose();
            }
            if (m_oSocket != null)
            {
                // Exceptions from Shutdown are ignored, so socket teardown never throws out of
                // Dispose; Close runs even when a socket already disconnected refuses Shutdown.
                try
                {
                    m_oSocket.Shutdown(SocketShutdown.Both);
                }
                catch { }
                m_oSocket.Close();
            }
        }

        private Socket m_oSocket;
        private byte[] m_aRxBuffer;
        private Protocol m_oProtocol;
        private bool m_bOnline;
        private string m_sRemoteEndPoint;
    }
}
