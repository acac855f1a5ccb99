namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.fdk-vendor.example/fdk/common")]
    public partial class FdkContentData {
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string objectId { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string extension { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string mimeType { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string format { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public bool isRendition { get; set; }
    }
}
