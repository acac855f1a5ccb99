/*
 * Plain data holders for coded titles: DescriptionTitle carries one entry with a code,
 * description, value, short name and an Order that starts at 0. Ectd4ReferenceObject groups a code
 * and code system with an original and an updated list of such entries, plus an update flag.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Entity
{
    public class DescriptionTitle
    {
        public string Code;

        public string Description;

        public string Value;

        public int Order = 0;

        public string KeywordDefinitionCode;

        public string KeywordDefinitionCodeSystem;

        public string UpdatedDescription;

        public string ShortName;
    }

    public class Ectd4ReferenceObject
    {
        public string Code { get; set; }

        public string CodeSystem { get; set; }

        /// <summary>
        /// Both lists start empty on construction, so entries can be added right away unless a
        /// caller assigns null through the setter.
        /// </summary>
        public List<DescriptionTitle> DisplayNames { get; set; } = new List<DescriptionTitle>();

        public List<DescriptionTitle> UpdatedDisplayNames { get; set; } = new List<DescriptionTitle>();

        public string KeyReference { get; set; }

        public int Order { get; set; }

        public string SequenceTitleUpdated { get; set; }
        public bool IsUpdatedTitle;
    }
}
