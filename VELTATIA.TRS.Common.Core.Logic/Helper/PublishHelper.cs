/*
 * Exposes fixed strings for page sizes in inches and centimetres and for output path and node
 * title templates through IPublishHelper. All are set once in the constructor and have no setters.
 * InjectionConstructor makes Unity build it with the parameterless constructor.
 */
using Unity;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic.Helper
{
    public class PublishHelper : IPublishHelper
    {
        public string LetterSizeInCM { get; }
        public string A4SizeInCM { get; }
        public string LetterSize { get; }
        public string A4Size { get; }

        public string LetterSizeInCMInt { get; }
        public string A4SizeInCMInt { get; }
        public string LetterSizeInt { get; }
        public string A4SizeInt { get; }

        public string DefaultOutputVariable { get; }
        public string FormatNodeTitle { get; }

        public string FormatNodeNumberNodeTitle { get; }

        [InjectionConstructor]
        public PublishHelper()
        {
            this.LetterSizeInCM = "21.6 X 27.9 cm";
            this.A4SizeInCM = "21 X 29.7 cm";
            this.LetterSize = "8.5 X 11 in"; 
            this.A4Size = "8.27 X 11.7 in";

            // These hold the same sizes written with a comma as the decimal separator.
            this.LetterSizeInCMInt = "21,6 X 27,9 cm";
            this.A4SizeInCMInt = "21 X 29,7 cm";
            this.LetterSizeInt = "8,5 X 11 in";
            this.A4SizeInt = "8,27 X 11,7 in";

            this.DefaultOutputVariable = "{PC}\\{PP}\\{PT}\\{PN}";
            this.FormatNodeTitle = "{NT}";
            this.FormatNodeNumberNodeTitle = "{NN} {NT}";
        }
    }
}
