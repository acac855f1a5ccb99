using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.DB.WCF.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.Clone.IConfigurationSettings;
using IElneren = VELTATIA.TRS.eCTD.Core.Interface.Clone.IElneren;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Clone.ILeaf;
using ISubmission = VELTATIA.TRS.eCTD.Core.Interface.Clone.ISubmission;

namespace VELTATIA.TRS.eCTD.Core.Interface.Clone
{
    using INodeGroup = VELTATIA.TRS.eCTD.Core.Interface.Agents.INodeGroup;

    public interface IElneren
    {
        IConfigurationSettings ConfigurationSettings { get; set; }
        VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElneren Handle { get; }
        IElneren CopyTo(ISubmission submission, bool incrementalClone, ISequenceNumber sourceSequenceNumber, ref Dictionary<long, double> offsetSortOrderDic);
        Hashtable ConsolidateTo(ISubmission submission, ref Hashtable consolidatedLeafs, ref Dictionary<long, double> offsetSortOrderDic);
        bool ConsolidateToNodeExtension(ISubmission submission, ref Hashtable consolidatedLeafs, ref Dictionary<long, double> offsetSortOrderDic);
        IElneren CreateElneren(ISubmission submission, IFolderObject folder, Operation operation, double sortOrder = -1);
        IElneren CreateElneren(ILeaf leaf);
        ILeaf Leaf { get; }
        bool IsEligibleToClone();
        double GetMaxSortOrder(IFolderObject folder);
        string StudyID { get; set; }
        INodeGroup NodeGroup { get; set; }
        ILeafObject StudyLeaf { get; set; }
    }
}
