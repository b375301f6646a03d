/*
 * Builds the editor for a combo-style edit control in one of two modes. When ItemsSearch is set,
 * it builds a DevExpress AutoSuggestEdit whose items come from that asynchronous search. Otherwise
 * it builds a ComboBoxEdit that filters the loaded items by contains-matching as the user types.
 * In suggest mode, each QuerySubmitted restarts a 300 ms DispatcherTimer, and the tick runs the
 * search, cancels any earlier one and applies the results. The built editors are kept in fields so
 * OnItemsSourceChanged can refresh the combo and OnEditEnded can copy the chosen item or text into
 * SelectedItem or Value, as ComboBoxBinding says.
 */
using DevExpress.Xpf.Editors;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using Calteto.Tools;

namespace Calteto.UI.Tools
{
    public class AutoCompleteEditControl : ComboEditControl
    {
        /// <summary>
        /// The search receives the typed text and a cancellation token. A null result, or any
        /// thrown exception other than cancellation, ends up as an empty list in RunSearch.
        /// </summary>
        public static readonly DependencyProperty ItemsSearchProperty =
            DependencyProperty.Register(
                nameof(ItemsSearch),
                typeof(Func<string, CancellationToken, Task<IEnumerable?>>),
                typeof(AutoCompleteEditControl));


        /// <summary>
        /// The mode is chosen from ItemsSearch at the moment the editor is built.
        /// </summary>
        protected override FrameworkElement GetEditElement()
        {
            if (ItemsSearch != null)
            {
                return CreateSuggestEditor();
            }
            return CreateFilterEditor();
        }

        /// <summary>
        /// OnEditEnded checks combo before suggest, so if a combo has been built it takes
        /// precedence over a suggest editor.
        /// </summary>
        ComboBoxEdit? combo;
        AutoSuggestEdit? suggest;
        FrameworkElement CreateFilterEditor()
        {
            var cb = new ComboBoxEdit();
            var border = FindResource("LightBorder") as SolidColorBrush;

            // Everything up to EndInit, including the SelectedItem set after ItemsSource, is
            // applied as one initialization batch.
            cb.BeginInit();
            cb.BorderBrush = border;
            cb.BorderThickness = new Thickness(1);
            cb.FilterCondition = DevExpress.Data.Filtering.FilterCondition.Contains;
            cb.IncrementalFiltering = true;
            cb.AutoComplete = true;
            cb.ImmediatePopup = true;
            cb.IsTextEditable = true;
            cb.ShowPopupIfItemsSourceEmpty = true;

            if (DisplayMemberPath.NotEmpty())
            {
                cb.DisplayMember = DisplayMemberPath;
                cb.ItemTemplate = MemberTemplate(DisplayMemberPath);
            }

            cb.ItemsSource = GetItemsSource();
            // The editor is at least as wide as the control is currently rendered.
            cb.MinWidth = ActualWidth;

            // The flag is raised when the popup starts closing and cleared at ContextIdle priority
            // after it has closed. A GotFocus arriving during or right after the close therefore
            // does not reopen the popup at once.
            bool suppressPopup = false;

            cb.PopupClosing += (s, e) =>
            {
                suppressPopup = true;
            };
            cb.PopupClosed += (s, e) =>
            {
                cb.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                    new Func<bool>(() => suppressPopup = false));
            };
            KeepPopupClickFromScrolling(cb);

            cb.GotFocus += (object sender, RoutedEventArgs e) =>
            {
                if (suppressPopup)
                    return;

                if (cb.IsPopupOpen || OpenSuggentionsOnEdit is false)
                    return;

                // The current loaded list is assigned again before showing, so the popup reflects
                // the latest OnItemsSourceChanged.
                cb.ItemsSource = loadedItemsSource;
                cb.ShowPopup();
            };

            if (SelectedItem != null)
                cb.SelectedItem = SelectedItem;

            cb.EndInit();

            combo = cb;

            return cb;
        }

