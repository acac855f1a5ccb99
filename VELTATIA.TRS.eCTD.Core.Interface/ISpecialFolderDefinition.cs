/*
 * Holds the settable folder name, title, integer sort order and parent template node id that
 * define one special folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface ISpecialFolderDefinition
    {
        string FolderName { get; set; }
        string ParentTemplateNodeId { get; set; }
        int SortOrder { get; set; }
        string Title { get; set; }
    }
}
