using Cards.Micro;
using Cards.Services;
using Cards.Shell;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using DorriRio;
using DorriRio.Blazor;
using DorriRio.Services;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Loader;
using System.Windows;
using System.Windows.Automation;
using Calteto.Repository;
using Calteto.Services;
using Calteto.UI.Tools;
using Calteto.UI.Tools.BaseControls;
using static Calteto.Repository.ReflectionEX;
using static Calteto.UI.Tools.VisualTreeEX;
using Window = System.Windows.Window;

namespace Cards.Micro
{
    public static class BootStrapper
    {
        public static void BootStrap(this Application app, IShell viewmodel, ILocator loc)
        {
            try
            {
                Actions.RegisterDefaultBindings(loc);
                var version = loc.Current.CurrentVersion();
                app.DispatcherUnhandledException += (sender, e) =>
                {
                    loc.SendError(e.Exception);
                };
                app.MainWindow = new Window();
                HostClarity.PrepareWindow(app.MainWindow);
                app.MainWindow.Closing += MainWindow_Closing;
                var shell = viewmodel.LocateAndSetView(loc);
                if (shell != null) Actions.SetBind(shell, "*");
                if (shell is FrameworkElement element)
                {
                    element.HorizontalAlignment = HorizontalAlignment.Stretch;
                    element.VerticalAlignment = VerticalAlignment.Stretch;
                }

                app.MainWindow.Content = shell;
                loc.Current.SetMainWindow(app.MainWindow);

                AutomationProperties.SetAutomationId(app.MainWindow, "DorriRio.Shell");
                app.MainWindow.Title = $"DorriRio v{version.Major}.{version.Minor}.{version.Build}" + DesktopEnvironment.TitleSuffix(DesktopEnvironment.Active, BaseHttpService2.BaseURL);

                if (FunctionalTestMode.IsEnabled)
                {
                    app.MainWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    app.MainWindow.Width = 1600;
                    app.MainWindow.Height = 900;
                    app.MainWindow.WindowState = WindowState.Maximized;
                }

                viewmodel.SetupMainFont();
                app.MainWindow.Show();

                if (FunctionalTestMode.IsEnabled && shell is ShellView functionalTestShell
                    && viewmodel is ShellViewModel functionalTestShellViewModel)
                {
                    functionalTestShellViewModel.WaitForSetupLoginAsync().GetAwaiter().GetResult();
                    functionalTestShell.EnsureFunctionalTestContent(functionalTestShellViewModel);
                }
            }
            catch (Exception e)
            {
                loc.SendError(e);
            }
        }

        private static bool askToSave = true;

