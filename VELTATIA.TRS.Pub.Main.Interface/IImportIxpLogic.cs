/*
 * Empty contract with no members.
 */
namespace VELTATIA.TRS.Pub.Main.Interface
{
    public interface IImportIxpLogic
    {
    }
}
