/*
 * Holds the values for a leaf properties view and derives from ModelBase. Many edited values sit
 * beside a list of choices and a flag for their control, such as BindVersion with BindVersions and
 * BindVersionControlEnable. It also carries DMS location, rendition and PDF warning text, file
 * attributes, languages and EAEU properties.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.eCTD.Core.Base.Model;
using System.Collections.Generic;
using System.IO;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class LeafProperties : ModelBase
    {
        public long ApplicationId { get; set; }
        public string LeafTitle { get; set; }
        /// <summary>
        /// The ControlReadonly flags default to false, meaning not read-only.
        /// </summary>
        public bool LeafTitleControlReadonly { get; set; }
        public string XlinkHref { get; set; }
        public bool XlinkHrefControlReadonly { get; set; }
        public string LeafID { get; set; }
        public string CheckSum { get; set; }
        public string LifeCycleOperation { get; set; }
        public List<string> LifeCycleOperations { get; set; }
        /// <summary>
        /// The ControlEnable flags work in the opposite sense from ControlReadonly, so their false
        /// default means disabled.
        /// </summary>
        public bool LifeCycleOperationsControlEnable { get; set; }
        public string CurrentPdfVersion { get; set; }
        public List<string> PdfVersions { get; set; }
        public bool PdfVersionsEnable { get; set; }
        /// <summary>
        /// PdfVersionsSelected is held apart from CurrentPdfVersion, and the two can differ.
        /// </summary>
        public string PdfVersionsSelected { get; set; }
        public string ModifiedFile { get; set; }
        public string LeafType { get; set; }
        public string Dms { get; set; }
        public string Volume { get; set; }
        public string FullPath { get; set; }
        public string InitialId { get; set; }
        public string GlobalID { get; set; }
        public string VersionLabel { get; set; }
        public string CurrentVersion { get; set; }
        public string BindVersion { get; set; }
        public bool BindVersionControlEnable { get; set; }
        public List<string> BindVersions { get; set; }
        public List<string> Messages { get; set; }
        public string LatestVersion { get; set; }
        public string Rendition { get; set; }
        public List<string> Renditions { get; set; }
        public bool RenditionsControlEnable { get; set; }
        public string RenditionWarningImage { get; set; }
        public string RenditionWarningMessage { get; set; }
        public bool IsInvalidFormatRendition { get; set; }
        public string PdfWarningImage { get; set; }
        public string PdfWarningMessage { get; set; }
        public bool HasPdfRendition { get; set; }
        public string ContentType { get; set; }
        public string ReferencePath { get; set; }
        /// <summary>
        /// IspdfRenditionAvailable and HasPdfRendition are separate bools, and neither is derived
        /// from the other or from Renditions.
        /// </summary>
        public bool IspdfRenditionAvailable { get; set; }
        public bool IsCompiled { get; set; }
        public bool BypassSourceLocationLogon { get; set; }
        public List<FileAttribute> FileAttributes { get; set; }

        public bool SaveButtonEnable { get; set; }
        public List<Language> Languages { get; set; }
        /// <summary>
        /// LanguageSelected is the only property with an initializer, so it starts as an empty
        /// Language object while Languages starts null.
        /// </summary>
        public Language LanguageSelected { get; set; } = new Language();

        public bool LanguageEnable { get; set; }

        /// <summary>
        /// Model properties for EAEU Language and Classification Properties.
        /// </summary>
        public bool EAEUEnable { get; set; }
        /// <summary>
        /// EAEUProperties starts null even when EAEUEnable is true.
        /// </summary>
        public EAEUProperties EAEUProperties { get; set; }

        public bool ManuallyValidated { get; set; }

        public bool DraftDocument { get; set; }
    }
}
