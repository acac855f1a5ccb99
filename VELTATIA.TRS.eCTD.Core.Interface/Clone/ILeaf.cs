/*
 * Extends the agent leaf with cloning operations. It finds the target folder, copies or
 * consolidates into a clone submission, creates leaves with a given operation, clones the file
 * into a document type, copies comments, sets a reference to another leaf and saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Vlm;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Clone.ILeaf;
using ISubmission = VELTATIA.TRS.eCTD.Core.Interface.Clone.ISubmission;

namespace VELTATIA.TRS.eCTD.Core.Interface.Clone
{
    public interface ILeaf : VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf
    {
        IFolderObject GetFolder(ISubmission submission, ref Dictionary<long, double> offsetSortOrderDic);
        /// <summary>
        /// The optional isUpdateHref and languageCodes, which default to false and null, also
        /// appear on CopyTo and CreateLeaf. offsetSortOrderDic and consolidatedLeafs are shared by
        /// ref, as in IElneren.
        /// </summary>
        Hashtable ConsolidateTo(ISubmission submission, ref Hashtable consolidatedLeafs, ref Dictionary<long, double> offsetSortOrderDic, bool isUpdateHref = false, Dictionary<string, string> languageCodes=null);
        ILeaf CopyTo(ISubmission submission, ref Dictionary<long, double> offsetSortOrderDic, bool isUpdateHref = false, Dictionary<string, string> languageCodes = null);
        ILeaf CreateLeaf(ISubmission submission, IFolderObject folder, Operation operation, bool isUpdateHref = false, Dictionary<string, string> languageCodes=null);
        bool IsEligibleToClone();
        double GetMaxSortOrder(IFolderObject folder);
        /// <summary>
        /// There are two overloads: one for the regional LeafObject class and one for the
        /// ILeafObject interface.
        /// </summary>
        bool IsStandaloneLeaf(Common.Region.Core.Base.Logic.LeafObject leaf, ISubmission submission);
        bool IsStandaloneLeaf(ILeafObject leaf, ISubmission submission);
        void CopyCommentsTo(ILeafObject target);
        void CloneFile(ILeaf target, DocumentType targetDocumentType);
        void Save();
        void SetReference(VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf target);
    }
}
