/*
 * Output kinds numbered from 0 in declared order; Volume is 0 and thus the default, while None is
 * 9.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum OutputType
    {
        Volume,
        TabsOnly,
        Folder,
        Hybrid,
        Batch,
        Word,
        HybridOutput,
        Leveraged,
        VOICE,
        None,
        NEES,
        Print,
        Report,
        OneFilePerVolume,
        Plain_PDF,
        Global,
        ctd,
        PublishableDraft,
        FIRST_FILE
    }
}
