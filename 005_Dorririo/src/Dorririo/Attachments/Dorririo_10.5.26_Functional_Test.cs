namespace DorriRio.Attachments
{
    // File: DorriRio/Attachments/AttachmentsQuickView.xaml.cs
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Cards.Documents;
    using Calteto.UI.Tools;

    public partial class AttachmentsQuickView : UserControl, IAttachmentUndoHost
    {
        public AttachmentsQuickView()
        {
            InitializeComponent();
            // A pending undo belongs to the previous owner's attachment list. It is dropped when
            // the data context changes, so Undo can never restore an item into a different
            // document.
            DataContextChanged += (_, _) =>
            {
                _undo = null;
                UndoBar.Visibility = Visibility.Collapsed;
                RefreshEmpty();
            };
            Loaded += (_, _) => RefreshEmpty();
        }

        private AttachmentVM? _undo;

        /// <summary>
        /// Only one removed item is held. A second removal replaces the first, and the earlier one
        /// can then no longer be undone.
        /// </summary>
        public void OfferUndo(AttachmentVM attachment)
        {
            _undo = attachment;
            // A null description falls back to the word "attachment".
            UndoText.Text = $"Removed {attachment.Description ?? "attachment"}.";
            UndoBar.Visibility = Visibility.Visible;
            RefreshEmpty();
        }

        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            // The restore happens only while the context still has attachments. The bar and the
            // pending item are cleared either way, so Undo works at most once per removal.
            if (_undo is not null && DataContext is IHaveAttachmentsVM ha)
                AttachmentUndo.Restore(ha, _undo);
            _undo = null;
            UndoBar.Visibility = Visibility.Collapsed;
            RefreshEmpty();
        }

        private void RefreshEmpty()
        {
            // A null context, a context without attachments or a null collection all count as
            // zero, which shows the empty hint.
            int count = (DataContext as IHaveAttachmentsVM)?.GetAttachmentDoc().Attachments?.Count ?? 0;
            EmptyHint.Visibility = count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public event AttachmentQuickHandler QuickViewAttachment
        {
            add { AddHandler(QuickViewAttachmentEvent, value); }
            remove { RemoveHandler(QuickViewAttachmentEvent, value); }
        }

        /// <summary>
        /// Bubble routing lets any ancestor, such as the hosting window, handle the request to open
        /// the attachment.
        /// </summary>
        public static readonly RoutedEvent QuickViewAttachmentEvent = EventManager.RegisterRoutedEvent(
            nameof(QuickViewAttachment), RoutingStrategy.Bubble, typeof(AttachmentQuickHandler), typeof(AttachmentsQuickView));

        private void Attachment_DoubleClick(object sender, MouseButtonEventArgs e) => RaiseAttachmentQuickViewEvent(sender);

        private void RaiseAttachmentQuickViewEvent(object sender)
        {
            // The checks run in this order: an AttachmentVM data context is used as is, and a bare
            // Attachment is wrapped. A sender matching none of these raises nothing.
            if (sender is FrameworkElement { DataContext: AttachmentVM vm })
                RaiseAttachmentQuickViewEvent(vm);
            else if (sender is FrameworkElement { DataContext: Attachment a })
                RaiseAttachmentQuickViewEvent(a);
            else if (sender is AttachmentVM vm2)
                RaiseAttachmentQuickViewEvent(vm2);
        }

        private void RaiseAttachmentQuickViewEvent(Attachment a)
        {
            // A bare Attachment needs a locator to be wrapped in a view model. If no ancestor
            // supplies a CardsViewModelBase, nothing is raised.
            var vm = VisualTreeEX.FindLogicalDataContext<CardsViewModelBase>(this);
            if (vm is not null)
            {
                var aqe = new AttachmentQuickArgs(a, vm.Locator);
                aqe.RoutedEvent = QuickViewAttachmentEvent;
                RaiseEvent(aqe);
            }
        }

        private void RaiseAttachmentQuickViewEvent(AttachmentVM vm)
        {
            var aqe = new AttachmentQuickArgs(vm);
            aqe.RoutedEvent = QuickViewAttachmentEvent;
            RaiseEvent(aqe);
        }

        private void NewAttachment_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is IHaveAttachmentsVM ha)
                ha.NewAttachment();
            // The hint is refreshed after adding, because the list may have been empty before.
            RefreshEmpty();
        }

        private void AddAttachemnt_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is IHaveAttachmentsVM ha)
                ha.AddAttachmentFromClipboard();
            RefreshEmpty();
        }

        /// <summary>
        /// This raises the same quick-view event as a double-click. Whatever handles the event
        /// decides how the attachment is shown.
        /// </summary>
        private void NewWindow_Click(object sender, RoutedEventArgs e)
        {
            RaiseAttachmentQuickViewEvent(sender);
        }
    }

    public delegate void AttachmentQuickHandler(object sender, AttachmentQuickArgs args);

    /// <summary>
    /// Both constructors leave Attachment as a view model, so handlers never receive a bare
    /// Attachment.
    /// </summary>
    public class AttachmentQuickArgs : RoutedEventArgs
    {
        public AttachmentQuickArgs(AttachmentVM a)
        {
            Attachment = a;
        }

        public AttachmentQuickArgs(Attachment a, Calteto.Repository.ILocator loc)
        {
            Attachment = new AttachmentVM(a, loc);
        }

        public AttachmentVM Attachment { get; init; }
    }
}

