/*
 * ICH excipient that adds only constructors over the common ICH excipient. The name-only form
 * passes a null folder name to the two-argument form.
 */
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public class Excipient : VELTATIA.TRS.Common.ICH.Base.Logic.Excipient
    {
        public Excipient()
            : base()
        {
        }
        public Excipient(string name)
            : this(name, null)
        {
        }

        public Excipient(string name, string folderName)
            : base(name, folderName)
        {
        }
    }
}
