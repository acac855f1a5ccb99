/*
 * Carries the data for a publication rename: its ID, name, category, product and publication type,
 * and its privilege. Output type, output location and a status message are marked JsonIgnore, so
 * System.Text.Json leaves them out when it serializes or reads this model. HasLicenseOnPublication
 * and HasPriOnPublication default to true, and no constructor here changes them. The first full
 * constructor fills the classification IDs and output type. The second fills the output location
 * but leaves the classification IDs at 0 and the type name null.
 */
using System;
using System.Text.Json.Serialization;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class PublicationRenameModel
    {
        public Int64 ID { get; set; }

        public String Name { get; set; }

        public Boolean HasLicenseOnPublication { get; set; } = true;

        public Boolean HasPriOnPublication { get; set; } = true;

        public Int64 CategoryID { get; set; }

        public Int64 ProductID { get; set; }

        public Int64 PublicationTypeID { get; set; }

        public String PublicationTypeName { get; set; }

        public Boolean Privilege { get; set; }

        /// <summary>
        ///  Publication rename message, default empty.
        /// </summary>
        [JsonIgnore]
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// Publication output type
        /// </summary>
        [JsonIgnore]
        public OutputType OutputType { get; set; }

        /// <summary>
        /// Publication output target location
        /// </summary>
        [JsonIgnore]
        public string OutputLocation { get; set; }

        public PublicationRenameModel() {}

        public PublicationRenameModel(Int64 id, String name, Int64 categoryID, Int64 productID, Int64 publicationTypeID, String publicationTypeName, Boolean privilege, Common.Data.Interface.Enums.OutputType outputType)
        {
            ID = id;
            Name = name;
            CategoryID = categoryID;
            ProductID = productID;
            PublicationTypeID = publicationTypeID;
            PublicationTypeName = publicationTypeName;
            Privilege = privilege;
            OutputType = outputType;
        }

        /// <summary>
        /// Message keeps its empty-string default, and CategoryID, ProductID and PublicationTypeID
        /// stay 0 with this constructor.
        /// </summary>
        public PublicationRenameModel(Int64 id, String name, Boolean privilege, Common.Data.Interface.Enums.OutputType outputType, string outputLocation)
        {
            ID = id;
            Name = name;
            Privilege = privilege;
            OutputType = outputType;
            OutputLocation = outputLocation;
        }
    }
}
