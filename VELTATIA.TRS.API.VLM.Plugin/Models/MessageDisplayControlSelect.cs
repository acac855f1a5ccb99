/*
 * A three-way choice whose members have the values No = 0, Yes = 1 and UserSelect = 2.
 */
namespace VELTATIA.TRS.API.VLM.Plugin.Models
{
    public enum MessageDisplayControlSelect
    {
        No,
        Yes,
        UserSelect
    }
}
