/*
 * Pairs one product from the FirstDoc service with the docbase it came from, and with an
 * application that callers assign. It lazily supplies the product's data sections and the shared
 * lookup dictionaries. Clinical, Nonclinical, Quality and Regulatory are fetched through a new
 * FdrdMetadata from the injected factory, passing both the docbase and this entry. The six
 * dictionary properties take the docbase's own cached arrays instead. Every lazy getter fetches
 * only when its field is null and Docbase.RetrieveOnDemand is true. Docbase must be non-null
 * before any of these getters is read.
 */
using System;
using VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService;
using VELTATIA.TRS.Common.Utility.Helper;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Fdrd.Metadata
{
    public class ProductEntry
    {
        const string ErrorTag = "[ERR] ";

        public DocbaseEntry Docbase;
        public FdkProductData Product;
        /// <summary>
        /// Null in any of these fields means not loaded. A setter that assigns null makes the next
        /// read fetch again when retrieval on demand is on.
        /// </summary>
        FdkProductClinicalData[] _clinical = null;
        FdkProductNonclinicalData[] _nonclinical = null;
        FdkProductQualityData[] _quality = null;
        FdkProductRegulatoryData[] _regulatory = null;
        FdkServiceQueryRow[] _excipient = null;
        FdkServiceQueryRow[] _manufacturer = null;
        FdkServiceQueryRow[] _novelExcipient = null;
        FdkServiceQueryRow[] _submissionType = null;
        FdkServiceQueryRow[] _productAliasType = null;
        FdkServiceQueryRow[] _language = null;

        [Dependency]
        public Func<FdrdMetadata> CreateFdrdMetadata { get; set; }

        public FdkProductClinicalData[] Clinical
        {
            get
            {
                if (_clinical == null && Docbase.RetrieveOnDemand)
                {
                    // Unlike the dictionary properties, this fetch passes the entry itself, so the
                    // result is tied to this product. An "as" cast that fails leaves the field
                    // null for another attempt. Nonclinical, Quality and Regulatory work the same
                    // way with their own names.
                    _clinical = CreateFdrdMetadata.Invoke().RetrieveDictionaryOnDemand(Docbase, this, "Clinical") as FdkProductClinicalData[];
                }

                return _clinical;
            }
            set
            {
                // Setters let callers preload a section, and a preloaded value is returned without
                // any fetch.
                _clinical = value;
            }
        }

        public FdkProductNonclinicalData[] Nonclinical
        {
            get
            {
                if (_nonclinical == null && Docbase.RetrieveOnDemand)
                {
                    _nonclinical = CreateFdrdMetadata.Invoke().RetrieveDictionaryOnDemand(Docbase, this, "Nonclinical") as FdkProductNonclinicalData[];
                }

                return _nonclinical;
            }
            set
            {
                _nonclinical = value;
            }
        }

        public FdkProductQualityData[] Quality
        {
            get
            {
                if (_quality == null && Docbase.RetrieveOnDemand)
                {
                    _quality = CreateFdrdMetadata.Invoke().RetrieveDictionaryOnDemand(Docbase, this, "Quality") as FdkProductQualityData[];
                }

                return _quality;
            }
            set
            {
                _quality = value;
            }
        }

        public FdkProductRegulatoryData[] Regulatory
        {
            get
            {
                if (_regulatory == null && Docbase.RetrieveOnDemand)
                {
                    _regulatory = CreateFdrdMetadata.Invoke().RetrieveDictionaryOnDemand(Docbase, this, "Regulatory") as FdkProductRegulatoryData[];
                }

                return _regulatory;
            }
            set
            {
                _regulatory = value;
            }
        }

        public FdkServiceQueryRow[] Excipient
        {
            get
            {
                if (_excipient == null && Docbase.RetrieveOnDemand)
                {
                    // Borrows the docbase's cached array, the same object and not a copy, so all
                    // products of one docbase share it. If the docbase yields null, this field
                    // stays null and asks again on the next read; the other dictionary getters
                    // below behave alike.
                    _excipient = Docbase.Excipient;
                }

                return _excipient;
            }
            set
            {
                _excipient = value;
            }
        }

        public FdkServiceQueryRow[] Manufacturer
        {
            get
            {
                if (_manufacturer == null && Docbase.RetrieveOnDemand)
                {
                    _manufacturer = Docbase.Manufacturer;
                }

                return _manufacturer;
            }
            set
            {
                _manufacturer = value;
            }
        }

        public FdkServiceQueryRow[] NovelExcipient
        {
            get
            {
                if (_novelExcipient == null && Docbase.RetrieveOnDemand)
                {
                    _novelExcipient = Docbase.NovelExcipient;
                }

                return _novelExcipient;
            }
            set
            {
                _novelExcipient = value;
            }
        }

        public FdkServiceQueryRow[] SubmissionType
        {
            get
            {
                if (_submissionType == null && Docbase.RetrieveOnDemand)
                {
                    _submissionType = Docbase.SubmissionType;
                }

                return _submissionType;
            }
            set
            {
                _submissionType = value;
            }
        }

        public FdkServiceQueryRow[] ProductAliasType
        {
            get
            {
                if (_productAliasType == null && Docbase.RetrieveOnDemand)
                {
                    _productAliasType = Docbase.ProductAliasType;
                }

                return _productAliasType;
            }
            set
            {
                _productAliasType = value;
            }
        }

        public FdkServiceQueryRow[] Language
        {
            get
            {
                if (_language == null && Docbase.RetrieveOnDemand)
                {
                    _language = Docbase.Language;
                }

                return _language;
            }
            set
            {
                _language = value;
            }
        }

        public Boolean IsValid
        {
            get
            {
                // A product counts as valid only when it exists and has a non-blank name and code.
                return (Product != null &&
                        !String.IsNullOrWhiteSpace(Product.productName) &&
                        !String.IsNullOrWhiteSpace(Product.productCode));
            }
        }

        /// <summary>
        /// Not set by the constructor; it stays null until a caller assigns it.
        /// </summary>
        public ApplicationEntry Application;

        public ProductEntry(DocbaseEntry docbase, FdkProductData product)
        {
            Docbase = docbase;
            Product = product;
        }

        public override string ToString()
        {
            if (Product == null)
            {
                // With no product at all, the result is just the error tag "[ERR] ".
                return ErrorTag;
            }

            string productName = String.IsNullOrWhiteSpace(Product.productName) ? "<missing ProdName>" : Product.productName;
            string productCode = String.IsNullOrWhiteSpace(Product.productCode) ? "<missing ProdCode>" : Product.productCode;
            string invl = IsValid ? String.Empty : ErrorTag;

            // Example: name "Alpha" with a blank code gives "[ERR] Alpha (<missing ProdCode>)";
            // with code "A1" it gives "Alpha (A1)".
            return $"{invl}{productName} ({productCode})";
        }
    }
}