namespace DorriRio.Attachments
{
    // File: DorriRio/CardsChildWindow.cs
    using System.Windows;

    public class CardsChildWindow : Window
    {
        /// <summary>
        /// The window closes with the main window only if one exists when it is constructed. A
        /// window built before that never subscribes.
        /// </summary>
        public CardsChildWindow()
        {
            var w = Dorririo.ThisAppInfo.MainWindow;
            if (w == null)
                return;
            w.Closed += MainWindow_Closed;
        }

        private void MainWindow_Closed(object? sender, System.EventArgs e)
        {
            Close();
        }

        public bool IsClosed { get; private set; }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            // WPF cannot show a window again after it closes, so callers check this flag to know
            // they must create a new one.
            IsClosed = true;
        }
    }
}

namespace DorriRio.Attachments
{
    // File: DorriRio/Attachments/MoreInfoButton.xaml.cs
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using Calteto.UI.Tools;

    [ContentProperty(nameof(PopupContent))]
    public partial class MoreInfoButton : UserControl, IHideShow
    {
        public MoreInfoButton()
        {
            InitializeComponent();
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>
        /// IsOpen is bound two-way to both the toggle button and the popup. The popup closes on an
        /// outside click, which also unchecks the button.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(MoreInfoButton), new PropertyMetadata(false));

        public DependencyObject PopupContent
        {
            get { return (DependencyObject)GetValue(PopupContentProperty); }
            set { SetValue(PopupContentProperty, value); }
        }

        public static readonly DependencyProperty PopupContentProperty =
            DependencyProperty.Register(nameof(PopupContent), typeof(DependencyObject), typeof(MoreInfoButton), new PropertyMetadata(null));

        public bool AutoHide { get; set; } = true;

        /// <summary>
        /// Hide respects AutoHide, but Show always shows. Hidden keeps the button's layout space,
        /// so hiding it does not shift neighbouring controls.
        /// </summary>
        public void Hide()
        {
            if (AutoHide)
                Visibility = Visibility.Hidden;
        }

        public void Show()
        {
            Visibility = Visibility.Visible;
        }

        private void PopupOpened(object sender, System.EventArgs e)
        {
        }
    }
}

namespace DorriRio.Attachments
{
    // File: DorriRio/Attachments/PopoutAttachmentView.xaml.cs
    using System.Windows;
    using System.Windows.Controls;
    using Cards.Documents;
    using DorriRio.Tasks;

    public partial class PopoutAttachmentView : UserControl
    {
        public PopoutAttachmentView()
        {
            InitializeComponent();

            DataContextChanged += PopoutAttachmentView_DataContextChanged;
        }

        /// <summary>
        /// Loading runs only while DataLoaded is false, so reassigning an already loaded attachment
        /// triggers no second load.
        /// </summary>
        private async void PopoutAttachmentView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is AttachmentVM av && !av.DataLoaded)
            {
                await ILoadAttachmentsEX.LoadAttachment(av);
            }
        }
    }
}

namespace DorriRio
{
    // File: DorriRio/App.xaml.cs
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

