/*
 * COM-visible converter between FitType values and their names. Parsing ignores case, and
 * Enum.Parse throws for null or for a name that FitType doesn't define.
 */
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Interface.Enums;
using System;
using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.PDF.Logic
{
    [ComVisible(true)]
    [Guid("cf326f8e-60e3-4535-8226-e0cfa7909cf3")]
    [ClassInterface(ClassInterfaceType.None)]
    public class FitTypeConverter : IFitTypeConverter
    {
        public string FromFitType(FitType fitType)
        {
            return fitType.ToString();
        }

        public FitType ToFitType(string fitType)
        {
            return (FitType)Enum.Parse(typeof(FitType), fitType, true);
        }
    }
}
