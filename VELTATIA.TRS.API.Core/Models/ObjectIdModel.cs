/*
 * Pairs an object id string with a number and an integer status.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class ObjectIdModel
    {
        public int Number { get; set; }
        public int Status { get; set; }
        public string ObjectId { get; set; }
    }
}
