/*
 * Defines four named result values, two beyond plain ERROR and SUCCESS.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Helpers.Enums
{
    public enum ResultTypeEnum
    {
        ERROR,
        SUCCESS,
        ERRORNEWPUBFROMECTD,
        NONODECREATED
    }
}
