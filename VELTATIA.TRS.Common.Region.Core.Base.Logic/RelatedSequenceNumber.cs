/*
 * Holds a template node id constant; the private constructor throws, so the class is never
 * instantiated.
 */
using System;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class RelatedSequenceNumber
    {
        public const string TemplateNodeId = "us-admin-ai2-s-rsn";

        private RelatedSequenceNumber()
        {
            throw new NotSupportedException();
        }
    }
}
