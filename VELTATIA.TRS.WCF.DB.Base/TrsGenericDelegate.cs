/*
 * Signature for code that runs an ITrsDbCommand and returns an R.
 */
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public delegate R TrsGenericDelegate<R>(ITrsDbCommand cmd);
}
