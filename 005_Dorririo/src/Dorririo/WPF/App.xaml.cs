/*
 * Main first runs Velopack's startup handling, whose install, update and uninstall callbacks
 * install, stop or remove the assignment listener's registration. The process then either runs
 * only the listener, when its arguments say so, or reinstalls the listener and starts the WPF app.
 * OnStartup attaches handlers that forward unhandled exceptions through the locator that
 * BootStrapper builds. OnExit stops and disposes the host before the base exit.
 */
namespace DorriRio
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Cards.Documents;
    using Cards.Services;
    using DevExpress.Xpf.Core;
    using Cards.Micro;
    using DevExpress.Xpf.Editors;
    using Calteto.Repository;
    using Microsoft.Extensions.Hosting;

    namespace WPF
    {
        /// <summary>
        /// Interaction logic for App.xaml
        /// </summary>
        public partial class App : System.Windows.Application, IHaveLocator
        {
            private ILocator? _loc;
            public ILocator? Locator { get { return _loc; } }

            [STAThread]
            private static void Main(string[] args)
            {
                try
                {
                    // Velopack's Run comes before anything else in Main, so its hooks take effect
                    // before any app or listener work starts. Updates are not applied
                    // automatically at startup.
                    Velopack.VelopackApp.Build()
                        .SetArgs(args)
                        .SetAutoApplyOnStartup(false)
                        .SetAppUserModelId("app.Sylanex.Dorririo")
                        .OnBeforeUpdateFastCallback(_ => AssignmentListenerRegistration.StopForUpdate())
                        .OnAfterInstallFastCallback(_ => AssignmentListenerRegistration.Install())
                        .OnAfterUpdateFastCallback(_ => AssignmentListenerRegistration.Install())
                        .OnBeforeUninstallFastCallback(_ => AssignmentListenerRegistration.Uninstall())
                        .Run();

                    // A listener launch runs only the listener and returns before any theme or App
                    // object is created.
                    if (AssignmentListenerLaunch.IsListenerCommand(args))
                    {
                        AssignmentListenerRegistration.Run();
                        return;
                    }

                    // Keep the listener scheduled on every boot, not only at install time.
                    if (!FunctionalTestMode.IsEnabled)
                        AssignmentListenerRegistration.Install();

                    // The theme is set before the App is created and initialized, so it is in
                    // place when the app's controls load.
                    ApplicationThemeHelper.ApplicationThemeName = Theme.Office2019Colorful.Name;
                    var app = new WPF.App();
                    app.InitializeComponent();
                    app.Run();
                }
                catch (Exception ex)
                {
                    // A failed listener launch shows no message box; other launches show the full
                    // exception text.
                    if (!AssignmentListenerLaunch.IsListenerCommand(args))
                        System.Windows.MessageBox.Show("Dorririo failed to start:\n\n" + ex, "Dorririo", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }

            public IHost? Host { get; set; }

            /// <summary>
            /// Waits at most one second for the host to stop, then disposes it, before the base
            /// exit runs.
            /// </summary>
            protected override async void OnExit(ExitEventArgs e)
            {
                if (Host != null)
                {
                    await Host.StopAsync(TimeSpan.FromSeconds(1));
                    Host.Dispose();
                }
                base.OnExit(e);
            }

            protected override void OnStartup(StartupEventArgs e)
            {
                base.OnStartup(e);
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                DispatcherUnhandledException += App_DispatcherUnhandledException;
                RegisterControls();
                // BootStrapper builds the locator for ShellViewModel with this app, and both
                // unhandled-exception handlers send errors through it.
                _loc = BootStrapper.BootStrap<ShellViewModel>(this);
            }

            private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
            {
                // Only thrown values that are Exception objects are forwarded; any other thrown
                // value is ignored.
                if (e.ExceptionObject is Exception ex) Locator!.SendError(ex);
            }

            private static void RegisterControls()
            {
                Actions.RegisterBind<ComboBoxEdit>(BaseEdit.EditValueProperty);
                DevExpress.Utils.DeserializationSettings.RegisterTrustedClass(typeof(DevExpress.DataAccess.ObjectBinding.ObjectDataSource));
            }

            private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
            {
                // Errors raised on the UI thread go through the same locator error path. e.Handled
                // is left false, so WPF's default handling still follows.
                Locator!.SendError(e.Exception);
            }

            /// <summary>
            /// Replaces the locator that OnStartup set from BootStrapper.
            /// </summary>
            public void SetLocator(ILocator locator)
            {
                _loc = locator;
            }
        }
    }
}
