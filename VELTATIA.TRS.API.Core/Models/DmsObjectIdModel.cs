/*
 * Identifies a DMS object by driver, volume and object id, all set through the only constructor,
 * so the class has no parameterless constructor.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class DmsObjectIdModel
    {
        public string Driver { get; set; }

        public string Volume { get; set; }

        public string ObjectID { get; set; }

        public DmsObjectIdModel(string driver, string volume, string objectID)
        {
            Driver = driver;
            Volume = volume;
            ObjectID = objectID;
        }
    }
}
