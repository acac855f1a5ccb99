using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum TrsProducts
    {
        Main,
        Ectd,
        eCTD,
        REVIEW,
        None,
        TRSeCTD,
        CsmTrs,
        REGION,
        ectd,
        VLM,
        ectdXpresso,
        // The job queue finds a job's options by DossierBuilder, Publishing, RapidRegistration and Autoxp: each is the
        // product whose name its options write as root, and the shared value's name stays the product's (the values stand).
        RapidRegistration = Validation,
        Validation = 15,
        AutoXP,
        Autoxp = AutoXP,
        AdministrationShell,
        Publisher,
        ISM,
        iSight,
        TrsStudio,
        TrsShell,
        TrsTranslate,
        Viewer,
        eCTDXPress,
        DossierBuilder = eCTDXPress,
        Regional,
        RPS,
        VELVOVOPublisher,
        Publishing = VELVOVOPublisher,
        SSO,
        Report,
        ViewerValidation,
        Global,
        ViewerVLM,
        QAGENT,
        Publication,
        Pub,
        NeeS,
        Vlm,
        Security,
        TradeSecret,
        VAL,
        PUBLISHER
    }
}
