/*
 * Abstract extension of ServerElneren. Its subclasses must supply a DTD version string and an
 * IElnerenFuncDtd instance.
 */
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Logic
{
    public abstract class ServerElnerenDtd : ServerElneren, IServerElnerenDtd
    {
        #region Variables

        public abstract string ElnerenDtdVersion { get; }
        public abstract IElnerenFuncDtd ElnerenFuncDtd { get; }

        #endregion Variables

        #region Properties

        #endregion Properties

        #region Methods

        #endregion Methods
    }
}
