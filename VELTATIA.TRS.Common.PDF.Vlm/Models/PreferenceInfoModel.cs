/*
 * Holds link-tool preferences as integer codes plus one boolean: BS and colour pairs for virtual,
 * virtual-specific, Acrobat, locked and unlocked links, and migration, adjustment and broken-link
 * settings. It also covers tool and group types, VBK and VHL load or conversion options, bookmark
 * editing start, history item count and private annotation creation. No ranges are checked here.
 */
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.Common.PDF.Vlm.Models
{
    public class PreferenceInfoModel
    {
        public int LinkToolViewOption { get; set; }
        public int BSForVirtualLink { get; set; }
        public int ColorForVirtualLink { get; set; }
        public int BSForVirtualSpecificLink { get; set; }
        public int ColorForVirtualSpecificLink { get; set; }
        public int BSForAcrobatLink { get; set; }
        public int ColorForAcrobatLink { get; set; }
        public int BSForLockedLink { get; set; }
        public int ColorForLockedLink { get; set; }
        public int BSForUnlockedLink { get; set; }
        public int ColorForUnlockedLink { get; set; }
        public int MigrationType { get; set; }
        public int AdjustMigration { get; set; }
        public int RemoveBrokenLink { get; set; }
        public int AdjustType { get; set; }
        public int ToolType { get; set; }
        public int MigrationGroupType { get; set; }
        public int VBKConvOption { get; set; }
        public int VBKLoadOption { get; set; }
        public int VHLLoadOption { get; set; }
        public int AfterLoadingBookmarkEditingStart { get; set; }
        public int NumberOfActionHistoryItem { get; set; }
        public int CreatePrivateAnnot { get; set; }
        public bool IgnoreMigrateGenericDestUpdate { get; set; }
    }
}
