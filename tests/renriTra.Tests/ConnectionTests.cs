/*
 * Tests Connection over a real loopback TCP pair. Each test starts a TcpListener on a port the OS
 * picks, connects a TcpClient to it and wraps the accepted socket in a Connection. StartReceive
 * attaches a Protocol, and the recording subclass notes HandleConnected, each byte passed to
 * OnRxChar, and Dispose. The first test checks byte order across split writes, the BytesReceived
 * total, Send with a length, and closing. The second checks that a peer close raises Error exactly
 * once.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using renriTra.Comm;
using Xunit;

namespace renriTra.Tests
{
    public class ConnectionTests
    {
        /// <summary>
        /// Keeps bytes in arrival order and sets AllReceived when the count reaches Expected. With
        /// Expected left at 0 the event is never set, because the count is already 1 after the
        /// first Add.
        /// </summary>
        private class RecordingProtocol : Protocol
        {
            public readonly List<byte> Received = new List<byte>();
            public readonly ManualResetEventSlim AllReceived = new ManualResetEventSlim();
            public int Expected;
            public bool Connected;
            public bool Disposed;

            public override void HandleConnected() { Connected = true; }

            public override void OnRxChar(byte byChar)
            {
                Received.Add(byChar);
                if (Received.Count == Expected)
                    AllReceived.Set();
            }

            public override void Dispose() { Disposed = true; }
        }

        [Fact]
        public void BytesFromThePeerReachTheProtocolInOrderAndSendReachesThePeer()
        {
            // Port 0 lets the OS choose a free port, which the connect reads back from
            // LocalEndpoint.
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            try
            {
                using (TcpClient oClient = new TcpClient(AddressFamily.InterNetwork))
                {
                    oClient.Connect(IPAddress.Loopback, ((IPEndPoint)oListener.LocalEndpoint).Port);
                    Socket oAccepted = oListener.AcceptSocket();
                    // A 4-byte buffer makes the ten bytes arrive over several receives.
                    Connection oConnection = new Connection(oAccepted, 4);
                    int nCounted = 0;
                    // The count is summed with Interlocked.Add because receives are awaited
                    // through an event, not on this thread. The total must be 10 however the
                    // 4-byte buffer splits the data.
                    oConnection.BytesReceived += (s, e) => Interlocked.Add(ref nCounted, e.Count);
                    RecordingProtocol oProtocol = new RecordingProtocol { Expected = 10 };

                    oConnection.StartReceive(oProtocol);
                    Assert.True(oProtocol.Connected);
                    // The connection's text form is expected to be the client's local endpoint,
                    // which is the remote end of the accepted socket.
                    Assert.Equal(oClient.Client.LocalEndPoint.ToString(), oConnection.ToString());

                    byte[] aSent = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 255 };
                    NetworkStream oStream = oClient.GetStream();
                    // Two writes of five bytes with a pause between them make the data arrive in
                    // separate segments, so several 4-byte receives must be stitched together in
                    // order.
                    oStream.Write(aSent, 0, 5);
                    oStream.Flush();
                    Thread.Sleep(50);
                    oStream.Write(aSent, 5, 5);
                    // The 5-second wait makes a lost byte fail the test instead of hanging it.
                    Assert.True(oProtocol.AllReceived.Wait(5000));
                    Assert.Equal(aSent, oProtocol.Received);
                    Assert.Equal(10, nCounted);

                    // The length argument limits the send to the first two bytes, so the peer
                    // reads exactly 2 into its 8-byte buffer.
                    oConnection.Send(new byte[] { 42, 43, 44 }, 2);
                    byte[] aReply = new byte[8];
                    oStream.ReadTimeout = 5000;
                    Assert.Equal(2, oStream.Read(aReply, 0, aReply.Length));
                    Assert.Equal(new byte[] { 42, 43 }, new[] { aReply[0], aReply[1] });

                    // Disposing the connection must dispose the attached protocol and close the
                    // socket; the peer's next Read then returns 0.
                    oConnection.Dispose();
                    Assert.True(oProtocol.Disposed);
                    // The peer sees the connection closed.
                    Assert.Equal(0, oStream.Read(aReply, 0, aReply.Length));
                }
            }
            finally
            {
                oListener.Stop();
            }
        }

        [Fact]
        public void PeerClosingItsSideEndsTheLoopWithAnError()
        {
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            try
            {
                TcpClient oClient = new TcpClient(AddressFamily.InterNetwork);
                oClient.Connect(IPAddress.Loopback, ((IPEndPoint)oListener.LocalEndpoint).Port);
                Connection oConnection = new Connection(oListener.AcceptSocket());
                List<string> aErrors = new List<string>();
                ManualResetEventSlim oErrored = new ManualResetEventSlim();
                // The handler locks the list because it runs on the receive side while the test
                // thread later reads it.
                oConnection.Error += (s, e) => { lock (aErrors) aErrors.Add(e.Message); oErrored.Set(); };
                oConnection.StartReceive(new RecordingProtocol());

                // Closing the client ends the stream the receive loop is reading, which is
                // reported through Error.
                oClient.Close();
                Assert.True(oErrored.Wait(5000));
                // The pause gives a second Error time to arrive before Assert.Single requires
                // exactly one.
                Thread.Sleep(100);
                lock (aErrors)
                    Assert.Single(aErrors);
                oConnection.Dispose();
            }
            finally
            {
                oListener.Stop();
            }
        }
    }
}
