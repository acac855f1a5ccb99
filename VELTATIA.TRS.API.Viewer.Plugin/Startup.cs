using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.WebSockets;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Serialization;


using Microsoft.Extensions.PlatformAbstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Unity;
using Unity.Lifetime;
using Unity.Microsoft.DependencyInjection;
using VELTATIA.TRS.API.Core;
using VELTATIA.TRS.API.Core.Exceptions;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Utility;
using VELTATIA.TRS.Common.ELNEREN.Package.Logic;
using VELTATIA.TRS.Common.ICH.Package.Logic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Package.Logic;
using VELTATIA.TRS.Common.Region.Core.Package.Logic;
using VELTATIA.TRS.eCTD.Agent;
using VELTATIA.TRS.eCTD.Agent.Interface;
using VELTATIA.TRS.WCF.DB.Service;
using VELTATIA.TRS.WCF.DMS.Repository.Package;
using VELTATIA.TRS.Unity.Container;

namespace VELTATIA.TRS.API.Viewer.Plugin
{
    public class Startup
    {
        /// <summary>
        /// The program's log, once a process: the "log4net" section of the application configuration (App.config).
        /// </summary>
        static Startup()
        {
            log4net.Config.XmlConfigurator.Configure(log4net.LogManager.GetRepository(typeof(Startup).Assembly));
        }

        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        /// <summary>
        /// Root container: each plugin package found in this program's assembly configures its own
        /// child container under it, and it serves the controllers.
        /// </summary>
        public IUnityContainer Container { get; } = new UnityContainer();

        // This method gets called by the runtime. Use this method to add services to the container.
        public IServiceProvider ConfigureServices(IServiceCollection services)
        {
           
            // Registers IMemoryCache for constructor injection in other components.
            services.AddMemoryCache();
            services.AddHttpContextAccessor();
            services.AddLocalization();
            // JWTMiddleware reads the session ids from the distributed cache; SignalR names users by their nameid claim.
            services.AddDistributedMemoryCache();
            services.AddSignalR();
            services.AddSingleton<Microsoft.AspNetCore.SignalR.IUserIdProvider, NameIdBasedUserIdProvider>();
            // The "Bearer" scheme that TrsAuthorization names: tokens signed with Tokens:Key, checked as JWTMiddleware checks them;
            // the claims keep their token names (sid, nameid), which the API's classes read.
            string tokenKey = Configuration["Tokens:Key"];
            services.AddAuthentication("Bearer").AddJwtBearer(options =>
            {
                options.MapInboundClaims = false;
                options.TokenValidationParameters = new Microsoft.IdentityModel.Tokens.TokenValidationParameters
                {
                    ValidateIssuerSigningKey = true,
                    IssuerSigningKey = string.IsNullOrEmpty(tokenKey) ? null : new Microsoft.IdentityModel.Tokens.SymmetricSecurityKey(System.Text.Encoding.UTF8.GetBytes(tokenKey)),
                    ValidateIssuer = false,
                    ValidateAudience = false,
                    ClockSkew = TimeSpan.Zero
                };
            });
            // Bodies go through Newtonsoft.Json, whose converters the models name (JsonCreationConverter).
            services.AddMvc(options => options.EnableEndpointRouting = false).AddNewtonsoftJson().AddControllersAsServices();

            // The program's settings (the connection string among them) as the classes read them.
            var settings = new NameValueCollection();
            foreach (var pair in Configuration.AsEnumerable()) if (pair.Value != null) settings.Add(pair.Key, pair.Value);
            new AppSetting().Initialize(settings);

            // The DB services, repositories and caches the packages' classes resolve, served in process.
            // The factories with arguments that the classes take and no package registers by name.
            Container.RegisterParameterizedFactories();
            Container.AddNewExtension<DBServiceRegistration>();
            Container.RegisterType<ICacheFactory, CacheFactory>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ILicenseService, LicenseService>(new ContainerControlledLifetimeManager());
            // The DMS drivers exported in this program ("File System"), behind the DMS meta repository.
            Container.RegisterDmsRepositories(new ComposeDriverCollection().Compose(new[] { AppContext.BaseDirectory }, typeof(Startup).Assembly.GetName().Name + ".dll"));
            // The registrations of the application configuration's "unity" section (App.config).
            UnityContainerConfig.GetUnityContainerViaConfig(Container);
            // The application over the region, ICH and ELNEREN DTDs that the program's exported packages
            // register (each behind the licence check) and those of the regional validation packages, and the agent.
            var pluginDirs = new List<string> { AppContext.BaseDirectory };
            var programDll = typeof(Startup).Assembly.GetName().Name + ".dll";
            Container.RegisterType<ILicenseService, LicenseService>("Regional", new ContainerControlledLifetimeManager());
            var trsApplication = new TrsApplication(Container);
            Container.RegisterInstance<ITrsApplication>(trsApplication);
            var regionDtds = Container.Resolve<RegisterAllRegionDTD>();
            trsApplication.AddDtdInfos(
                regionDtds.Register(Container, regionDtds.GetQualifiedClientMefPackages(pluginDirs, programDll)),
                new RegisterAllIchDTD().Register(Container, new ComposeIchDTDLocator().Compose(pluginDirs, programDll)),
                new RegisterAllElnerenDTD().Register(Container, new ComposeElnerenDTDLocator().Compose(pluginDirs, programDll)));
            var validationDtds = Container.Resolve<VELTATIA.TRS.Validation.Region.Core.Base.RegisterAllRegionDTD>();
            trsApplication.AddDtdInfos(validationDtds.RegisterValidation(Container, validationDtds.GetQualifiedValidationClientMefPackages(pluginDirs, programDll)), null, null);
            Container.RegisterType<IAgentApplication, AgentApplication>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IAgentServices, AgentServices>();
            Container.RegisterType<IFdrdMetadataVariable, VELTATIA.TRS.eCTD.Region.Core.Base.Logic.FdrdMetadataVariable>();
            // The client packages' default MEF settings (ConfigController adds the region and dtd to a fresh copy): none beyond the stored ones.
            Container.RegisterFactory<IDictionary<string, string>>("CustomMEFConfigSetting", c => new Dictionary<string, string>());

            var apiLocator = new APILocator();
            var assemblies = new[] { typeof(Startup).Assembly };
            apiLocator.FluentConfigurationUnity(Container, Configuration, assemblies, AppContext.BaseDirectory);
            var policies = apiLocator.ComposePolicies(assemblies).ToList();
            services.AddAuthorization(options =>
            {
                foreach (var policy in policies)
                {
                    options.AddPolicy(policy.Policy, builder => builder.Requirements = policy.Requirements);
                }
            });
            foreach (var policy in policies)
            {
                services.AddSingleton(policy.Handler);
            }
            return services.BuildServiceProvider(Container);
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IHostingEnvironment env)
        {
            // Detailed exception pages appear only in the Development environment.
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            app.UseMiddleware<ErrorHandlingMiddleware>();
            app.UseAuthentication();
            app.UseMiddleware<JWTMiddleware>();
            app.UseRouting();
            app.UseAuthorization();
            app.UseEndpoints(endpoints => endpoints.MapHub<MessageHub>("/MessageHub"));

                    // MVC is added last so the exception page registered above wraps the
                    // controllers.
                    app.UseMvc();
        }
    }
}
