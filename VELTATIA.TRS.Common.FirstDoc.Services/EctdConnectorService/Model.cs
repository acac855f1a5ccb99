namespace VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService {
    using System.Xml.Serialization;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.fdk-vendor.example/fdk/common")]
    public class FdkServiceValueObject : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string classNameField;
        
        private FdkServiceProperty[] propertiesField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string className {
            get {
                return this.classNameField;
            }
            set {
                this.classNameField = value;
                this.RaisePropertyChanged("className");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("properties", IsNullable=true, Order=1)]
        public FdkServiceProperty[] properties {
            get {
                return this.propertiesField;
            }
            set {
                this.propertiesField = value;
                this.RaisePropertyChanged("properties");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.fdk-vendor.example/fdk/common")]
    public class FdkServiceProperty : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string nameField;
        
        private FdkDataType dataTypeField;
        
        private string dateFormatField;
        
        private string[] valuesField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
                this.RaisePropertyChanged("name");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public FdkDataType dataType {
            get {
                return this.dataTypeField;
            }
            set {
                this.dataTypeField = value;
                this.RaisePropertyChanged("dataType");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string dateFormat {
            get {
                return this.dateFormatField;
            }
            set {
                this.dateFormatField = value;
                this.RaisePropertyChanged("dateFormat");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("values", IsNullable=true, Order=3)]
        public string[] values {
            get {
                return this.valuesField;
            }
            set {
                this.valuesField = value;
                this.RaisePropertyChanged("values");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.fdk-vendor.example/fdk/common")]
    public class FdkProductRegulatoryApplicationData : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string marketField;
        
        private string healthAuthorityField;
        
        private string applicationTypeField;
        
        private string applicationNumberField;
        
        private string applicationNumberCodeField;
        
        private string applicationDescriptionField;
        
        private FdkParam[] paramsField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string market {
            get {
                return this.marketField;
            }
            set {
                this.marketField = value;
                this.RaisePropertyChanged("market");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string healthAuthority {
            get {
                return this.healthAuthorityField;
            }
            set {
                this.healthAuthorityField = value;
                this.RaisePropertyChanged("healthAuthority");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string applicationType {
            get {
                return this.applicationTypeField;
            }
            set {
                this.applicationTypeField = value;
                this.RaisePropertyChanged("applicationType");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string applicationNumber {
            get {
                return this.applicationNumberField;
            }
            set {
                this.applicationNumberField = value;
                this.RaisePropertyChanged("applicationNumber");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string applicationNumberCode {
            get {
                return this.applicationNumberCodeField;
            }
            set {
                this.applicationNumberCodeField = value;
                this.RaisePropertyChanged("applicationNumberCode");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string applicationDescription {
            get {
                return this.applicationDescriptionField;
            }
            set {
                this.applicationDescriptionField = value;
                this.RaisePropertyChanged("applicationDescription");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("params", IsNullable=true, Order=6)]
        public FdkParam[] @params {
            get {
                return this.paramsField;
            }
            set {
                this.paramsField = value;
                this.RaisePropertyChanged("params");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.fdk-vendor.example/fdk/common")]
    public class FdkParam : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string nameField;
        
        private string valueField;
        
        private FdkServiceValueObject[] valueObjectsField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
                this.RaisePropertyChanged("name");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
                this.RaisePropertyChanged("value");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("valueObjects", IsNullable=true, Order=2)]
        public FdkServiceValueObject[] valueObjects {
            get {
                return this.valueObjectsField;
            }
            set {
                this.valueObjectsField = value;
                this.RaisePropertyChanged("valueObjects");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.fdk-vendor.example/fdk/common")]
    public class FdkProductRegulatoryData : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string statusField;
        
        private FdkProductRegulatoryApplicationData[] applicationDataField;
        
        private FdkParam[] paramsField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
                this.RaisePropertyChanged("status");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("applicationData", IsNullable=true, Order=1)]
        public FdkProductRegulatoryApplicationData[] applicationData {
            get {
                return this.applicationDataField;
            }
            set {
                this.applicationDataField = value;
                this.RaisePropertyChanged("applicationData");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("params", IsNullable=true, Order=2)]
        public FdkParam[] @params {
            get {
                return this.paramsField;
            }
            set {
                this.paramsField = value;
                this.RaisePropertyChanged("params");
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