            /// <summary>
            /// WPF requires the entry thread to be single-threaded apartment.
            /// </summary>
            [STAThread]
            private static void Main(string[] args)
            {
                try
                {
                    // Velopack must run first in Main, before any WPF object exists. The hooks
                    // stop the assignment listener before an update, register it again after
                    // install or update, and remove it before uninstall. Auto-apply on startup is
                    // off, so a pending update is never applied during this launch.
                    Velopack.VelopackApp.Build()
                        .SetArgs(args)
                        .SetAutoApplyOnStartup(false)
                        .SetAppUserModelId("app.Sylanex.Dorririo")
                        .OnBeforeUpdateFastCallback(_ => AssignmentListenerRegistration.StopForUpdate())
                        .OnAfterInstallFastCallback(_ => AssignmentListenerRegistration.Install())
                        .OnAfterUpdateFastCallback(_ => AssignmentListenerRegistration.Install())
                        .OnBeforeUninstallFastCallback(_ => AssignmentListenerRegistration.Uninstall())
                        .Run();

                    // A listener launch runs only the listener and returns. It skips the theme and
                    // the WPF application, so it never opens a window.
                    if (AssignmentListenerLaunch.IsListenerCommand(args))
                    {
                        AssignmentListenerRegistration.Run();
                        return;
                    }

                    // Keep the listener scheduled on every boot, not only at install time.
                    if (!FunctionalTestMode.IsEnabled)
                        AssignmentListenerRegistration.Install();

                    // The theme is set before the App instance is created, so controls built at
                    // startup pick it up.
                    ApplicationThemeHelper.ApplicationThemeName = Theme.Office2019Colorful.Name;
                    var app = new WPF.App();
                    app.InitializeComponent();
                    app.Run();
                }
                catch (Exception ex)
                {
                    // Listener launches run with no user watching, so a startup failure there is
                    // swallowed instead of shown in a dialog. Only interactive launches report the
                    // exception.
                    if (!AssignmentListenerLaunch.IsListenerCommand(args))
                        System.Windows.MessageBox.Show("Dorririo failed to start:\n\n" + ex, "Dorririo", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }

            public IHost? Host { get; set; }

            protected override async void OnExit(ExitEventArgs e)
            {
                if (Host != null)
                {
                    // Stopping the host is capped at one second, so slow background services
                    // cannot hold up shutdown. The host is disposed only after it has stopped.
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
                // Control registration runs before bootstrap, so it is in place before the shell
                // view model is created.
                RegisterControls();
                _loc = BootStrapper.BootStrap<ShellViewModel>(this);
            }

            private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
            {
                if (e.ExceptionObject is Exception ex) Locator!.SendError(ex);
            }

            private static void RegisterControls()
            {
                Actions.RegisterBind<ComboBoxEdit>(BaseEdit.EditValueProperty);
                // DevExpress deserialization rejects types that are not registered as trusted.
                // This type is allowed so that saved content referencing ObjectDataSource can be
                // loaded.
                DevExpress.Utils.DeserializationSettings.RegisterTrustedClass(typeof(DevExpress.DataAccess.ObjectBinding.ObjectDataSource));
            }

            private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
            {
                Locator!.SendError(e.Exception);
            }

            /// <summary>
            /// This replaces the locator assigned at startup by BootStrap.
            /// </summary>
            public void SetLocator(ILocator locator)
            {
                _loc = locator;
            }
        }
    }
}

namespace Cards.Material
{
    // File: DorriRio/Material/IOrderViewModel.cs
    public interface IOrderViewModel
    {
        void ShowMore();
    }
}

namespace Cards.Micro
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    // File: DorriRio/Micro/BindType.cs
    public enum BindType
    {
        EVENT,
        PROPERTY,
        CONTROL
    }

    // File: DorriRio/Micro/IBindSelector.cs
    public interface IBindSelector
    {
        string GetPropertyName(object datacontext);
    }

    // File: DorriRio/Micro/IBusy.cs
    public interface IBusy : IClose
    {
        bool IsBusy { get; }
    }

    // File: DorriRio/Micro/IClose.cs
    public interface IClose
    {
        Task<bool> RequestCloseAsync();

        Task<bool> RequestSaveAsync();

        event Action<IClose, bool> Close;

        string DisplayName { get; }

        bool HasChanges { get; }
    }

    // File: DorriRio/Micro/IViewModel.cs
    public interface IScreenViewModel
    { 
        void AttachView(object view);
        void DetachView(object view);
        IEnumerable<T> GetViews<T>();
    }
}

