/*
 * Declares a tab template with a size string, read-only height, width and unit, and a number of
 * positions. It has queries for publications that use a tab and calls to edit or delete a template
 * by key.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using System;
using System.Collections;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface ITabTemplate : IPubTemplate, IComparable, INamedObject, IIdObject, IDisposable, IWCFObject<VELTATIA.TRS.Common.Data.Domain.IpubTemplate>
    {       
        string Size { get; set; }
        double Height { get; }
        double Width { get; }
        string Unit { get; }

        int Positions { get; set; }

        /// <summary>
        /// One query uses this template, and the other takes a tab id.
        /// </summary>
        CollectionBase AllPublicationsUsingThisTab();
        CollectionBase GetTabTemplateList();
        CollectionBase AllPublicationsUsingTab(Int64 tabId);
        bool DeleteTabTemplate(Int64 key);
        /// <summary>
        /// Takes new DmsContent for the key and returns an ITabTemplate.
        /// </summary>
        ITabTemplate EditTabTemplate(Int64 key, DmsContent sourceContent);
    }
}
