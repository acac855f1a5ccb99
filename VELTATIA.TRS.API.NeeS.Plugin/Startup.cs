using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace VELTATIA.TRS.API.NeeS.Plugin
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // Blocks until the host shuts down.
            BuildWebHost(args).Run();
        }

        /// <summary>
        /// Default builder supplies configuration, logging and the server before the Startup class
        /// is applied.
        /// </summary>
        public static IWebHost BuildWebHost(string[] args) =>
            WebHost.CreateDefaultBuilder(args)
                .UseStartup<Startup>()
                .Build();
    }

    /// <summary>
    /// Registers MVC and wires the request pipeline for this host.
    /// </summary>
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // Without MVC registered here, the UseMvc call below fails at startup.
            services.AddMvc();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IHostingEnvironment env)
        {
            // The detailed exception page is shown only in the Development environment, so stack
            // traces stay out of other environments.
            if (env.IsDevelopment()) app.UseDeveloperExceptionPage();

            app.UseMvc();
        }
    }
}
