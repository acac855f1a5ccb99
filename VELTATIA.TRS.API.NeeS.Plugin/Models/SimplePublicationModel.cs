/*
 * Builds a summary of a publication from its named base data, plus the type, product and category
 * names taken from an explorer model.
 */
using VELTATIA.TRS.Common.Core.Interface;
using System;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models {
    public class SimplePublicationModel : NamedObjectModel {
        public string CategoryName { get; set; }
        public string ProductName { get; set; }
        public string ProductTypeName { get; set; }

        /// <summary>
        /// A null publicationType, Object or Product leaves the later names null, but Category is
        /// read without ?., so the chain does not absorb a null at that step.
        /// </summary>
        public SimplePublicationModel(IPublication publication, PublicationExplorerModel<PublicationTypeModel> publicationType) : base(publication) {
            ProductTypeName = publicationType?.Name;
            ProductName = publicationType?.Object?.Product?.Name;
            CategoryName = publicationType?.Object?.Product?.Object?.Category.Name;
        }
    }
}
