/*
 * Numbers the configuration categories from 0 to 8 with no gaps or aliases, so each value has
 * exactly one name.
 */
namespace VELTATIA.TRS.Viewer.Entity
{
    public enum ConfigType
    {
        GARVANEX_Default = 0,
        GARVANEX_Correspondence_Setting = 1,
        GARVANEX_CACHING_SETTING = 2,
        GARVANEX_DOCBASE_SETTING = 3,
        GARVANEX_Submission_Getway = 4,
        GARVANEX_Task_Management = 5,
        Application = 6,
        String = 7,
        XmlString = 8
    }
}
