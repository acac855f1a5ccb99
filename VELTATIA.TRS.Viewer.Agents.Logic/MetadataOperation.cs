/*
 * Declares an enumeration with two values, Update and Create, whose underlying integers are 0 and
 * 1 by declaration order.
 */
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Administration.Service.Contract;
using VELTATIA.TRS.Viewer.DmsUtility;
using log4net;
using VELTATIA.TRS.Viewer.Common.Service;
using VELTATIA.TRS.Viewer.Utilities;

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    public enum MetadataOperation
    {
        Update,
        Create
    }
}
