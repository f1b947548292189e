/*
 * WCF service contract whose single asynchronous operation takes a message type, text and timeout,
 * and yields a string collection.
 */
using System;
using System.ServiceModel;
using System.Collections.ObjectModel;

using IPCLibSupport;
using IPCLibSupport.IPCMessageTypes;


namespace IPCServerLib
{
    /// <summary>
    /// On-demand Service Contract
    /// </summary>
    [ServiceContract(Namespace = "http://TelroLin.ObnoTra.IPC")]
    public interface IIPCServerService
    {
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginIPCSend(IPCMessageType msgType, string someText, int timeoutMs, AsyncCallback callback, Object state);
        /// <summary>
        /// Completes the operation started by BeginIPCSend, given the IAsyncResult it returned.
        /// </summary>
        Collection<String> EndIPCSend(IAsyncResult asyncresult);
    }
}
