/*
 * Carries the output options of a publication. These cover where output goes (a location, a
 * location variable and its default), page sizing, the stamp text used when no value exists, table
 * of contents return and pagination flags, and publication status. They also cover the bookmark
 * option, scaling, master page, region, the DTD and ICH version strings, and the regional and ICH
 * metadata flags. Values come in through the long constructor or one property at a time after the
 * parameterless one, and nothing here checks them or links them to each other.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class PubOptionOutputModel
    {
        /// <summary>
        /// OutPutLocation and the location variable pair are stored side by side; the constructor
        /// fills all three without preferring one.
        /// </summary>
        public string OutPutLocation { get; set; }
        public string OutputLocationVariable { get; set; }
        public string OutputLocationVariableDefault { get; set; }
        public string PaperSize { get; set; }
        public string PageSizeCustom { get; set; }
        public string NoValueStamp { get; set; }
        public bool AutoReturnModuleTOC { get; set; }
        public bool AutoReturnOverallTOC { get; set; }
        public bool SectionNodesAdoptNextDocPagination { get; set; }
        public bool NodeCoversAdoptNextDocPagination { get; set; }
        public string PublicationStatus { get; set; }
        public bool IsPublicationStatus { get; set; }
        public long BookmarkOption { get; set; }
        public bool ScaleDown { get; set; }
        public bool PortraitOnLandscape { get; set; }
        public long MasterPage { get; set; }
        public string Region { get; set; }
        public string DTDVersion { get; set; }
        public string IchVersion { get; set; }
        public bool IsPrinter { get; set; }
        public bool IsRegionalMetaDataEntries { get; set; }
        public bool IsDeleteRegionalMetaDataEntries { get; set; }
        public bool IsIchMetaDataEntries { get; set; }
        public bool IsDeleteIchMetaDataEntries { get; set; }
        public bool IsChange { get; set; }
        public bool OptionalOutputFolder { get; set; }

        /// <summary>
        /// The argument order differs from the property order: region comes before masterPage, and
        /// because their types differ, swapping them fails to compile rather than passing silently.
        /// Four properties have no parameter at all, so IsDeleteRegionalMetaDataEntries,
        /// IsDeleteIchMetaDataEntries, IsChange and OptionalOutputFolder stay false until set
        /// directly.
        /// </summary>
        public PubOptionOutputModel(string outPutLocation, string outputLocationVariable, string outputLocationVariableDefault,
            string paperSize, string pageSizeCustom, string noValueStamp, bool autoReturnModuleTOC, bool autoReturnOverallTOC,
            bool sectionNodesAdoptNextDocPagination, bool nodeCoversAdoptNextDocPagination, string publicationStatus, bool isPublicationStatus,
            long bookmarkOption, bool scaleDown, bool portraitOnLandscape, string region, long masterPage, string dtdVersion, string ichVersion,
            bool isPrinter, bool isRegionalMetaDataEntries, bool isIchMetaDataEntries) {
                OutPutLocation = outPutLocation;
                OutputLocationVariable = outputLocationVariable;
                OutputLocationVariableDefault = outputLocationVariableDefault;  
                PaperSize = paperSize;
                PageSizeCustom = pageSizeCustom;
                NoValueStamp = noValueStamp;
                AutoReturnModuleTOC = autoReturnModuleTOC;
                AutoReturnOverallTOC = autoReturnOverallTOC;
                SectionNodesAdoptNextDocPagination = sectionNodesAdoptNextDocPagination;
                NodeCoversAdoptNextDocPagination = nodeCoversAdoptNextDocPagination;
                PublicationStatus = publicationStatus;
                IsPublicationStatus = isPublicationStatus;
                BookmarkOption = bookmarkOption;
                ScaleDown = scaleDown;
                PortraitOnLandscape = portraitOnLandscape;
                Region = region;
                MasterPage = masterPage;
                DTDVersion = dtdVersion;
                IchVersion = ichVersion;
                IsPrinter = isPrinter;
                IsRegionalMetaDataEntries = isRegionalMetaDataEntries;
                IsIchMetaDataEntries = isIchMetaDataEntries;
        }

        public PubOptionOutputModel()
        {
        }
    }
}
