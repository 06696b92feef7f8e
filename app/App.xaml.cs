/*
 * Starts the client: reads appsettings.json from the program folder, builds the dependency
 * container with the client services and the views, registers the navigable views with the region
 * manager and the two method dialogs with the dialog service, then opens the shell on the
 * dashboard. The order matters. The UI synchronization context is captured first.
 * Composition.Start must run before any view or view model is resolved, because view models read
 * the service locator and global settings in their constructors. The shell must exist before the
 * first navigation so it can show the dashboard.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Modules.ChemometricMethod;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Pegasus.Client.App
{
    /// <summary>
    /// The start: builds the container, registers the views and dialogs, opens the shell on the
    /// dashboard.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Captured here, while on the UI thread, so that code running off it can post back to
            // the UI later.
            Extensions.UIContext = SynchronizationContext.Current;

            var services = new ServiceCollection()
                .AddClientServices(AppSettings.Load(Path.Combine(AppContext.BaseDirectory, "appsettings.json")));
            // Views are transient: each resolve builds a new view whose DataContext is a new view
            // model from the container.
            services.AddTransient(sp => new DashboardView { DataContext = sp.GetRequiredService<DashboardViewModel>() });
            services.AddTransient<ChemometricSetupView>();
            services.AddTransient(sp => new ChemometricEditorView { DataContext = sp.GetRequiredService<ChemometricEditorViewModel>() });
            services.AddTransient(sp => new ChemometricRunView { DataContext = sp.GetRequiredService<ChemometricRunViewModel>() });
            var provider = Composition.Start(services);

            var regionManager = provider.GetRequiredService<IRegionManager>();
            // The dashboard is registered under a name that differs from its type name, and the
            // shell's Home button and the first navigation below use this same string.
            regionManager.RegisterViewWithName("PegasusDashboardView", () => provider.GetRequiredService<DashboardView>());
            regionManager.RegisterViewWithName(nameof(ChemometricSetupView), () => provider.GetRequiredService<ChemometricSetupView>());
            regionManager.RegisterViewWithName(nameof(ChemometricRunView), () => provider.GetRequiredService<ChemometricRunView>());

            var dialogService = provider.GetRequiredService<IDialogService>();
            dialogService.RegisterDialog(MethodDialogExtensions.MethodSaveAsDialog,
                () => new MethodSaveAsDialogView { DataContext = provider.GetRequiredService<MethodSaveAsDialogViewModel>() });
            dialogService.RegisterDialog(MethodDialogExtensions.MethodOverwriteConfirmationDialog,
                () => new MethodOverwriteConfirmationDialogView { DataContext = provider.GetRequiredService<MethodOverwriteConfirmationDialogViewModel>() });

            // The window is created and shown before the first navigation, so its handler on the
            // content region is attached when the dashboard becomes active.
            MainWindow = new ShellWindow(regionManager, provider.GetRequiredService<IEventAggregator>());
            MainWindow.Show();
            regionManager.RequestNavigate("ContentRegion", "PegasusDashboardView");
        }
    }
}
