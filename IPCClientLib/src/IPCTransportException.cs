/*
 * Raised when a send finishes without a usable reply.
 */
using System;

namespace IPCClientLib
{
    internal class IPCTransportException: Exception
    {
        public IPCTransportException()
            : base(){}
    }
}
