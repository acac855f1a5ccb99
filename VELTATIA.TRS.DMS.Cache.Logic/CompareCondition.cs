/*
 * Four comparison modes, numbered zero to three in declaration order by default.
 */
using VELTATIA.TRS.DMS.Cache.Interface;
using VELTATIA.TRS.DMS.Cache.Logic.Objects;
using log4net;

namespace VELTATIA.TRS.DMS.Cache.Logic
{
    public enum CompareCondition
    {
        Meta,
        MD5,
        MetaAndMD5,
        MetaOrMD5
    }
}
