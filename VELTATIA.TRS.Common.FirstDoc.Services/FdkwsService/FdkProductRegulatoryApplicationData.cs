namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.fdk-vendor.example/fdk/common")]
    public partial class FdkProductRegulatoryApplicationData {
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string market { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string healthAuthority { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string applicationType { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string applicationNumber { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string applicationNumberCode { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public string applicationDescription { get; set; }
    }
}
