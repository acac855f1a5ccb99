/*
 * Copies one level of auto-numbering settings: level, number type, format string, start value,
 * increment and the continuous-numbering flag.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class NeeSAutonumberLevelModel
    {
        public bool ContinuousNumbering { get; set; }

        public string FormatString { get; set; }

        public int IncrementBy { get; set; }

        public int Level { get; set; }

        public AutoNumberType NumberType { get; set; }

        public int StartAt { get; set; }

        /// <summary>
        /// A null source is accepted and leaves every property at its default: 0 for the numbers,
        /// false, null format string and the enum's zero value.
        /// </summary>
        public NeeSAutonumberLevelModel(AutoNumberLevel autoNumberLevel)
        {
            if (autoNumberLevel != null)
            {
                ContinuousNumbering = autoNumberLevel.ContinuousNumbering;
                FormatString = autoNumberLevel.FormatString;
                IncrementBy = autoNumberLevel.IncrementBy;
                Level = autoNumberLevel.Level;
                NumberType = autoNumberLevel.NumberType;
                StartAt = autoNumberLevel.StartAt;
            }
        }

        /// <summary>
        /// Parameterless constructor for deserialisation; it gives the same empty result as passing
        /// null to the other constructor.
        /// </summary>
        public NeeSAutonumberLevelModel()
        {
        }
    }
}
