
/*
 * Declares an empty marker interface; implementing it requires no members.
 */
namespace VELTATIA.TRS.Common.ICH.Base.Interface
{
    public interface IIchImportEctdLogic
    {
    }
}
