/*
 * Cover page record that can be cloned, with a master page and its type, an attached rendition
 * document and a page-count flag; GetCoverPageList returns a collection.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface ICoverPage : INamedObject, ICloneable, Common.Data.Interface.IWCFObject<global::VELTATIA.TRS.Common.Data.Domain.IpubCoverpage>
    {
        bool CountAsPage { get; set; }
        IMasterPage MasterPage { get; set; }
        MasterPageType MasterPageType { get; set; }
        CollectionBase GetCoverPageList();
        IDmsRendition Document { get; set; }

    }
}
