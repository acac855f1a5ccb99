/*
 * Holds one custom variable as a name and a string ID, with IDOld alongside; the name-only
 * constructor leaves ID and IDOld null, and the two-argument constructor leaves IDOld null.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class PubOptionCustomVariablesItemModel
    {
        public string Name { get; set; }
        public string ID { get; set; }
        public string IDOld { get; set; }

        public PubOptionCustomVariablesItemModel()
        {
        }

        public PubOptionCustomVariablesItemModel(string id, string name) {
            Name = name;
            ID = id;
        }

        public PubOptionCustomVariablesItemModel(string name) {
            Name = name;
        }
    }
}
