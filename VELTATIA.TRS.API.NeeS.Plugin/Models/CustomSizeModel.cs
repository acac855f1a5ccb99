/*
 * A custom size as width and height, with IsInches flagging that both values are in inches.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class CustomSizeModel
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public bool IsInches { get; set; }
        public CustomSizeModel(double width, double height, bool isInches)
        {
            Width = width;
            Height = height;
            IsInches = isInches;
        }

        public CustomSizeModel()
        {

        }
    }
}
