/*
 * Describes a request for a page of table-of-contents rows to export. It carries the dossier,
 * sequence, tree view, module, filter list and sort order, plus the NextLeaf, NextPage, NextTOCSeq
 * and SessionId cursors.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using System.ComponentModel;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    public class RequestExportDossierTOCModel
    {
        public long DossierKey { get; set; }
        public string SequenceNumber { get; set; }
        public string TreeView { get; set; }
        public string Langcode { get; set; }
        /// <summary>
        /// DefaultValue only annotates the property for serializers and tooling and does not assign
        /// it. An unset Module holds the enum value 0 unless a serializer is configured to honour
        /// the attribute.
        /// </summary>
        [DefaultValue(ModuleType.Module1)]
        public ModuleType Module { get; set; }
        public int NextLeaf { get; set; }
        public int NextPage { get; set; }
        public List<VELTATIA.TRS.Viewer.Entity.Report.FilterObject> FilterObjectList { get; set; }

        /// <summary>
        /// As with Module, this attribute does not initialize the property. SelectdNode is null,
        /// not empty, when nothing sets it.
        /// </summary>
        [DefaultValue("")]
        public string SelectdNode { get; set; }
        public string State { get; set; }
        public int NextTOCSeq { get; set; }
        public bool IsNextSeq { get; set; }
        public string SessionId { get; set; }
        public string ExportType { get; set; }
        public bool IsOrderDescending { get; set; }
        public string DossierType { get; set; }
    }
}
