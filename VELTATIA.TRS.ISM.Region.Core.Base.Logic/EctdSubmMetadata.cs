/*
 * Pairs one metadata record with the submission it belongs to, so that sorting and owner lookups
 * can reach both through one object. Both values are fixed when the object is built and are only
 * exposed for reading.
 */
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.ISM.Region.Core.Base.Interface;

namespace VELTATIA.TRS.ISM.Region.Core.Base.Logic
{
    public class EctdSubmMetadata : IEctdSubmMetadata
    {
        public IEctdSubmission Subm
        {
            get { return _owner; }
        }

        public IEctdMetadata Metadata
        {
            get { return _metadata; }
        }

        IEctdSubmission _owner = null;
        IEctdMetadata _metadata = null;


        /// <summary>
        /// Arguments are stored as given, with no null checks, so Subm and Metadata can return
        /// null.
        /// </summary>
        public EctdSubmMetadata(IEctdMetadata metadata, IEctdSubmission subm)
        {
            _owner = subm;
            _metadata=metadata;
        }   
    }

}
