/*
 * Base class for regions that places the region's XML under m1. For Name "eu" and
 * FileNameWithoutExtension "eu-regional", FilePath becomes "m1/eu/eu-regional.xml". Subclasses
 * supply Dispose.
 */
using VELTATIA.TRS.Validation.Region.Core.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;

namespace VELTATIA.TRS.Validation.Region.Core.Base
{
    public abstract class ValClientRegion : ClientRegion, IValClientRegion
    {
        public abstract void Dispose();

        #region "Override Members"
        public override string FileName { get => $"{FileNameWithoutExtension}.xml"; }
        public override string FilePath { get => $"{FolderPath}/{FileName}"; }
        public override string FolderPath { get => $"m1/{Name}"; }

        public virtual string StartSequence { get => "0000"; }
        #endregion
    }
}
