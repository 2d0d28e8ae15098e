namespace ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication.InstalledUpdatesReference {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="InstalledUpdates", Namespace="http://schemas.datacontract.org/2004/07/InstalledUpdatesServiceLibr" +
        "ary")]
    [System.SerializableAttribute()]
    public partial class InstalledUpdates : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication.InstalledUpdatesReference.Clients ClientsField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication.InstalledUpdatesReference.Clients Clients {
            get {
                return this.ClientsField;
            }
            set {
                if ((object.ReferenceEquals(this.ClientsField, value) != true)) {
                    this.ClientsField = value;
                    this.RaisePropertyChanged("Clients");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.CollectionDataContractAttribute(Name="Clients", Namespace="http://schemas.datacontract.org/2004/07/InstalledUpdatesServiceLibr" +
        "ary", ItemName="Client")]
    [System.SerializableAttribute()]
    public class Clients : System.Collections.Generic.List<ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication.InstalledUpdatesReference.Client> {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Client", Namespace="http://schemas.datacontract.org/2004/07/InstalledUpdatesServiceLibr" +
        "ary")]
    [System.SerializableAttribute()]
    public partial class Client : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string IdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication.InstalledUpdatesReference.Integrations IntegrationsField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Id {
            get {
                return this.IdField;
            }
            set {
                if ((object.ReferenceEquals(this.IdField, value) != true)) {
                    this.IdField = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication.InstalledUpdatesReference.Integrations Integrations {
            get {
                return this.IntegrationsField;
            }
            set {
                if ((object.ReferenceEquals(this.IntegrationsField, value) != true)) {
                    this.IntegrationsField = value;
                    this.RaisePropertyChanged("Integrations");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.CollectionDataContractAttribute(Name="Integrations", Namespace="http://schemas.datacontract.org/2004/07/InstalledUpdatesServiceLibr" +
        "ary", ItemName="Integration")]
    [System.SerializableAttribute()]
    public class Integrations : System.Collections.Generic.List<ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication.InstalledUpdatesReference.Integration> {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Integration", Namespace="http://schemas.datacontract.org/2004/07/InstalledUpdatesServiceLibr" +
        "ary")]
    [System.SerializableAttribute()]
    public partial class Integration : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string IdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string VersionField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Id {
            get {
                return this.IdField;
            }
            set {
                if ((object.ReferenceEquals(this.IdField, value) != true)) {
                    this.IdField = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                if ((object.ReferenceEquals(this.NameField, value) != true)) {
                    this.NameField = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Version {
            get {
                return this.VersionField;
            }
            set {
                if ((object.ReferenceEquals(this.VersionField, value) != true)) {
                    this.VersionField = value;
                    this.RaisePropertyChanged("Version");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

namespace ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication.InstalledUpdatesReference {
    using System.Runtime.Serialization;
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="InstalledUpdatesReference.IInstalledUpdates")]
    public interface IInstalledUpdates {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstalledUpdates/GetInstalledUpdates", ReplyAction="http://tempuri.org/IInstalledUpdates/GetInstalledUpdatesResponse")]
        [System.ServiceModel.Web.WebGetAttribute(UriTemplate="/InstalledUpdates")]
        ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication.InstalledUpdatesReference.InstalledUpdates GetInstalledUpdates();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstalledUpdates/PutInstalledUpdate", ReplyAction="http://tempuri.org/IInstalledUpdates/PutInstalledUpdateResponse")]
        [System.ServiceModel.Web.WebInvokeAttribute(Method="PUT", BodyStyle=System.ServiceModel.Web.WebMessageBodyStyle.Bare, RequestFormat=System.ServiceModel.Web.WebMessageFormat.Xml, UriTemplate="/InstalledUpdates/{clientId}/{integrationId}")]
        void PutInstalledUpdate(string clientId, string integrationId, ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication.InstalledUpdatesReference.Integration update);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstalledUpdates/DeleteInstalledUpdate", ReplyAction="http://tempuri.org/IInstalledUpdates/DeleteInstalledUpdateResponse")]
        [System.ServiceModel.Web.WebInvokeAttribute(Method="DELETE", UriTemplate="/InstalledUpdates/{clientId}/{integrationId}")]
        void DeleteInstalledUpdate(string clientId, string integrationId);
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class InstalledUpdatesClient : System.ServiceModel.ClientBase<ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication.InstalledUpdatesReference.IInstalledUpdates>, ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication.InstalledUpdatesReference.IInstalledUpdates {
        
        /// <remarks/>
        public InstalledUpdatesClient() {
        }
        
        /// <remarks/>
        public InstalledUpdatesClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <remarks/>
        public InstalledUpdatesClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public InstalledUpdatesClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public InstalledUpdatesClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <remarks/>
        public ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication.InstalledUpdatesReference.InstalledUpdates GetInstalledUpdates() {
            return base.Channel.GetInstalledUpdates();
        }
        
        /// <remarks/>
        public void PutInstalledUpdate(string clientId, string integrationId, ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication.InstalledUpdatesReference.Integration update) {
            base.Channel.PutInstalledUpdate(clientId, integrationId, update);
        }
        
        /// <remarks/>
        public void DeleteInstalledUpdate(string clientId, string integrationId) {
            base.Channel.DeleteInstalledUpdate(clientId, integrationId);
        }
    }
}