namespace DorriRio
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows;
    using Calteto.Repository;

    // File: DorriRio/IReport.cs
    public interface IReport
    {
        Task<IEnumerable<FrameworkElement>> GetPages();

        Task<IEnumerable<object>> GetData();

        DateTime Date1 { get; set; }
        DateTime Date2 { get; set; }

        bool Date1Visible { get; }

        bool Date2Visible { get; }

        string Date1Label { get; }

        string Date2Label { get; }

        Size PageSize { get; set; }

        DateTime PrintDate { get; }

        string Parameter { get; set; }

        string ParameterLabel { get; }

        bool ParameterVisible { get; }
    }

    // File: DorriRio/ISave.cs
    public interface ISave
    {
        bool NeedsSaving { get; }

        Task Save();

        Task<bool> TrySave();

        bool AskToSave { get; set; }
    }

    // File: DorriRio/ISelectorDocumentViewModel.cs
    public interface ISelectorDocumentViewModel
    {
        IDocument SelectorDocument { get; }
    }

    // File: DorriRio/IShell.cs
    public interface IShell
    {
        void SetupMainFont();
    }

    // File: DorriRio/IntDateTimeFocus.cs
    public enum IntDateTimeFocus
    {
        INT, DATE, TIME
    }

    // File: DorriRio/PageSize.cs
    public enum PageSize
    {
        Letter,
        Legal,
        Tabloid
    }
}

namespace DorriRio.Controls
{
    using System.Collections;
    using System.ComponentModel;
    using System.Windows;

    // File: DorriRio/Controls/ComboBoxBinding.cs
    public enum ComboBoxBinding
    {
        SelectedValue,
        SelectedItem,
        Text
    }

    // File: DorriRio/Controls/IDynamicItemsSource.cs
    public interface IDynamicItemsSource
    {
        void Sort(string prop, ListSortDirection? direction, bool add);
        void SetPrimarySort(object sort);
    }

    // File: DorriRio/Controls/IEditItem.cs
    public interface IEditItem
    {
        void Activate();

        void Activate(string prop);
    }


    // File: DorriRio/Controls/TravelType.cs
    public enum TravelType
    {
        None,
        Travel,
        Travel_x2
    }
}

namespace DorriRio.Interfaces
{
    // File: DorriRio/Interfaces/ICardSizeViewModel.cs
    using Cards.Services;

    interface IHaveSizeCacheViewModel
    {
        IMTypeMSizeCache SizeCache { get; }
    }
}

namespace DorriRio.ReportView
{
    // File: DorriRio/ReportView/IReportSelector.cs
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using global::DorriRio.Services;
    using Cards.Services;
    using Calteto.Tools;
    using Cards.Reports;

    public interface IReportSelector
    {
        string DisplayName { get; set; }

        Task<ReportAdv?> PrepareReport();

        Func<ReportAdv, IEnumerable<ReportParameter>, Task> LoadData { get; set; }

        IEnumerable<ReportParameter> Parameters { get; }

        void AddParameter(ReportParameterType type, string name, object value);

        string? MissingParametersMessage(ReportOpenKind kind);

        Task Preview(TMessenger caller, string? title = null);

        Task Design();

        Task SaveToPdf(string title, string? path = null);

        Task Print();
    }

    // File: DorriRio/ReportView/ReportParameterType.cs
    public enum ReportParameterType
    {
        DATE,
        DATERANGE,
        NUMBER,
        INTEGER,
        TEXT,
    }
}

namespace DorriRio.Services
{
    // File: DorriRio/Services/ISearchSettings.cs
    using System.ComponentModel;
    using Dorririo.UI.Tasks;

    public interface ISearchSettings : ITaskSearchFlags, INotifyPropertyChanged
    {
        void SearchNone();
    }
}

namespace DorriRio.Shell
{
    // File: DorriRio/Shell/IStatusContent.cs
    using System;

    public interface IStatusContent
    {
        event Action CloseStatus;
    }
}

namespace DorriRio.Tasks
{
    using System.Threading.Tasks;
    using Cards.Documents;
    using Calteto.Repository;

    // File: DorriRio/Tasks/ILoadAttachments.cs
    public interface ILoadAttachments
    {
        Task LoadAttachmentsAsync(IHaveAttachmentsVM ha);
    }

    // File: DorriRio/Tasks/ITaskManagerViewModel.cs
    public interface ITaskManagerViewModel
    {
        DocumentSet<UserLink> UserLinks { get; }
    }
}

namespace DorriRio.Tools
{
    // File: DorriRio/Tools/IReportPrint.cs
    using System.Threading.Tasks;

    public interface IReportPrint
    {
        object? PrintData { get; set; }

        string DefaultPath { get; set; }

        Task Design();

        Task Preview();

        Task Print();

        Task SaveToPdf();
    }
}

namespace Calteto.Nesting
{
    // File: DorriRio/.NET 8/Nesting/SpatialPartition/NestDelegates.cs
    public delegate void Generate(NestColumn[,] columns, double[,] sizes, int row, int column, double goalLength, double size, NestPart part);
}
