/*
 * Reply holding the Driver, Volume, Path and Region parts a full name is split into.
 */
namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    public class SplitFullNameResponse : BoolResponse
    {
        public string Driver { get; set; }
        public string Volume { get; set; }
        public string Path { get; set; }
        public string Region { get; set; }
    }
}
