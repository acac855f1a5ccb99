/*
 * Holds a language code and a country, and turns the code into an English display name on demand.
 * The constructor stores both values as given, Name and Country read them back, and FullName looks
 * Name up in a built-in table of 25 two-letter codes, caching any name it finds in _fullName.
 */
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Agents;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Agents
{
    public class Language : VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Agents.ILanguage
    {
        protected readonly string _name = null;
        /// <summary>
        /// Public, and also exposed through Country. Both read the same value, which is set once in
        /// the constructor and not used by the lookup.
        /// </summary>
        public readonly string _country = null;
        /// <summary>
        /// Stays null until FullName finds a match, so a miss leaves it null.
        /// </summary>
        protected string _fullName = null;

        public Language(string name, string country)
        {
            _name = name;
            _country = country;
        }

        public virtual string FullName
        {
            get
            {
                // A code missing from the table leaves _fullName null, so the table is built again
                // on every read of FullName.
                if (_fullName == null)
                {
                    var myHash = new System.Collections.Hashtable();
                    myHash.Add("bg", "Bulgarian");        //  1    
                    myHash.Add("cs", "Czech");            //  2
                    myHash.Add("da", "Danish");           //  3
                    myHash.Add("de", "German");           //  4
                    myHash.Add("el", "Greek");            //  5    
                    myHash.Add("en", "English, American");//  6            
                    myHash.Add("es", "Spanish");          //  7     
                    myHash.Add("et", "Estonian");         //  8
                    myHash.Add("fi", "Finnish");          //  9
                    myHash.Add("fr", "French");           //  10  
                    myHash.Add("hr", "Croatian");         //  11
                    myHash.Add("hu", "Hungarian");        //  12 
                    myHash.Add("is", "Icelandic");        //  13
                    myHash.Add("it", "Italian");          //  14
                    myHash.Add("lt", "Lithuanian");       //  15
                    myHash.Add("lv", "Latvian");          //  16       
                    myHash.Add("mt", "Maltese");          //  17
                    myHash.Add("nl", "Dutch");            //  18
                    myHash.Add("no", "Norwegian");        //  19
                    myHash.Add("pl", "Polish");           //  20
                    myHash.Add("pt", "Portuguese");       //  21
                    myHash.Add("ro", "Romanian");         //  22
                    myHash.Add("sk", "Slovak");           //  23
                    myHash.Add("sl", "Slovenian");        //  24 
                    myHash.Add("sv", "Swedish");          //  25

                    // The key comes from the virtual Name, so an override of Name changes the
                    // lookup. Matching is case-sensitive: "de" gives "German" but "DE" gives null.
                    // A null Name makes the Hashtable indexer throw ArgumentNullException.
                    _fullName = (string)myHash[Name];
                }

                return _fullName;
            }
        }

        public virtual string Name => _name;

        public virtual string Country => _country;
    }
}
