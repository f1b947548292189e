namespace DDSClientServices.com.obnotra.www {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class CYDARIAServerConfigurationForClientV2 {
        
        private int portField;
        
        private string iPAddressField;
        
        private string groupNameField;
        
        private string configurationNameField;
        
        private string sNSField;
        
        /// <remarks/>
        public int Port {
            get {
                return this.portField;
            }
            set {
                this.portField = value;
            }
        }
        
        /// <remarks/>
        public string IPAddress {
            get {
                return this.iPAddressField;
            }
            set {
                this.iPAddressField = value;
            }
        }
        
        /// <remarks/>
        public string GroupName {
            get {
                return this.groupNameField;
            }
            set {
                this.groupNameField = value;
            }
        }
        
        /// <remarks/>
        public string ConfigurationName {
            get {
                return this.configurationNameField;
            }
            set {
                this.configurationNameField = value;
            }
        }
        
        /// <remarks/>
        public string SNS {
            get {
                return this.sNSField;
            }
            set {
                this.sNSField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class CYDARIAServerConfigurationForClient {
        
        private int portField;
        
        private string iPAddressField;
        
        private string groupNameField;

        private string configurationNameField;

        /// <remarks/>
        public int Port {
            get {
                return this.portField;
            }
            set {
                this.portField = value;
            }
        }
        
        /// <remarks/>
        public string IPAddress {
            get {
                return this.iPAddressField;
            }
            set {
                this.iPAddressField = value;
            }
        }
        
        /// <remarks/>
        public string GroupName {
            get {
                return this.groupNameField;
            }
            set {
                this.groupNameField = value;
            }
        }
        
        /// <remarks/>
        public string ConfigurationName {
            get {
                return this.configurationNameField;
            }
            set {
                this.configurationNameField = value;
            }
        }

    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void GetCYDARIAServerConfigurationForClientArray5CompletedEventHandler(object sender, GetCYDARIAServerConfigurationForClientArray5CompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetCYDARIAServerConfigurationForClientArray5CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetCYDARIAServerConfigurationForClientArray5CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public CYDARIAServerConfigurationForClientV2[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((CYDARIAServerConfigurationForClientV2[])(this.results[0]));
            }
        }
    }

    /// <remarks/>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
        public delegate void GetCYDARIAServerConfigurationForClientArray41CompletedEventHandler(object sender, GetCYDARIAServerConfigurationForClientArray41CompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetCYDARIAServerConfigurationForClientArray41CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetCYDARIAServerConfigurationForClientArray41CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public CYDARIAServerConfigurationForClient[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((CYDARIAServerConfigurationForClient[])(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void GetCYDARIAServerConfigurationForClientArray40CompletedEventHandler(object sender, GetCYDARIAServerConfigurationForClientArray40CompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetCYDARIAServerConfigurationForClientArray40CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal GetCYDARIAServerConfigurationForClientArray40CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public CYDARIAServerConfigurationForClient[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((CYDARIAServerConfigurationForClient[])(this.results[0]));
            }
        }
    }

    /// <remarks/>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Web.Services.WebServiceBindingAttribute(Name="WebServiceClientOperationsSoap", Namespace="http://tempuri.org/")]
        public partial class WebServiceClientOperations : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetCYDARIAServerConfigurationForClientArray5OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetCYDARIAServerConfigurationForClientArray41OperationCompleted;

        private System.Threading.SendOrPostCallback GetCYDARIAServerConfigurationForClientArray40OperationCompleted;

        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public WebServiceClientOperations() {
            this.Url = global::DDSClientServices.Properties.Settings.Default.DDSClientServices_com_obnotra_www_WebServiceClientOperations;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        /// <remarks/>
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event GetCYDARIAServerConfigurationForClientArray5CompletedEventHandler GetCYDARIAServerConfigurationForClientArray5Completed;
        
        /// <remarks/>
        public event GetCYDARIAServerConfigurationForClientArray41CompletedEventHandler GetCYDARIAServerConfigurationForClientArray41Completed;

        /// <remarks/>
        public event GetCYDARIAServerConfigurationForClientArray40CompletedEventHandler GetCYDARIAServerConfigurationForClientArray40Completed;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetCYDARIAServerConfigurationForClientArray5", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public CYDARIAServerConfigurationForClientV2[] GetCYDARIAServerConfigurationForClientArray5(string ProductKey, string CNS, string MachineName, string clientType) {
            object[] results = this.Invoke("GetCYDARIAServerConfigurationForClientArray5", new object[] {
                        ProductKey,
                        CNS,
                        MachineName,
                        clientType});
            return ((CYDARIAServerConfigurationForClientV2[])(results[0]));
        }
        
        /// <remarks/>
        public void GetCYDARIAServerConfigurationForClientArray5Async(string ProductKey, string CNS, string MachineName, string clientType) {
            this.GetCYDARIAServerConfigurationForClientArray5Async(ProductKey, CNS, MachineName, clientType, null);
        }

        /// <remarks/>

        public void GetCYDARIAServerConfigurationForClientArray5Async(string ProductKey, string CNS, string MachineName, string clientType, object userState)
        {
            if ((this.GetCYDARIAServerConfigurationForClientArray5OperationCompleted == null))
            {
                this.GetCYDARIAServerConfigurationForClientArray5OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetCYDARIAServerConfigurationForClientArray5OperationCompleted);
            }
            this.InvokeAsync("GetCYDARIAServerConfigurationForClientArray5", new object[] {
                        ProductKey,
                        CNS,
                        MachineName,
                        clientType}, this.GetCYDARIAServerConfigurationForClientArray5OperationCompleted, userState);
        }

        private void OnGetCYDARIAServerConfigurationForClientArray5OperationCompleted(object arg)
        {
            if ((this.GetCYDARIAServerConfigurationForClientArray5Completed != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetCYDARIAServerConfigurationForClientArray5Completed(this, new GetCYDARIAServerConfigurationForClientArray5CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetCYDARIAServerConfigurationForClientArray41", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public CYDARIAServerConfigurationForClient[] GetCYDARIAServerConfigurationForClientArray41(string ProductKey, string CNS, string MachineName, string clientType) {
            object[] results = this.Invoke("GetCYDARIAServerConfigurationForClientArray41", new object[] {
                        ProductKey,
                        CNS,
                        MachineName,
                        clientType});
            return ((CYDARIAServerConfigurationForClient[])(results[0]));
        }
        
        /// <remarks/>
        public void GetCYDARIAServerConfigurationForClientArray41Async(string ProductKey, string CNS, string MachineName, string clientType) {
            this.GetCYDARIAServerConfigurationForClientArray41Async(ProductKey, CNS, MachineName, clientType, null);
        }
        
        /// <remarks/>
        public void GetCYDARIAServerConfigurationForClientArray41Async(string ProductKey, string CNS, string MachineName, string clientType, object userState) {
            if ((this.GetCYDARIAServerConfigurationForClientArray41OperationCompleted == null)) {
                this.GetCYDARIAServerConfigurationForClientArray41OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetCYDARIAServerConfigurationForClientArray41OperationCompleted);
            }
            this.InvokeAsync("GetCYDARIAServerConfigurationForClientArray41", new object[] {
                        ProductKey,
                        CNS,
                        MachineName,
                        clientType}, this.GetCYDARIAServerConfigurationForClientArray41OperationCompleted, userState);
        }
        
        private void OnGetCYDARIAServerConfigurationForClientArray41OperationCompleted(object arg) {
            if ((this.GetCYDARIAServerConfigurationForClientArray41Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetCYDARIAServerConfigurationForClientArray41Completed(this, new GetCYDARIAServerConfigurationForClientArray41CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetCYDARIAServerConfigurationForClientArray40", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public CYDARIAServerConfigurationForClient[] GetCYDARIAServerConfigurationForClientArray40(string ProductKey, string CNS, string MachineName) {
            object[] results = this.Invoke("GetCYDARIAServerConfigurationForClientArray40", new object[] {
                        ProductKey,
                        CNS,
                        MachineName});
            return ((CYDARIAServerConfigurationForClient[])(results[0]));
        }

        /// <remarks/>
        public void GetCYDARIAServerConfigurationForClientArray40Async(string ProductKey, string CNS, string MachineName)
        {
            this.GetCYDARIAServerConfigurationForClientArray40Async(ProductKey, CNS, MachineName, null);
        }
        
        /// <remarks/>
        public void GetCYDARIAServerConfigurationForClientArray40Async(string ProductKey, string CNS, string MachineName, object userState) {
            if ((this.GetCYDARIAServerConfigurationForClientArray40OperationCompleted == null)) {
                this.GetCYDARIAServerConfigurationForClientArray40OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetCYDARIAServerConfigurationForClientArray40OperationCompleted);
            }
            this.InvokeAsync("GetCYDARIAServerConfigurationForClientArray40", new object[] {
                        ProductKey,
                        CNS,
                        MachineName}, this.GetCYDARIAServerConfigurationForClientArray40OperationCompleted, userState);
        }
        
        private void OnGetCYDARIAServerConfigurationForClientArray40OperationCompleted(object arg) {
            if ((this.GetCYDARIAServerConfigurationForClientArray40Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetCYDARIAServerConfigurationForClientArray40Completed(this, new DDSClientServices.com.obnotra.www.GetCYDARIAServerConfigurationForClientArray40CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {

                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {

                return true;
            }
            return false;
        }
    }
}
