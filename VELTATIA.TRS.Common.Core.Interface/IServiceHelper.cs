/*
 * Declares one disposable access point to the shared services: login, DMS, language, property,
 * resource, config, file utility, string parser, audit trail and template manager. It has calls to
 * initialize services and unload them all.
 */
using System;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IServiceHelper : IDisposable
    {
        /// <summary>
        /// The DMS meta repository comes from a method call, while the other services are
        /// properties.
        /// </summary>
        IDmsMetaRepository GetDmsMetaRepository();
        ILoginService LoginService { get; }
        IDmsManager DmsManager { get; }
        ILanguageService LanguageService { get; }
        IPropertyService PropertyService { get; }
        IResourceService ResourceService { get; }
        IConfigService ConfigService { get; }
        IFileUtilityService FileUtilityService { get; }
        IStringParserService StringParserService { get; }
        IAuditTrailManager AuditTrailService { get; }
        ITemplateManager TemplateManager { get; }

        void UnloadAllServices();
        void InitializeService();
    }
}
