/*
 * Declares the shared DMS contracts: an object-kind enum with fixed numeric values, an identity
 * that yields a string identifier, and an object exposing its name, full path and kind.
 */
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.Viewer.DmsUtility
{
    #region Interface and abstract classes

    public enum DmsObjectType
    {
        DmsFolder = 1,
        DmsFile = 2,
        Folder = 3
    }

    public interface IDmsAccessIdentity
    {
        string GetIdentifier();
    }

    public interface IDmsObject
    {
        string Name { get; set; }
        string FullPath { get; set; }
        DmsObjectType DmsType { get; }
    }
    #endregion
}
