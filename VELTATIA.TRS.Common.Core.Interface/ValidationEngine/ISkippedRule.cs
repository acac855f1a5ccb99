/*
 * A rule name skipped under one profile, given by ProfileKey; GetSkippedRules lists those for a
 * profile key.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Core.Interface.ValidationEngine
{
    public interface ISkippedRule:IWCFObject<ValSkippedRule>,INamedObject
    {
        long ProfileKey { get; set; }
        string RuleName { get; set; }

        IList<ISkippedRule> GetSkippedRules(long profileKey);
    }
}
