/*
 * Extends the list-view item with whether a DMS file version is current and the content types
 * available for it.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.WCF.DMS.Domain;
using System.Collections.Generic;
using System;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class DmsFileObjectModel: DmsListViewItemModel
    {
        public bool IsCurrent { get; set; }
        public IList<string> ContentTypes { get; set; }

        public DmsFileObjectModel()
        {
        }

        /// <summary>
        /// Only these four values come from the file; nothing else of it is copied.
        /// </summary>
        public DmsFileObjectModel(DmsFile dmsFile)
        {
            IsCurrent = dmsFile.IsCurrent;
            Version = dmsFile.VersionLabel;
            ContentTypes = dmsFile.ContentTypes;
            ContentType = dmsFile.ContentType;
        }
    }
}
