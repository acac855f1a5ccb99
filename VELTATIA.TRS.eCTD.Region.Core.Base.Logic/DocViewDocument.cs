/*
 * Region-level document view type that only derives from the framework DocViewDocument; its single
 * constructor forwards to the base and adds nothing.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;


namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public class DocViewDocument : VELTATIA.TRS.eCTD.Framework.Logic.DocViewDocument
    {
        public DocViewDocument()
            : base()
        {
        }
    }
}
