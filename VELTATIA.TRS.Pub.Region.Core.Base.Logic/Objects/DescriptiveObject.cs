/*
 * Named descriptor whose ToString returns the name given at construction, with a settable untyped
 * Tag for caller data.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects
{
    public class DescriptiveObject
    {
        public string Name { get; } = string.Empty;
        public object Tag { get; set; } = null;

        public DescriptiveObject(string name)
        {
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
