/*
 * Office versions a driver reports through IRegisterType.GetOfficeVersion. OfficeTypeNotRetrieved
 * is first, so it is the enum's default value.
 */
namespace VELTATIA.TRS.Common.Office.Interface
{
    public enum OfficeType
    {
        OfficeTypeNotRetrieved,
        OfficeTypeInvalid,
        OfficeType2010,
        OfficeType2013,
        OfficeType2016,
        LibreOffice,
        OpenXml,
        None,
        UNKNOWN,
        Office2003,
        Word2003,
        Word2007,
    }
}
