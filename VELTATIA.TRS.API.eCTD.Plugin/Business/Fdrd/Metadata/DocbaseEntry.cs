/*
 * Holds the connection settings for one docbase and lazily caches its product list and several
 * lookup dictionaries. Each lazy getter fetches only when its cache is null and RetrieveOnDemand
 * is true. It creates a new FdrdMetadata through the injected factory and asks for the data by
 * dictionary name. With RetrieveOnDemand off, the dictionaries stay null and Products becomes an
 * empty list. CreateFdrdMetadata must be injected before any fetching getter is read.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService;
using VELTATIA.TRS.Common.Utility.Helper;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Fdrd.Metadata
{
    public class DocbaseEntry
    {
        public String Url;
        public string Docbase;
        /// <summary>
        /// The constructor always overwrites this default with its timeout argument.
        /// </summary>
        public int Timeout = 100000;
        public Boolean FdrdOnly;
        public String UserName;
        public String Password;
        public FdkServiceCredentials Token;
        public Boolean RetrieveOnDemand;

        /// <summary>
        /// For each cache below, null means not yet loaded; a fetch that returns null is retried on
        /// the next read.
        /// </summary>
        ArrayList _products = null;
        string _host = null;
        FdkServiceQueryRow[] _excipient = null;
        FdkServiceQueryRow[] _manufacturer = null;
        FdkServiceQueryRow[] _novelExcipient = null;
        FdkServiceQueryRow[] _submissionType = null;
        FdkServiceQueryRow[] _productAliasType = null;
        FdkServiceQueryRow[] _language = null;

        [Dependency]
        public Func<FdrdMetadata> CreateFdrdMetadata { get; set; }


        public ArrayList Products
        {
            get
            {
                if (_products == null)
                {
                    if (RetrieveOnDemand)
                    {
                        _products = CreateFdrdMetadata.Invoke().RetrieveProductsOnDemand(this);
                    }
                    else
                    {
                        // An empty list is stored, so turning RetrieveOnDemand on later does not
                        // load products for this instance.
                        _products = new ArrayList();
                    }
                }

                return _products;
            }
        }

        public String Host
        {
            get
            {
                // Host is worked out once from Url and cached, so changing Url after the first
                // read leaves Host unchanged. An unparsable Url makes UriBuilder throw.
                if (_host == null && !String.IsNullOrEmpty(Url))
                {
                    UriBuilder url = new UriBuilder(Url);
                    _host = url.Host;
                }

                return _host;
            }
        }

        public FdkServiceQueryRow[] Excipient
        {
            get
            {
                if (_excipient == null && RetrieveOnDemand)
                {
                    // The "as" cast leaves the cache null if the result is not a
                    // FdkServiceQueryRow array, so the next read fetches again. The other
                    // dictionary getters follow the same pattern with their own names.
                    _excipient = CreateFdrdMetadata.Invoke().RetrieveDictionaryOnDemand(this, null, "Excipient") as FdkServiceQueryRow[];
                }

                return _excipient;
            }
        }

        public FdkServiceQueryRow[] Manufacturer
        {
            get
            {
                if (_manufacturer == null && RetrieveOnDemand)
                {
                    _manufacturer = CreateFdrdMetadata.Invoke().RetrieveDictionaryOnDemand(this, null, "Manufacturer") as FdkServiceQueryRow[];
                }

                return _manufacturer;
            }
        }

        public FdkServiceQueryRow[] NovelExcipient
        {
            get
            {
                if (_novelExcipient == null && RetrieveOnDemand)
                {
                    _novelExcipient = CreateFdrdMetadata.Invoke().RetrieveDictionaryOnDemand(this, null, "Novel Excipient") as FdkServiceQueryRow[];
                }

                return _novelExcipient;
            }
        }

        public FdkServiceQueryRow[] SubmissionType
        {
            get
            {
                if (_submissionType == null && RetrieveOnDemand)
                {
                    _submissionType = CreateFdrdMetadata.Invoke().RetrieveDictionaryOnDemand(this, null, "Submission Type") as FdkServiceQueryRow[];
                }

                return _submissionType;
            }
        }

        public FdkServiceQueryRow[] ProductAliasType
        {
            get
            {
                if (_productAliasType == null && RetrieveOnDemand)
                {
                    _productAliasType = CreateFdrdMetadata.Invoke().RetrieveDictionaryOnDemand(this, null, "Product Alias Type") as FdkServiceQueryRow[];
                }

                return _productAliasType;
            }
        }

        public FdkServiceQueryRow[] Language
        {
            get
            {
                if (_language == null && RetrieveOnDemand)
                {
                    _language = CreateFdrdMetadata.Invoke().RetrieveDictionaryOnDemand(this, null, "Language") as FdkServiceQueryRow[];
                }

                return _language;
            }
        }

        public DocbaseEntry(string url, int timeout, string docbase, bool fdrdOnly, string userName, string password, bool retrieveOnDemand)
        {
            Url = url;
            Timeout = timeout;
            Docbase = docbase;
            FdrdOnly = fdrdOnly;
            UserName = userName;
            Password = password;
            RetrieveOnDemand = retrieveOnDemand;
        }

        public override string ToString()
        {
            // Returns an empty string unless both Docbase and the derived Host are present;
            // otherwise the format is "docbase (host)".
            if (StringHelper.IsNullOrEmpty(Docbase, true) || StringHelper.IsNullOrEmpty(Host, true))
            {
                return String.Empty;
            }
            return String.Format("{0} ({1})", Docbase, Host);
        }

        /// <summary>
        /// Resets the manufacturer, novel excipient, submission type, alias type and language
        /// caches, so their next reads fetch again. _excipient and _products are not reset, so
        /// Excipient and Products keep what they hold.
        /// </summary>
        public void ClearDictionaries()
        {
            CreateFdrdMetadata.Invoke()._product = null;

            _manufacturer = null;
            _novelExcipient = null;
            _submissionType = null;
            _productAliasType = null;
            _language = null;
        }
    }
}
