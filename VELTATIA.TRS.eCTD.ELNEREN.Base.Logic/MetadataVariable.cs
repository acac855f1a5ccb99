/*
 * ELNEREN metadata variable whose hidable and auto-complete lists start empty.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Logic
{
    public class MetadataVariable : VELTATIA.TRS.Common.ELNEREN.Base.Logic.MetadataVariable
    {
        public MetadataVariable()
            : base()
        {
            // Both overrides are getter-only auto properties, so they can be assigned only here;
            // callers change the lists' contents, not the lists themselves.
            this.HidableMetadata = new List<string>();
            this.AutoCompleteMetadata = new List<string>();
        }

        public override IList<string> HidableMetadata
        {
            get;
        }

        public override IList<string> AutoCompleteMetadata
        {
            get;
        }
    }
}
