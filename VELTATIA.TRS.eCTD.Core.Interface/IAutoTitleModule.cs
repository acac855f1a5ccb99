/*
 * Declares disposable helpers for leaf titles that parallel the rename helpers. They build a title
 * from new and old values, substitute variables, run an occupancy check, title-case a word, apply
 * a new title to a leaf and read a guideline name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.XPath;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface IAutoTitleModule : IDisposable
    {
        string GenerateProperName(ILeafObject leaf, string newTitle, string oldTitle);
        string ReplaceVariable(ILeafObject leafObject, string name);
        string CheckNameOccupied(ILeafObject leafObj, string newName, ArrayList leaves, ref IList<long> invalidLeaf);
        String ToTitleCase(String word);
        void ChangeTitle(ILeafObject leaf, string newName);
        string GetGuidelineName(ILeafObject leaf);
    }
}
