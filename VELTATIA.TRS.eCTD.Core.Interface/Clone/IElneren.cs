/*
 * Describes a clonable ELNEREN wrapper around the common ELNEREN handle, tied to a clone leaf and
 * to clone settings. It copies or consolidates into a target submission, or converts into a node
 * extension. It can also create new ELNEREN objects in a folder with a given operation and sort
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.Clone.IConfigurationSettings;
using IElneren = VELTATIA.TRS.eCTD.Core.Interface.Clone.IElneren;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Clone.ILeaf;
using ISubmission = VELTATIA.TRS.eCTD.Core.Interface.Clone.ISubmission;

namespace VELTATIA.TRS.eCTD.Core.Interface.Clone
{
    public interface IElneren
    {
        IConfigurationSettings ConfigurationSettings { get; set; }
        VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElneren Handle { get; }
        /// <summary>
        /// offsetSortOrderDic is passed by ref with long keys and double values, so sort-order
        /// offsets recorded in one call carry over to later calls that share the same dictionary.
        /// </summary>
        IElneren CopyTo(ISubmission submission, bool incrementalClone, ISequenceNumber sourceSequenceNumber, ref Dictionary<long, double> offsetSortOrderDic);
        /// <summary>
        /// consolidatedLeafs is passed by ref as a Hashtable and a Hashtable is returned, so
        /// consolidation state can build up across calls.
        /// </summary>
        Hashtable ConsolidateTo(ISubmission submission, ref Hashtable consolidatedLeafs, ref Dictionary<long, double> offsetSortOrderDic);
        bool ConsolidateToNodeExtension(ISubmission submission, ref Hashtable consolidatedLeafs, ref Dictionary<long, double> offsetSortOrderDic);
        /// <summary>
        /// sortOrder defaults to -1 when the caller omits it.
        /// </summary>
        IElneren CreateElneren(ISubmission submission, IFolderObject folder, Operation operation, double sortOrder = -1);
        IElneren CreateElneren(ILeaf leaf);
        ILeaf Leaf { get; }
        bool IsEligibleToClone();
        double GetMaxSortOrder(IFolderObject folder);
        bool CopyToNodeExtenstion(ISubmission submission, ref Dictionary<long, double> offsetSortOrderDic);
        bool ConvertToNodeExtension(ISubmission submission, IFolderObject folder);
    }
}
