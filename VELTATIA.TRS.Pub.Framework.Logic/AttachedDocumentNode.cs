/*
 * A document node that takes all behaviour from DocumentNode except PageCount, which it fixes at
 * -1.
 */
using log4net;
using Unity;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Pub.Framework.Interface;

namespace VELTATIA.TRS.Pub.Framework.Logic
{
    public class AttachedDocumentNode: DocumentNode, IAttachedDocumentNode
    {
        public override int PageCount
        {
            get
            {
                // This is a constant, so it does not depend on any state of the node.
                return -1;
            }
        }

    }
}
