/*
 * Declares a publication type that belongs to an IProduct. It carries a PubExplorerType and a
 * settable collection of publications, and can list types or look one up by type, product and
 * category names.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System;
using System.Collections;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IPublicationType : INamedObject, IIdObject, IDisposable, IComparable, IWCFObject<VELTATIA.TRS.Common.Data.Domain.IpubExplorer>
    {       
        PubExplorerType PubExplorerType { get; }
        IProduct Product { get; set; }
        /// <summary>
        /// One overload narrows the list by an IProduct and the other takes no argument.
        /// </summary>
        CollectionBase GetPublicationTypeList(IProduct product);
        CollectionBase GetPublicationTypeList();

        /// <summary>
        /// 引数で渡されたデータ情報から一致する出版物の情報を返していく
        /// </summary>
        /// <param name="pubTypeName"></param>
        /// <param name="prodName"></param>
        /// <param name="ctgName"></param>
        /// <returns></returns>
        IPublicationType GetPublicationType(string pubTypeName, string prodName,string ctgName);
        CollectionBase Publications { get; set; }
    }
}
