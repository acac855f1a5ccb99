/*
 * Extends IRepository for IpubPublication with LoadPublication, which returns a DataSet for one
 * key.
 */
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IPublicationDBAccess : IRepository<IpubPublication>
    {
        DataSet LoadPublication(long publicationKey);
    }
}
