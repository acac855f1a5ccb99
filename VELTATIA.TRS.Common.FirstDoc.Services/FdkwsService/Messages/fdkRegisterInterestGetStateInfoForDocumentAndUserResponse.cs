namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="fdkRegisterInterestGetStateInfoForDocumentAndUserResponse", IsWrapped=true)]
    public partial class fdkRegisterInterestGetStateInfoForDocumentAndUserResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public FdkRegisterInterestStateInfoForUser[] stateInfo;
    }
}
