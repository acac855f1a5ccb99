/*
 * Declares disposable helpers for renaming leaves. They check for PDF leaves that are not
 * references, build a name from a new and an old name, substitute variables in a name, and check a
 * name against other leaves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Common.Configuration.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface IAutoRenameModule : IDisposable
    {
        bool IsPdfAndNotReference(ILeafObject leaf);
        string GenerateProperName(ILeafObject leaf, string newName, string oldName);
        string ReplaceVariable(ILeafObject leafObject, string name);
        /// <summary>
        /// invalidLeaf is passed by ref, so an implementation may replace the caller's list
        /// reference as well as change its contents.
        /// </summary>
        string CheckNameOccupied(ILeafObject leafObj, string newName, global::System.Collections.ArrayList leaves, ref global::System.Collections.Generic.IList<long> invalidLeaf);
    }
}
