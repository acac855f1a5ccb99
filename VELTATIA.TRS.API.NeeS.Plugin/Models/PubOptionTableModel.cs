/*
 * Collects the table-generation options for a publication. These are where tables go, whether the
 * first table is suppressed and table pages are counted, which table levels are chosen (overall,
 * all-purpose, module, volume, section, document), module TOC ranges, bookmark generation, and
 * per-table settings in TableOption. Each choice flag has a matching IsEnable flag that is carried
 * separately.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class PubOptionTableModel
    {
        public string TableLocation { get; set; }
        public bool SupressFirstTable { get; set; }
        public bool CountTablePage { get; set; }
        public bool Overall { get; set; }
        public bool AllPurpose { get; set; }
        public bool Module { get; set; }
        public bool Volume { get; set; }
        public bool Section { get; set; }
        public bool Document { get; set; }
        public bool IsModuleTocRanges { get; set; }
        public bool NeesOverallTOC { get; set; }
        public bool GenerateTableBookmarks { get; set; }
        /// <summary>
        /// TableBookmarkOptions is a plain int copied as given; no range is checked here.
        /// </summary>
        public int TableBookmarkOptions { get; set; }
        public TableOptionModel TableOption { get; set; }
        public List<ModuleRangeModel> ModuleRanges { get; set; }

        /// <summary>
        /// Nothing in this class reads the IsEnable flags, so setting one does not change the
        /// matching choice flag.
        /// </summary>
        public bool IsEnableOverall { get; set; }
        public bool IsEnableAllPurpose { get; set; }
        public bool IsEnableModule { get; set; }
        public bool IsEnableVolume { get; set; }
        public bool IsEnableSection { get; set; }
        public bool IsEnableDocument { get; set; }
        public bool IsEnableSuppress { get; set; }
        public bool IsEnableNeesOverallTOC { get; set; }
        public bool IsEnableModuleTocRanges { get; set; }

        public string UnlockText { get; set; }
        public bool IsChange { get; set; }
        /// <summary>
        /// Some parameter names do not match their properties: enableGenerateTableBookmarks fills
        /// GenerateTableBookmarks and warningMessage fills UnlockText. ModuleRanges and TableOption
        /// keep the references passed in, and IsChange has no parameter, so it stays false until
        /// set. There are twenty-five positional arguments, most of them bool, so a swapped pair
        /// compiles without error.
        /// </summary>
        public PubOptionTableModel(string tableLocation, bool supressFirstTable, bool countTablePage, bool overall, bool allPurpose,
            bool module, bool volume, bool section, bool document, bool isModuleTocRanges, bool neesOverallTOC,
            bool enableGenerateTableBookmarks, int tableBookmarkOptions,
            bool isEnableOverall, bool isEnableAllPurpose, bool isEnableModule, bool isEnableVolume, bool isEnableSection, bool isEnableDocument,
            bool isEnableSuppress, bool isEnableNeesOverallTOC, bool isEnableModuleTocRanges, List<ModuleRangeModel> moduleRanges, string warningMessage,
            TableOptionModel tableOption) {
            TableLocation = tableLocation;
            SupressFirstTable = supressFirstTable;
            CountTablePage = countTablePage;
            Overall = overall;
            AllPurpose = allPurpose;
            Module = module;
            Volume = volume;
            Section = section;
            Document = document;
            IsModuleTocRanges = isModuleTocRanges;
            NeesOverallTOC = neesOverallTOC;
            GenerateTableBookmarks = enableGenerateTableBookmarks;
            TableBookmarkOptions = tableBookmarkOptions;
            IsEnableOverall = isEnableOverall;
            IsEnableAllPurpose = isEnableAllPurpose;
            IsEnableModule = isEnableModule;
            IsEnableVolume = isEnableVolume;
            IsEnableSection = isEnableSection;
            IsEnableDocument = isEnableDocument;
            IsEnableSuppress = isEnableSuppress;
            IsEnableNeesOverallTOC = isEnableNeesOverallTOC;
            IsEnableModuleTocRanges = isEnableModuleTocRanges;
            ModuleRanges = moduleRanges;
            UnlockText = warningMessage;
            TableOption = tableOption;
        }

        public PubOptionTableModel()
        {
        }
    }
}
