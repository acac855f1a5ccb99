/*
 * Signature for code given an ITrsDbCommand and one P argument, returning R.
 */
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public delegate R TrsGenericDelegate1Param<R, P>(ITrsDbCommand cmd, P param);
}
