/*
 * Wraps the identity and naming fields of an INamedObject in API models with settable properties.
 * IdNamedObjectModel holds only the ID. NamedNodeObjModel adds Name, Title and AlternateTitle,
 * while NamedObjectModel adds Name, Description and AlternateTitle. PublicationExplorerModel adds
 * a Privilege flag, and its generic subclass copies that flag from the source object.
 */
using VELTATIA.TRS.Common.Data.Interface;
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class IdNamedObjectModel
    {
        public long ID { get; set; }
    }

    public class NamedNodeObjModel : IdNamedObjectModel
    {
        public string Name { get; set; }
        public string Title { get; set; }

        public string AlternateTitle { get; set; }

        public NamedNodeObjModel()
        {

        }

        /// <summary>
        /// The source object must not be null, since each of its members is read without a check.
        /// </summary>
        public NamedNodeObjModel(INamedObject namedObject)
        {
            Name = namedObject.Name;
            Title = namedObject.Title;
            AlternateTitle = namedObject.AlternateTitle;
            ID = namedObject.ID;
        }


    }


    public class NamedObjectModel : IdNamedObjectModel
    {
        /// <summary>
        /// Unique name of the object
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Description of the object
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        /// Alternate Description/Title of the object
        /// </summary>
        public String AlternateTitle { get; set; }

        public NamedObjectModel(INamedObject namedObject)
        {
            Name = namedObject.Name;
            Description = namedObject.Description;
            AlternateTitle = namedObject.AlternateTitle;
            ID = namedObject.ID;
        }

        public NamedObjectModel()
        {

        }

    }

    public class PublicationExplorerModel : NamedObjectModel
    {
        public bool Privilege { get; set; }

    }
    public class PublicationExplorerModel<T> : PublicationExplorerModel
    {
        /// <summary>
        /// The constructor does not fill this list, so it stays null until a caller assigns it.
        /// </summary>
        public IList<T> Children { get; set; }

        public PublicationExplorerModel(INamedObject namedObject) : base(namedObject)
        {
            // Privilege is copied only when the object also implements IPubInfoExplorer; for any
            // other object it stays false.
            if (namedObject is Common.Core.Interface.IPubInfoExplorer)
            {
                Privilege = ((Common.Core.Interface.IPubInfoExplorer)namedObject).Privilege;
            }
        }
    }

}
