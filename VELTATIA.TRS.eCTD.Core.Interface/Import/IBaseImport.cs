/*
 * Defines an import run for one submission, extending the submission contract, and it is
 * disposable. It exposes the leaves to import and the import settings, processes those leaves and
 * saves metadata. It also offers helpers to resolve a leaf's href, to substitute metadata into
 * text and to split titles into a list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Newtonsoft.Json.Linq;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using ILeaf = VELTATIA.TRS.Common.Core.Interface.ILeaf;

namespace VELTATIA.TRS.eCTD.Core.Interface.Import
{
    public interface IBaseImport : VELTATIA.TRS.eCTD.Core.Interface.Agents.ISubmissionBase, IDisposable
    {
        IEnumerable<VELTATIA.TRS.eCTD.Core.Interface.Import.ILeaf> Leaves { get; }
        VELTATIA.TRS.eCTD.Core.Interface.Import.IConfigurationSettings ImportSettings { get; }
        ICacheFactory CacheFactory();
        void SaveMetadata();
        void ProcessLeaves();
        /// <summary>
        /// The isRegional flag is passed together with the leaf, so one method serves both
        /// backbones.
        /// </summary>
        string GetHRef(bool isRegional, ILeafObject leaf);
        /// <summary>
        /// The metadata source is passed as a JObject, and escape and trim are chosen by the caller
        /// on each call.
        /// </summary>
        string ReplaceMetadata(string s, bool escape, Boolean trim, JObject jObject);
        ArrayList SplitTitle(string text);
        /// <summary>
        /// A settable factory that yields an IEctdApplication from an application id and a user, so
        /// callers can replace how applications are opened.
        /// </summary>
        Func<long, IUser, IEctdApplication> OpenEctdApplication { get; set; }
    }
}
