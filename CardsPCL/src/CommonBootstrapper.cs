/*
 * Builds the app's dependency container from configuration and publishes it through the common
 * service locator. It reads the API address and a form address, creates one logger, and registers
 * that logger, a subscription service and an HTTP service as single instances. Initialize must run
 * before anything resolves services through ServiceLocator.Current, as the sharing helpers do.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CardsPCL.Services;
using CommonServiceLocator;
using SolroBex.Common.HTTP.HTTPServices;
using SolroBex.Common.HTTP.Interfaces;
using System.Net.Http;
using Microsoft.Extensions.Configuration;
using Serilog;
using Serilog.Core;
using CardsPCL.Interfaces;
using CardsPCL.Extension;
using CardsPCL.Helper;

namespace CardsPCL
{
    public class CommonBootstrapper
    {
        public static void Initialize(IConfiguration configuration, LoggerConfiguration loggerConfiguration = null)
        {
            var builder = new ContainerBuilder();

            var apiUrl = configuration.GetValue<string>("ApiSettings:Url");
            GoogleFormsHelper.RateMeFormUrl = configuration.GetString("GoogleForms:RateMeFormUrl");

            // A caller-supplied logger configuration wins; otherwise a default one is built from
            // the same configuration.
            var logger = (loggerConfiguration ?? LoggerService.GetDefaultLoggerConfiguration(configuration)).CreateLogger();

            builder.RegisterInstance(logger).As<ILogger>().SingleInstance();

            builder.RegisterInstance(new SubscriptionService(logger)).As<ISubscriptionService>().SingleInstance();

            // Unlike the subscription service, which is created right away, the HTTP service is
            // built on first resolve and then reused.
            builder.Register(c => new HttpService(apiUrl, new HttpClient(), c.Resolve<ILogger>())).As<IHttpService>().SingleInstance();

            var container = builder.Build();
            var csl = new AutofacServiceLocator(container);
            ServiceLocator.SetLocatorProvider(() => csl);
        }
    }
}
