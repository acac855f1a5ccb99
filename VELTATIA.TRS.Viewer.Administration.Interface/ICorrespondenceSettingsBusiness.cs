/*
 * Declares the correspondence settings of three sources, DMS, FDRD and Tortenex, each read and
 * saved as a whole list. DMS document types, subtypes and units are looked up in a docbase with a
 * credential, each step narrowed by the choices before it. Tortenex types are looked up by volume,
 * and subtypes and classifications by volume and URL.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Entity.TortenexVault;
using VELTATIA.TRS.WCF.DMS.Domain;
using VeltatiaUnity = Unity;
using log4net;

namespace VELTATIA.TRS.Viewer.Administration.Interface
{
    public interface ICorrespondenceSettingsBusiness
    {
        /// <summary>
        /// A settable factory, so the caller decides how an IServiceHelper is made.
        /// </summary>
        Func<IServiceHelper> GetServiceHelper { get; set; }
        List<string> GetDocumentType(string docbase, DmsCredential dmsCredential);
        List<string> GetDocumentSubType(string docbase, string documentType, DmsCredential dmsCredential);
        List<string> GetDocumentUnit(string docbase, string documentType, string documentSubtype, DmsCredential dmsCredential);
        List<CorrespondenceDMS> GetDMSConfigSetting();
        bool UpdateDMSConfigSetting(List<CorrespondenceDMS> list);
        List<CorrespondenceFDRD> GetFDRDConfigSetting();
        bool UpdateFDRDConfigSetting(List<CorrespondenceFDRD> list);
        List<CorrespondenceTortenex> GetTortenexConfigSetting();
        bool UpdateTortenexConfigSetting(List<CorrespondenceTortenex> list);
        List<VaultType> GetTortenexTypes(string volume);
        List<VaultSubType> GetTortenexSubTypes(string volume, string url);
        List<VaultClassification> GetTortenexClassifications(string volume, string url);
    }
}
