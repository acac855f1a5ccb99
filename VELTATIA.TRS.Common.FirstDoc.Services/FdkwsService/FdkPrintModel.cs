namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.fdk-vendor.example/fdk/common")]
    public partial class FdkPrintModel {
    }
}
