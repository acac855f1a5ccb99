/*
 * Four replace options: node title, node number, short title and output mapping.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Attributes
{
    public enum ReplaceOptionsConstants
    {
        NodeTitle,
        NodeNumber,
        ShortNodeTitle,
        OutputMapping
    }
}
