using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using CommonServiceLocator;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NanoDropOne.Clients.Core.Interfaces.Security;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Infrastructure.Services;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Modules.ChemometricMethod;
using Pegasus.Client.StandIns;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Pegasus.Client.App
{
    /// <summary>
    /// The settings file that ships with the program.
    /// </summary>
    public class AppSettings
    {
        public string DataFolder { get; set; }
        public string AuditLog { get; set; }
        public List<string> GrantedPolicies { get; set; } = new List<string>();
        public string InstrumentLocation { get; set; }

        /// <summary>
        /// Paths may contain %NAME% environment variables, which are expanded after reading.
        /// DataFolder and AuditLog must both be present, as expanding a null value throws
        /// ArgumentNullException.
        /// </summary>
        public static AppSettings Load(string path)
        {
            var settings = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(path));
            settings.DataFolder = Environment.ExpandEnvironmentVariables(settings.DataFolder);
            settings.AuditLog = Environment.ExpandEnvironmentVariables(settings.AuditLog);
            return settings;
        }
    }

    /// <summary>
    /// Joins the client's services, stand-ins and view models; the views are added by App.
    /// </summary>
    public static class Composition
    {
        public static IServiceCollection AddClientServices(this IServiceCollection services, AppSettings settings)
        {
            services.AddLogging(builder => builder.AddDebug());
            services.AddSingleton<IEventAggregator, EventAggregator>();
            services.AddSingleton<IRegionManager, RegionManager>();
            services.AddSingleton<IDialogService, DialogService>();
            services.AddSingleton<IFileDialogService, FileDialogService>();
            services.AddSingleton<IDispatcherService, DispatcherService>();
            services.AddSingleton<IDataEngineClient>(sp => new DataEngineStandIn(settings.DataFolder, sp.GetRequiredService<IEventAggregator>()));
            // One InstrumentStandIn serves both the measure and the configuration interfaces: the
            // two registrations below resolve this same instance, so measuring and configuration
            // share its state.
            services.AddSingleton(sp => new InstrumentStandIn(sp.GetRequiredService<IEventAggregator>(), settings.InstrumentLocation, PathlengthChoice.Auto));
            services.AddSingleton<IMeasureEngineClient>(sp => sp.GetRequiredService<InstrumentStandIn>());
            services.AddSingleton<IInstrumentConfigClient>(sp => sp.GetRequiredService<InstrumentStandIn>());
            services.AddSingleton<ISecurityService>(sp => new SecurityServiceStandIn(settings.GrantedPolicies, settings.AuditLog));
            services.AddSingleton<ISignatureEngineClient, SignatureEngineStandIn>();

            // View models are transient, so each resolve, for a view or a dialog, gets a fresh
            // instance.
            services.AddTransient<DashboardViewModel>();
            services.AddTransient<ChemometricSetupViewModel>();
            services.AddTransient<ChemometricEditorViewModel>();
            services.AddTransient<ChemometricRunViewModel>();
            services.AddTransient<MethodSaveAsDialogViewModel>();
            services.AddTransient<MethodOverwriteConfirmationDialogViewModel>();
            return services;
        }

        /// <summary>
        /// Builds the container and hands it to the service locator and the global settings.
        /// </summary>
        public static IServiceProvider Start(IServiceCollection services)
        {
            var provider = services.BuildServiceProvider();
            // Code that calls ServiceLocator.Current, such as ViewModelBase and the measure
            // processors, resolves from this same provider.
            ServiceLocator.SetLocatorProvider(() => new ServiceProviderLocator(provider));
            GlobalSettings.SecurityService = provider.GetRequiredService<ISecurityService>();
            GlobalSettings.LoggerFactory = provider.GetRequiredService<ILoggerFactory>();
            return provider;
        }

        /// <summary>
        /// Adapts the provider to CommonServiceLocator. The key is ignored, so a named lookup
        /// resolves the same as an unnamed one, and an unregistered type fails through
        /// GetRequiredService instead of giving null.
        /// </summary>
        private class ServiceProviderLocator : ServiceLocatorImplBase
        {
            private readonly IServiceProvider _provider;

            public ServiceProviderLocator(IServiceProvider provider)
            {
                _provider = provider;
            }

            protected override object DoGetInstance(Type serviceType, string key)
            {
                return _provider.GetRequiredService(serviceType);
            }

            protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
            {
                return _provider.GetServices(serviceType).Cast<object>();
            }
        }
    }
}
