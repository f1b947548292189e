using System;
using System.Runtime.Serialization;
using System.Threading;

namespace IPCLibSupport.IPCMessageTypes
{
    /// <summary>
    /// The message types of the IPC service. The data contract name, namespace and member values
    /// are the ones the client's service reference (IPCClientLib) sends on the wire.
    /// </summary>
    [DataContract(Name = "IPCMessageTypes.IPCMessageType", Namespace = "http://schemas.datacontract.org/2004/07/IPCLibSupport")]
    public enum IPCMessageType : int
    {
        [EnumMember(Value = "MessageType_OnDemandJob")]
        OnDemandIPC = 0,

        [EnumMember(Value = "MessageType_LogToNet")]
        LogToNetIPC = 1,

        [EnumMember(Value = "MessageType_MaxIPCMessageType")]
        MaxIPCMessageType = 2,
    }
}

namespace IPCLibSupport
{
    /// <summary>
    /// An IAsyncResult that is already complete when it is made; it carries the operation's result.
    /// </summary>
    public class CompletedAsyncResult<T> : IAsyncResult
    {
        private readonly T data;
        private ManualResetEvent waitHandle;

        public CompletedAsyncResult(T data)
        {
            this.data = data;
        }

        public T Data
        {
            get { return data; }
        }

        public object AsyncState
        {
            get { return null; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return waitHandle ?? (waitHandle = new ManualResetEvent(true)); }
        }

        public bool CompletedSynchronously
        {
            get { return true; }
        }

        public bool IsCompleted
        {
            get { return true; }
        }
    }
}
