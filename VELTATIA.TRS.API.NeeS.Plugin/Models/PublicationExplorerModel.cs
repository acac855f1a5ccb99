/*
 * Generic named object that wraps a typed payload, constrained to NamedObjectModel, plus an
 * explorer type tag; the constructor copies only base named-object data.
 */
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using System;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class PublicationExplorerModel<TObject> : NamedObjectModel where TObject :  NamedObjectModel
    {

        public PubExplorerType PubExplorerType { get; set; }

        public TObject Object { get; set; }

        public PublicationExplorerModel(INamedObject namedObject) : base(namedObject)
        {
        }



    }
}