        FrameworkElement CreateSuggestEditor()
        {
            var cb = new AutoSuggestEdit();
            var border = FindResource("LightBorder") as SolidColorBrush;

            cb.BeginInit();
            cb.BorderBrush = border;
            cb.BorderThickness = new Thickness(1);
            cb.ImmediatePopup = true;

            if (DisplayMemberPath.NotEmpty())
            {
                cb.DisplayMember = DisplayMemberPath;
                // Using the same member for TextMember makes the text left in the box after a pick
                // match what the list displayed.
                cb.TextMember = DisplayMemberPath;
                cb.ItemTemplate = MemberTemplate(DisplayMemberPath);
            }

            cb.MinWidth = ActualWidth;

            if (SelectedItem != null)
                cb.EditValue = SelectedItem;

            // Each query only restarts the debounce timer; the search itself runs later from
            // OnSearchTimerTick.
            cb.QuerySubmitted += (_, _) =>
            {
                QueueSearch(cb);
            };

            cb.EndInit();

            suggest = cb;
            KeepPopupClickFromScrolling(cb);
            // An initial search with the current text is queued so suggestions are loaded once the
            // editor exists.
            QueueSearch(cb);

            return cb;
        }
        /// <summary>
        /// Builds a TextBlock template bound to the given path. Sealing makes it immutable before
        /// it is handed to the editor.
        /// </summary>
        static DataTemplate MemberTemplate(string path)
        {
            var factory = new FrameworkElementFactory(typeof(TextBlock));
            factory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(path));
            var dt = new DataTemplate { VisualTree = factory };
            dt.Seal();
            return dt;
        }
        RequestBringIntoViewEventHandler? _bringIntoView;
        /// <summary>
        /// Only one handler is kept: registering again removes the previous one first. While this
        /// editor's popup is open, RequestBringIntoView events reaching the control are marked
        /// handled, so clicks inside the popup do not scroll an enclosing container.
        /// </summary>
        void KeepPopupClickFromScrolling(PopupBaseEdit editor)
        {
            if (_bringIntoView != null)
                RemoveHandler(RequestBringIntoViewEvent, _bringIntoView);

            _bringIntoView = (_, e) =>
            {
                if (editor.IsPopupOpen)
                    e.Handled = true;
            };

            AddHandler(RequestBringIntoViewEvent, _bringIntoView);
        }

        protected override void OnItemsSourceChanged(IEnumerable? newValue)
        {
            // A null source becomes an empty sequence, so null is never assigned to the combo. The
            // suggest editor is not touched here; it keeps its search results.
            loadedItemsSource = newValue ?? Enumerable.Empty<object>();

            if (combo != null)
                combo.ItemsSource = loadedItemsSource;
        }

        public Func<string, CancellationToken, Task<IEnumerable?>>? ItemsSearch
        {
            get => (Func<string, CancellationToken, Task<IEnumerable?>>?)GetValue(ItemsSearchProperty);
            set => SetValue(ItemsSearchProperty, value);
        }

        void QueueSearch(AutoSuggestEdit cb)
        {
            // RunSearch raises this flag while it writes Text and ItemsSource, so a query raised
            // by its own write cannot restart the search.
            if (_applyingResults)
                return;

            _searchBox = cb;
            // The timer is created once and reused. The -= and += pair keeps exactly one Tick
            // handler however often this runs.
            _searchTimer ??= new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(300)
            };

            _searchTimer.Tick -= OnSearchTimerTick;
            _searchTimer.Tick += OnSearchTimerTick;

            // Stop then Start restarts the full interval, so a search runs 300 ms after the last
            // call. For example, three keystrokes 100 ms apart produce one search 300 ms after the
            // third.
            _searchTimer.Stop();
            _searchTimer.Start();
        }

        CancellationTokenSource? _searchCts;
        DispatcherTimer? _searchTimer;
        AutoSuggestEdit? _searchBox;
        bool _applyingResults;
        async void OnSearchTimerTick(object? sender, EventArgs e)
        {
            // Stopping here makes each debounce period produce a single search.
            _searchTimer?.Stop();

            if (_searchBox == null || ItemsSearch == null)
                return;

            await RunSearch(_searchBox);
        }

        async Task RunSearch(AutoSuggestEdit cb)
        {
            // Cancelling the previous token lets a slower earlier search be discarded by the
            // IsCancellationRequested check after its await.
            _searchCts?.Cancel();
            _searchCts = new CancellationTokenSource();
            var token = _searchCts.Token;
            var text = cb.Text ?? string.Empty;

            try
            {
                IEnumerable? results;
                try
                {
                    results = await ItemsSearch!(text, token);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    // A failed search shows as no results.
                    results = null;
                }
                // A newer search has started since this one began, so these results are dropped.
                if (token.IsCancellationRequested)
                    return;

                var items = results?
                    .Cast<object>()
                    .Where(o => o != null)
                    .ToList() ?? new List<object>();

                // Keeps the current selection available when the results lack it. For example,
                // results B, C with SelectedItem A become A, B, C, while results A, B stay as they
                // are.
                if (SelectedItem != null && items.All(o => !Equals(o, SelectedItem)))
                    items.Insert(0, SelectedItem);

                loadedItemsSource = items;

                _applyingResults = true;
                cb.ItemsSource = items;
                // Restores the text captured before the await after the items are replaced.
                cb.Text = text;
                _applyingResults = false;

                // The popup opens only when there is at least one suggestion.
                if (items.Count > 0)
                    cb.ShowPopup();
            }
            catch (OperationCanceledException)
            {
                // Reached when the search itself throws a cancellation; the flag is reset so later
                // queries are not ignored.
                _applyingResults = false;
            }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

        }

        public AutoCompleteMode AutoCompleteMode
        {
            get { return (AutoCompleteMode)GetValue(AutoCompleteModeProperty); }
            set { SetValue(AutoCompleteModeProperty, value); }
        }

        public static readonly DependencyProperty AutoCompleteModeProperty =
            DependencyProperty.Register("AutoCompleteMode", typeof(AutoCompleteMode), typeof(AutoCompleteEditControl), new PropertyMetadata(AutoCompleteMode.Suggest));

        protected override void CommitEdit()
        {
            base.CommitEdit();
        }
        /// <summary>
        /// Copies the editor's result only when the edit was not cancelled. Any ComboBoxBinding
        /// other than SelectedItem or Text copies nothing. The base call runs in every case.
        /// </summary>
        protected override void OnEditEnded()
        {
            if (IsEditCanceled is false)
            {
                if (combo != null)
                {
                    if (ComboBoxBinding is ComboBoxBinding.SelectedItem)
                    {
                        SelectedItem = combo.SelectedItem;
                    }
                    else if (ComboBoxBinding is ComboBoxBinding.Text)
                    {
                        Value = combo.Text;
                    }
                }
                else if (suggest != null)
                {
                    if (ComboBoxBinding is ComboBoxBinding.SelectedItem)
                    {
                        SelectedItem = suggest.EditValue;
                    }
                    else if (ComboBoxBinding is ComboBoxBinding.Text)
                    {
                        Value = suggest.Text;
                    }
                }
            }
            base.OnEditEnded();
        }

        public bool OpenSuggentionsOnEdit
        {
            get { return (bool)GetValue(OpenSuggentionsOnEditProperty); }
            set { SetValue(OpenSuggentionsOnEditProperty, value); }
        }

        /// <summary>
        /// Defaults to true. When false, focusing the filter combo does not open its popup; suggest
        /// mode does not read it.
        /// </summary>
        public static readonly DependencyProperty OpenSuggentionsOnEditProperty =
            DependencyProperty.Register("OpenSuggentionsOnEdit", typeof(bool), typeof(AutoCompleteEditControl), new PropertyMetadata(true));
    }
}
