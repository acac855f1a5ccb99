using System.Drawing;
using System.Drawing.Printing;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    /// <summary>
    /// Turns a PostScript file into an output file.
    /// </summary>
    public interface IDistillerProcess
    {
        /// <summary>
        /// Distill the files
        /// </summary>
        /// <returns></returns>
        bool DistillObject(string output, string postScript);
    }
}
