/*
 * Describes one publication variable by name and numeric ID, with a set of Is flags for the
 * categories it belongs to, a format type string and a PubVariableType. Three constructors fill
 * different subsets, so which properties are meaningful depends on how the instance was built.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class PubVariableModel
    {
        public string Name { get; set; }
        public long ID { get; set; }
        public bool IsNumberFormatVariable { get; set; }
        public bool IsVolumeNamingVariable { get; set; }
        public bool IsAutoNumberingVariable { get; set; }
        public bool IsCrossReferenceVariable { get; set; }
        public bool IsDmsVariable { get; set; }
        public bool IsDocumentBookmarkVariable { get; set; }
        public bool IsExperimental { get; set; }
        public bool IsHybridVariable { get; set; }
        public bool IsOutputPathVariable { get; set; }
        public bool IsPageVariable { get; set; }
        public bool IsTableVariable { get; set; }
        public bool IsTabVariable { get; set; }
        public string FormatType { get; set; }
        public PubVariableType VariableType { get; set; }

        public PubVariableModel()
        {
        }

        /// <summary>
        /// Sets only the ID and name; every flag stays false, FormatType stays null and
        /// VariableType stays at its enum default.
        /// </summary>
        public PubVariableModel(long id, string name)
        {
            Name = name;
            ID = id;
        }

        /// <summary>
        /// ID stays 0 here; only the name, the number-format flag and FormatType are set.
        /// </summary>
        public PubVariableModel(string name, bool isNumberFormatVariable, string formatType)
        {
            Name = name;
            IsNumberFormatVariable = isNumberFormatVariable;
            FormatType = formatType;
        }

        /// <summary>
        /// Fills every flag, FormatType and VariableType but not ID, so an instance built this way
        /// has ID 0 until it is assigned. The flags are independent of each other, so more than one
        /// may be true at once.
        /// </summary>
        public PubVariableModel(string name, bool isNumberFormatVariable, bool isVolumeNamingVariable, bool isAutoNumberingVariable, bool isCrossReferenceVariable, bool isDmsVariable, bool isDocumentBookmarkVariable, bool isExperimental, bool isHybridVariable, bool isOutputPathVariable, bool isPageVariable, bool isTableVariable, bool isTabVariable, string formatType, PubVariableType variableType)
        {
            Name = name;
            IsNumberFormatVariable = isNumberFormatVariable;
            IsVolumeNamingVariable = isVolumeNamingVariable;
            IsAutoNumberingVariable = isAutoNumberingVariable;
            IsCrossReferenceVariable = isCrossReferenceVariable;
            IsDmsVariable = isDmsVariable;
            IsDocumentBookmarkVariable = isDocumentBookmarkVariable;
            IsExperimental = isExperimental;
            IsHybridVariable = isHybridVariable;
            IsOutputPathVariable = isOutputPathVariable;
            IsPageVariable = isPageVariable;
            IsTableVariable = isTableVariable;
            IsTabVariable = isTabVariable;
            FormatType = formatType;
            VariableType = variableType;
        }
    }
}