        private static void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (sender is Window mainWindow)
            {
                if (mainWindow.Content is DependencyObject o)
                {
                    if (o.GetDataContext() is IClose vm)
                    {
                        if (askToSave)
                        {
                            e.Cancel = true;
                            vm.RequestCloseAsync().ContinueWith(t =>
                            {
                                if (t.Result)
                                {
                                    var disp = mainWindow.Dispatcher;
                                    askToSave = false;
                                    disp.Invoke(() =>
                                    {
                                        mainWindow.Close();
                                    });
                                }
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Start the App. This needs to happen after the splash screen is activated
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        public static ILocator BootStrap<T>(this DorriRio.WPF.App app)
            where T : class, IShell
        {
            void Locate(IServiceCollection sc)
            {
                sc.LoadModule<ViewLocatorModule>(true);
                sc.AddSingleton<ILocator, ScopedLocator>();
                HybridTabServices.RecordHostShared(sc);
            }

            var args = Environment.GetCommandLineArgs();
            var selectedEnvironment = DesktopEnvironment.Resolve(args, Environment.GetEnvironmentVariable("DORRIRIO_ENVIRONMENT"), IsDebugBuild());
            DesktopEnvironment.Use(selectedEnvironment);

            var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings
            {
                Args = args,
                EnvironmentName = selectedEnvironment.Name
            });
            builder.Configuration.AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.ReleaseSecrets.json"), optional: true, reloadOnChange: true);
            ClientAppConfiguration.Use(builder.Configuration);

            var bundledBaseUrl = DesktopEnvironment.TryReadAppSettingsBaseUrl(Path.Combine(AppContext.BaseDirectory, DesktopEnvironment.AppSettingsFileName(selectedEnvironment)));
            var effectiveBaseUrl = DesktopEnvironment.ConfigurationFor(selectedEnvironment, bundledBaseUrl, builder.Configuration["api:baseUrl"]);
            var apiBaseUrl = DesktopEnvironment.SelectApiBaseUrl(selectedEnvironment, effectiveBaseUrl);
            BaseHttpService2.SetBaseURL(apiBaseUrl);
            builder.Configuration["api:baseUrl"] = apiBaseUrl;

            builder.Services.AddTransient<WpfApiAuthorizationHandler>();
            builder.Services.AddHttpClient("api", client =>
            {
                client.BaseAddress = new Uri(BaseHttpService2.BaseURL);
                PreferHttp20(client);
            }).AddHttpMessageHandler<WpfApiAuthorizationHandler>();

            var pooledBaseClient = builder.Services.AddHttpClient("baseclient", PreferHttp20);
            pooledBaseClient.ConfigurePrimaryHttpMessageHandler(() => new SocketsHttpHandler
            {
                PooledConnectionLifetime = TimeSpan.FromMinutes(2),
                PooledConnectionIdleTimeout = TimeSpan.FromMinutes(1),
                EnableMultipleHttp2Connections = true
            });

            var loc = BootStrapSingleton(builder, Locate);
            app.Host = loc.Current.Resolve<IHost>();

            ErrorServiceFactory.Setup(loc.Current);
            app.Resources["services"] = loc.Current;
            var shellViewModel = loc.Current.Resolve<T>();
            app.BootStrap(shellViewModel, loc);

            if (app is IHaveLocator hl)
            {
                hl.SetLocator(loc);
            }

            return loc;
        }

        private static bool IsDebugBuild()
        {
#if DEBUG
            return true;
#else
            return false;
#endif
        }

        private static void PreferHttp20(HttpClient client)
        {
            client.DefaultRequestVersion = System.Net.HttpVersion.Version20;
            client.DefaultVersionPolicy = HttpVersionPolicy.RequestVersionOrHigher;
        }

        /// <summary>
        /// See WebApp.BootStrapSingletons
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="load"></param>
        /// <returns></returns>
        public static ILocator BootStrapSingleton(HostApplicationBuilder builder, Action<IServiceCollection> load)
        {
            load(builder.Services);

            builder.ConfigureContainer(new DefaultServiceProviderFactory(new ServiceProviderOptions
            {
                ValidateScopes = false,  //Actually we don't care if it is scoped... It's a singleton app in here... & We never dispose the service provider...
                ValidateOnBuild = false
            }));
            var container = builder.Build();
            container.Services.FinalizeModules();
            var loc = container.Services.Resolve<ILocator>();

            return loc;
        }

        /// <summary>
        /// Attempt to locate a viewmodel based on Type name match within the same namespace
        /// </summary>
        /// <param name="view"></param>
        /// <param name="loc"></param>
        /// <returns></returns>
        public static object LocateAndSetViewModel(this FrameworkElement view, ILocator loc)
        {
            var viewType = view.GetType();
            var viewName = viewType.Name;
            var viewmodelName = viewName.Replace("View", "ViewModel");

            if (viewType.AssemblyQualifiedName == null) return null;

            if (!viewmodelName.EndsWith("ViewModel")) viewmodelName += "ViewModel";
            var name = viewType.AssemblyQualifiedName.Replace(viewName, viewmodelName);

            var vmType = Type.GetType(name);

            if (vmType == null) // Let viewmodel be found by View name 
            {
                vmType = Type.GetType(viewType.AssemblyQualifiedName.Replace("View", "ViewModel"));
            }

            if (vmType != null)
            {
                var viewmodel = loc.Current.Resolve(vmType);
                if (viewmodel != null) view.DataContext = viewmodel;

                if (viewmodel is IScreenViewModel vm)
                {
                    vm.AttachView(view);
                }

                return viewmodel;
            }
            return null;
        }

        /// <summary>
        /// Creates and binds viewmodel. This should be used when binding viewmodel outside of the loaded event it's view
        /// to avoid viewmodels being bound multiple times
        /// </summary>
        /// <param name="view"></param>
        /// <param name="loc"></param>
        public static void LocateAndbindViewModel(this FrameworkElement view, ILocator loc)
        {
            var vm = view.LocateAndSetViewModel(loc);
            if (vm != null)
            {
                if (vm is IScreenViewModel screenViewModel)
                {
                    screenViewModel.AttachView(view);
                }
            }
        }

        public static DependencyObject LocateAndBindView(this object viewmodel, ILocator loc)
        {
            if (viewmodel == null) return null;

            var view = viewmodel.LocateAndSetView(loc);

            if (view != null)
            {
                Actions.BindWhenLoaded(view, "*");
            }
            return view;
        }

        static string[] titleProperties = new[] { "DisplayName", "Title", "title", "Header", "header" };

        public static string GetHeader(this object viewmodel)
        {
            foreach (var t in titleProperties)
            {
                if (viewmodel.GetProperty(t) is string)
                {
                    return viewmodel.GetProperty(t) as string;
                }
            }
            return string.Empty;
        }

        public static string GetHeaderPropertyName(this object viewmodel)
        {
            foreach (var t in titleProperties)
            {
                if (viewmodel.GetProperty(t) is string)
                {
                    return t;
                }
            }
            return string.Empty;
        }

        static string[] closeProperties = new[] { "RequestClose", "Close", "Exit" };

        public static string GetCloseMethodName(this object vm)
        {
            if (vm is IClose)
                return "RequestClose";
            else
            {
                foreach (var t in closeProperties)
                {
                    if (vm.GetMethodInvoker(t) != null)
                    {
                        return t;
                    }
                }
            }
            return string.Empty;
        }

        public static DependencyObject LocateAndSetView(this object viewModel, ILocator loc)
        {
            if (viewModel == null) return null;

            var view = viewModel.CreateAndSetView(loc);

            if (view != null)
            {
                return view;
            }

            return null;
        }

        private static DependencyObject CreateAndSetView(this object viewModel, ILocator loc)
        {
            var viewType = viewModel.GetType().LocateViewType();
            if (viewType != null)
            {
                try
                {
                    if (typeof(ILocatorConstructor).IsAssignableFrom(viewType)) // view has some dependency that cannot be resolved by ctor Injection
                    {
                        if (Activator.CreateInstance(viewType, loc) is FrameworkElement view)
                        {
                            view.DataContext = viewModel;
                            if (viewModel is IScreenViewModel vm)
                            {
                                vm.AttachView(view);
                            }
                            return view;
                        }
                    }
                    else if (Activator.CreateInstance(viewType) is FrameworkElement view)
                    {
                        view.DataContext = viewModel;
                        if (viewModel is IScreenViewModel vm)
                        {
                            vm.AttachView(view);
                        }
                        return view;
                    }
                }
                catch (Exception e)
                {
                    loc.SendError(e);
                }
            }
            return null;
        }

        private static Type LocateViewType(this Type type)
        {
            Type viewType = null;
            var viewAttribute = type.GetTypeInfo().GetCustomAttribute(typeof(ViewAttribute)) as ViewAttribute;
            if (viewAttribute != null)
            {
                viewType = viewAttribute.ViewType;
            }
            else
            {
                var typeName = type.Name;
                var assembly = type.AssemblyQualifiedName;
                if (assembly == null) return null;

                var viewName = typeName.Replace("ViewModel", "");

                viewType = Type.GetType(assembly.Replace(typeName, viewName));
                if (viewType == null)
                {
                    viewName = typeName.Replace("ViewModel", "View");
                    viewType = Type.GetType(assembly.Replace(typeName, viewName));
                }
                if (viewType == null) viewType = Type.GetType(assembly.Replace("ViewModel", "View"));
            }

            return viewType;
        }

        public static MethodInfo GetMethodInvoker(this object obj, string method)
        {
            var meth = obj.GetType().GetRuntimeMethod(method, new Type[] { });
            if (meth != null)
            {
                return meth;
            }
            return null;
        }

        public static void Invoke(this object obj, string method, params object[] parameters)
        {
            var type = obj.GetType();
            var parameter_type = parameters.Select(param => param.GetType()).ToArray();
            var meth = obj.GetType().GetRuntimeMethod(method, parameter_type);

            if (meth != null)
            {
                meth.Invoke(obj, parameters);
            }
        }
    }
}
