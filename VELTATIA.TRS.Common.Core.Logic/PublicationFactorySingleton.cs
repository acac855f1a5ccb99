/*
 * Holds one Hashtable of messages: the constructor creates it empty, and the property lets callers
 * read it or swap in another table, including null, since the setter does no check.
 */
using VELTATIA.TRS.Common.Core.Interface;
using System.Collections;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class PublicationFactorySingleton : IPublicationFactorySingleton
    {
        #region Fields

        private Hashtable _messages;

        #endregion Fields

        #region Properties

        public Hashtable Messages
        {
            get { return _messages; }
            set { _messages = value; }
        }

        #endregion Properties

        #region Constructors

        public PublicationFactorySingleton()
        {
            _messages = new Hashtable();
        }

        #endregion Constructors
    }
}
