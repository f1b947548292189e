namespace IPCClientLib.IPCServiceReference {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="IPCMessageTypes.IPCMessageType", Namespace="http://schemas.datacontract.org/2004/07/IPCLibSupport")]
    public enum IPCMessageTypesIPCMessageType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MessageType_OnDemandJob = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MessageType_LogToNet = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MessageType_MaxIPCMessageType = 2,
    }
}

namespace IPCClientLib.IPCServiceReference {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://TelroLin.ObnoTra.IPC", ConfigurationName="IPCServiceReference.IIPCServerService")]
    public interface IIPCServerService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://TelroLin.ObnoTra.IPC/IIPCServerService/IPCSend", ReplyAction="http://TelroLin.ObnoTra.IPC/IIPCServerService/IPCSendResponse")]
        string[] IPCSend(IPCClientLib.IPCServiceReference.IPCMessageTypesIPCMessageType msgType, string someText, int timeoutMs);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://TelroLin.ObnoTra.IPC/IIPCServerService/IPCSend", ReplyAction="http://TelroLin.ObnoTra.IPC/IIPCServerService/IPCSendResponse")]
        System.IAsyncResult BeginIPCSend(IPCClientLib.IPCServiceReference.IPCMessageTypesIPCMessageType msgType, string someText, int timeoutMs, System.AsyncCallback callback, object asyncState);
        
        string[] EndIPCSend(System.IAsyncResult result);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class IPCSendCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public IPCSendCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string[])(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IIPCServerServiceChannel : IIPCServerService, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class IPCServerServiceClient : System.ServiceModel.ClientBase<IIPCServerService>, IIPCServerService {
        
        private BeginOperationDelegate onBeginIPCSendDelegate;
        
        private EndOperationDelegate onEndIPCSendDelegate;
        
        private System.Threading.SendOrPostCallback onIPCSendCompletedDelegate;
        
        public IIPCServerService SetOpTimeout(TimeSpan timeout)
        {
            ((System.ServiceModel.IContextChannel)this.Channel).OperationTimeout = timeout;
            return this;
        }

        public IPCServerServiceClient() {
        }
        
        public IPCServerServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public IPCServerServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public IPCServerServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public IPCServerServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public event System.EventHandler<IPCSendCompletedEventArgs> IPCSendCompleted;
        
        public string[] IPCSend(IPCClientLib.IPCServiceReference.IPCMessageTypesIPCMessageType msgType, string someText, int timeoutMs) {
            return base.Channel.IPCSend(msgType, someText, timeoutMs);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginIPCSend(IPCClientLib.IPCServiceReference.IPCMessageTypesIPCMessageType msgType, string someText, int timeoutMs, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginIPCSend(msgType, someText, timeoutMs, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string[] EndIPCSend(System.IAsyncResult result) {
            return base.Channel.EndIPCSend(result);
        }
        
        private System.IAsyncResult OnBeginIPCSend(object[] inValues, System.AsyncCallback callback, object asyncState) {
            IPCClientLib.IPCServiceReference.IPCMessageTypesIPCMessageType msgType = ((IPCClientLib.IPCServiceReference.IPCMessageTypesIPCMessageType)(inValues[0]));
            string someText = ((string)(inValues[1]));
            int timeoutMs = ((int)(inValues[2]));
            return this.BeginIPCSend(msgType, someText, timeoutMs, callback, asyncState);
        }
        
        private object[] OnEndIPCSend(System.IAsyncResult result) {
            string[] retVal = this.EndIPCSend(result);
            return new object[] {
                    retVal};
        }
        
        private void OnIPCSendCompleted(object state) {
            if ((this.IPCSendCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.IPCSendCompleted(this, new IPCSendCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void IPCSendAsync(IPCClientLib.IPCServiceReference.IPCMessageTypesIPCMessageType msgType, string someText, int timeoutMs) {
            this.IPCSendAsync(msgType, someText, timeoutMs, null);
        }
        
        public void IPCSendAsync(IPCClientLib.IPCServiceReference.IPCMessageTypesIPCMessageType msgType, string someText, int timeoutMs, object userState) {
            if ((this.onBeginIPCSendDelegate == null)) {
                this.onBeginIPCSendDelegate = new BeginOperationDelegate(this.OnBeginIPCSend);
            }
            if ((this.onEndIPCSendDelegate == null)) {
                this.onEndIPCSendDelegate = new EndOperationDelegate(this.OnEndIPCSend);
            }
            if ((this.onIPCSendCompletedDelegate == null)) {
                this.onIPCSendCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnIPCSendCompleted);
            }
            base.InvokeAsync(this.onBeginIPCSendDelegate, new object[] {
                        msgType,
                        someText,
                        timeoutMs}, this.onEndIPCSendDelegate, this.onIPCSendCompletedDelegate, userState);
        }
    }
}
