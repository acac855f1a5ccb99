
namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    /// <summary>
    /// Represents object which is contained all constants of the attribute are used on DMS 
    /// </summary>
    public class AttributeNames : Core.Base.Logic.AttributeNames
    {
        /// <summary>
        /// Thai attribute constants; every constant comes from the core base class.
        /// </summary>
        public AttributeNames()
        {
        }
    }
}
