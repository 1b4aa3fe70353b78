/*
 * The caller's side of a Connection. StartReceive attaches it and calls HandleConnected, the
 * receive loop hands it every received byte in order through OnRxChar, and the connection's
 * Dispose disposes it before the socket closes.
 */
using System;

namespace renriTra.Comm
{
    public abstract class Protocol : IDisposable
    {
        public abstract void HandleConnected();

        public abstract void OnRxChar(byte byChar);

        public virtual void Dispose()
        {
        }
    }
}
