/*
 * Declares one operation that edits a node extension given the selected submission, folder object
 * and node group. It also takes the dlg-prefixed title, folder name, parameter and subfolder flag,
 * plus a title-changed flag, and returns a bool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.Win.Interface;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    using INodeGroup = VELTATIA.TRS.Common.Core.Interface.INodeGroup;
    using ISubmission = VELTATIA.TRS.Common.Core.Interface.ISubmission;

    public interface IEditNodeExtensionCommandLogic
    {
        bool EditNodeExtension(ISubmission selectedSubmission, IFolderObject folderObject, INodeGroup ng, string dlgTitle, string dlgFolderName, string dlgParam, bool dlgIsNodeExtensionSubfolder, bool dlgIsTitleChanged);
    }
}
