using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;

namespace Calteto.UI.Tools
{
    /// <summary>
    /// Grid column editing through a drop-down. Items come from a shared source or, when the items
    /// binding has no Source, RelativeSource or ElementName, from each row through a per-cell
    /// editor template.
    /// </summary>
    public class GridViewComboColumn : GridColumn
    {
        private readonly ComboBoxEditSettings _settings;
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(System.Collections.IEnumerable), typeof(GridViewComboColumn), new PropertyMetadata(null));
        public static readonly DependencyProperty ItemsSourceBindingProperty = DependencyProperty.Register("ItemsSourceBinding", typeof(Binding), typeof(GridViewComboColumn), new PropertyMetadata(null));
        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(GridViewComboColumn), new PropertyMetadata(null));
        public static readonly DependencyProperty SelectedValueMemberPathProperty = DependencyProperty.Register("SelectedValueMemberPath", typeof(string), typeof(GridViewComboColumn), new PropertyMetadata(null));
        public static readonly DependencyProperty IsComboBoxEditableProperty = DependencyProperty.Register("IsComboBoxEditable", typeof(bool), typeof(GridViewComboColumn), new PropertyMetadata(false));

        #region Row-relative per-row item sources

        public const string CellAutomationIdPrefix = "GridViewCombo.Cell.";
        public const string EditorAutomationIdPrefix = "GridViewCombo.Editor.";
        public const string ItemAutomationIdPrefix = "ComboItem.";

        public GridViewComboColumn()
        {
            // Shared settings are kept so ApplyColumnSettings can switch back to them after a
            // per-row template was used.
            _settings = new ComboBoxEditSettings
            {
                IsTextEditable = false,
                ImmediatePopup = true,
            };
            EditSettings = _settings;
            // Settings are applied again on Loaded because bound values may not have arrived at
            // OnInitialized.
            Loaded += OnLoaded;
        }

        public System.Collections.IEnumerable ItemsSource
        {
            get => (System.Collections.IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public Binding ItemsSourceBinding
        {
            get => (Binding)GetValue(ItemsSourceBindingProperty);
            set => SetValue(ItemsSourceBindingProperty, value);
        }

        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        public string SelectedValueMemberPath
        {
            get => (string)GetValue(SelectedValueMemberPathProperty);
            set => SetValue(SelectedValueMemberPathProperty, value);
        }

        public bool IsComboBoxEditable
        {
            get => (bool)GetValue(IsComboBoxEditableProperty);
            set => SetValue(IsComboBoxEditableProperty, value);
        }

        /// <summary>
        /// Pushes the edited value back to the row as it changes instead of only at
        /// commit time. See <see cref="UpdateOnItemChanged"/>.
        /// </summary>
        public bool UpdateOnItemChanged { get; set; }

        /// <summary>AutomationId for a row's read-only combo text block; keyed by the bound field's field name.</summary>
        public static string CellAutomationId(string fieldName) => CellAutomationIdPrefix + (fieldName ?? string.Empty);

        /// <summary>AutomationId for a row's combo editor; keyed by the bound field's field name.</summary>
        public static string EditorAutomationId(string fieldName) => EditorAutomationIdPrefix + (fieldName ?? string.Empty);

        /// <summary>AutomationId for a combo item, keyed by the item's code/name (the value the combo selects).</summary>
        public static string ItemAutomationId(string value) => ItemAutomationIdPrefix + value;

        /// <summary>Binds the combo's item source to a path relative to the edited row (e.g. <c>AllowableValues</c>).</summary>
        public static string GetRowItemsSourcePath(DependencyObject d) => (string)d.GetValue(RowItemsSourcePathProperty);

        /// <summary>Sets the combo's item source to a path relative to the edited row (e.g. <c>AllowableValues</c>).</summary>
        public static void SetRowItemsSourcePath(DependencyObject d, string value) => d.SetValue(RowItemsSourcePathProperty, value);

        public static readonly DependencyProperty RowItemsSourcePathProperty =
            DependencyProperty.RegisterAttached(
                "RowItemsSourcePath",
                typeof(string),
                typeof(GridViewComboColumn),
                new PropertyMetadata(null, OnRowItemsSourcePathChanged));

        /// <summary>
        /// Handlers are removed first so repeated path changes never stack duplicate subscriptions.
        /// A null path leaves the editor unhooked and its items untouched.
        /// </summary>
        private static void OnRowItemsSourcePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not LookUpEditBase editor)
                return;

            editor.DataContextChanged -= OnRowEditorDataContextChanged;
            editor.Loaded -= OnRowEditorLoaded;

            if (e.NewValue is string)
            {
                editor.DataContextChanged += OnRowEditorDataContextChanged;
                // Covers an editor materialized after the arrival of its DataContext.
                editor.Loaded += OnRowEditorLoaded;
            }

            UpdateRowItemsSource(editor);
        }

        private static void OnRowEditorDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) =>
            UpdateRowItemsSource((LookUpEditBase)sender);

        private static void OnRowEditorLoaded(object sender, RoutedEventArgs e) =>
            UpdateRowItemsSource((LookUpEditBase)sender);

        /// <summary>
        /// With no path set, the current ItemsSource is kept. A path that does not resolve sets
        /// ItemsSource to null.
        /// </summary>
        private static void UpdateRowItemsSource(LookUpEditBase editor)
        {
            var path = GetRowItemsSourcePath(editor);
            if (path == null)
                return;

            editor.ItemsSource = RowItemsPath.Resolve(editor.DataContext, path);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            ApplyColumnSettings();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Apply here (after initialization) so a data-bound DisplayMemberPath isn't
            // overwritten by the ComboBoxEditSettings default property value.
            ApplyColumnSettings();

            // Removing before adding keeps one ShownEditor handler when the column loads more than
            // once.
            if (UpdateOnItemChanged && View is GridViewBase viewForHook)
            {
                viewForHook.ShownEditor -= OnShownEditor;
                viewForHook.ShownEditor += OnShownEditor;
            }
        }

        internal void ApplyColumnSettings()
        {
            _settings.DisplayMember = DisplayMemberPath;
            _settings.ValueMember = SelectedValueMemberPath;
            _settings.IsTextEditable = IsComboBoxEditable;

            // A binding set in XAML on ItemsSourceBinding is found through its expression, so the
            // property value alone can be null even when bound.
            var rowBinding = ItemsSourceBinding ?? GetItemsSourceBindingFromExpression(ItemsSourceBindingProperty);
            // A binding with no explicit source resolves against the row, so one shared settings
            // object cannot serve every row.
            if (rowBinding != null && IsRowRelative(rowBinding))
            {
                // Per-row item sources: one combo per row, each over its own item collection.
                EditSettings = null;
                CellEditTemplate = CreateRowEditTemplate(rowBinding);
                // Keep the row-context editor off display (re)binds, see CreateCellTemplate.
                CellTemplate = CreateCellTemplate(rowBinding.Path?.Path);
                return;
            }

            // Clears the text-only template a prior per-row setup left, so the shared editor
            // displays cells again.
            CellTemplate = null;
            EditSettings = _settings;

            // A cloned binding is attached to the settings object. Otherwise the column's own
            // evaluated value would be copied once and go stale.
            var itemsBinding = rowBinding ?? GetItemsSourceBindingFromExpression(ItemsSourceProperty);
            if (itemsBinding != null)
            {
                BindingOperations.SetBinding(_settings, ComboBoxEditSettings.ItemsSourceProperty, itemsBinding);
                return;
            }

            // A plain value is copied only when no binding exists. Setting a value here would
            // replace a binding on the settings object.
            if (ItemsSource != null)
            {
                _settings.ItemsSource = ItemsSource;
            }
        }

        /// <summary>
        /// Only bindings that take their source from the DataContext count as row-relative. Source,
        /// RelativeSource or ElementName all point elsewhere.
        /// </summary>
        private static bool IsRowRelative(Binding binding) =>
            binding.Source == null && binding.RelativeSource == null && string.IsNullOrEmpty(binding.ElementName);

        private DataTemplate CreateRowEditTemplate(Binding rowBinding)
        {
            var rowPath = rowBinding.Path?.Path;

            var comboFactory = new FrameworkElementFactory(typeof(ComboBoxEdit));
            // Name: GridColumn.SyncCellFocus FindName's this template for keyboard focus.
            comboFactory.Name = "PART_Editor";
            // The name is set both on the factory and as a property, so FindName and direct name
            // lookups both find the editor.
            comboFactory.SetValue(FrameworkElement.NameProperty, "PART_Editor");
            comboFactory.SetValue(AutomationProperties.AutomationIdProperty, EditorAutomationId(FieldName));
            comboFactory.SetValue(LookUpEditBase.DisplayMemberProperty, DisplayMemberPath);
            comboFactory.SetValue(LookUpEditBase.ValueMemberProperty, SelectedValueMemberPath);
            comboFactory.SetValue(ButtonEdit.IsTextEditableProperty, IsComboBoxEditable);
            comboFactory.SetValue(LookUpEditBase.ImmediatePopupProperty, true);
            // Keeps the selected value shown as plain text instead of through the item template
            // with its automation stamping.
            comboFactory.SetValue(LookUpEditBase.ApplyItemTemplateToSelectedItemProperty, false);
            comboFactory.SetValue(LookUpEditBase.ItemTemplateProperty, CreateItemTemplate());
            // A row path such as "AllowableValues" becomes "RowData.Row.AllowableValues". An empty
            // path or "." becomes "RowData.Row", the row itself.
            comboFactory.SetValue(RowItemsSourcePathProperty, RowItemsPath.ForRowPath(rowPath));

            var template = new DataTemplate { VisualTree = comboFactory };
            template.Seal();
            return template;
        }

        // Idle rows show text only. Leaving rows in combo/edit display mode has the cell
        // EDITOR materialize its row-context template editor on display (re)binds; the
        // template combo's own DataContext changes, resolves a different editor instance,
        // and cell edit then targets that editor while the display keeps the original and
        // shows lookup keys.
        private DataTemplate CreateCellTemplate(string rowPath)
        {
            var textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
            // With no FieldName, the cell shows the row object's own text, from its ToString.
            var path = string.IsNullOrEmpty(FieldName) ? "RowData.Row" : "RowData.Row." + FieldName;
            if (!string.IsNullOrEmpty(DisplayMemberPath) && DisplayMemberPath != SelectedValueMemberPath)
            {
                // The field holds the value member, so the text is the display member of the row
                // item whose value matches it, as the combo shows it.
                var text = new MultiBinding { Converter = ComboItemDisplayTextConverter.Instance, ConverterParameter = new[] { SelectedValueMemberPath, DisplayMemberPath } };
                text.Bindings.Add(new Binding(path));
                text.Bindings.Add(new Binding(RowItemsPath.ForRowPath(rowPath)));
                textBlockFactory.SetBinding(TextBlock.TextProperty, text);
            }
            else
                textBlockFactory.SetBinding(TextBlock.TextProperty, new Binding(path));
            // Idle rows don't hit-test: the row template must see the mouse so the grid
            // paints its SelectedACell highlight across the selected row.
            textBlockFactory.SetValue(UIElement.IsHitTestVisibleProperty, false);
            textBlockFactory.SetValue(AutomationProperties.AutomationIdProperty, CellAutomationId(FieldName));

            var template = new DataTemplate { VisualTree = textBlockFactory };
            template.Seal();
            return template;
        }

        private DataTemplate CreateItemTemplate()
        {
            var textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
            // With no DisplayMemberPath, items are expected to expose a Name property.
            var path = string.IsNullOrEmpty(DisplayMemberPath) ? "Name" : DisplayMemberPath;
            textBlockFactory.SetBinding(TextBlock.TextProperty, new Binding(path));

            // Stamp an AutomationId on each item keyed by the item's business value (its
            // code/name, i.e. the value the combo selects) so functional-test automation can
            // select items by value. The converter reads the item's own Code/Name and inherits
            // the DataContext through the item-template container chain.
            textBlockFactory.SetBinding(AutomationProperties.AutomationIdProperty, new Binding
            {
                Converter = ComboItemAutomationIdConverter.Instance
            });

            var template = new DataTemplate { VisualTree = textBlockFactory };
            template.Seal();
            return template;
        }

        private void OnShownEditor(object sender, EditorEventArgs e)
        {
            // The view raises ShownEditor for every column, so other columns' editors are ignored
            // here.
            if (e.Column != this || !UpdateOnItemChanged)
                return;

            var editor = e.Editor;
            var comboBox = editor as ComboBoxEdit;
            // Free-text combos are skipped, since posting on each keystroke would commit partial
            // text.
            if (comboBox == null || comboBox.IsTextEditable == true)
                return;

            if (Cards.Services.FunctionalTestMode.IsEnabled && !string.IsNullOrEmpty(FieldName))
            {
                AutomationProperties.SetAutomationId(comboBox, EditorAutomationId(FieldName));
            }

            var view = sender as GridViewBase;
            if (view == null)
                return;

            comboBox.EditValueChanged -= OnComboEditValueChanged;
            comboBox.EditValueChanged += OnComboEditValueChanged;

            // The local handler captures this combo and view. It removes itself, along with the
            // value hook, once this editor hides, so a recycled editor never keeps posting.
            view.HiddenEditor -= Nested;
            view.HiddenEditor += Nested;

            void Nested(object s, EditorEventArgs args)
            {
                if (args.Editor != comboBox)
                    return;

                comboBox.EditValueChanged -= OnComboEditValueChanged;
                view.HiddenEditor -= Nested;
            }
        }

        private Binding GetItemsSourceBindingFromExpression(DependencyProperty property)
        {
            var expression = GetBindingExpression(property);
            var parentBinding = expression?.ParentBinding;
            if (parentBinding == null)
                return null;

            // The clone is forced OneWay because the item list is only read and never written back
            // to the source.
            var clonedBinding = BindingFunctions.CloneBinding(parentBinding, null);
            clonedBinding.Mode = BindingMode.OneWay;
            return clonedBinding;
        }

        private void OnComboEditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (sender is not ComboBoxEdit comboBox || comboBox.IsTextEditable == true)
                return;

            // PostEditor commits the selection to the row at once instead of waiting for the cell
            // to lose focus.
            View?.PostEditor();
        }
        #endregion
    }

    public sealed class ComboItemDisplayTextConverter : IValueConverter, IMultiValueConverter
    {
        public static readonly ComboItemDisplayTextConverter Instance = new ComboItemDisplayTextConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Values are the stored value and the row's items; the parameter holds the value and
        /// display member paths. An empty value member path means the item itself is stored. With
        /// no matching item the stored value's own text is shown.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var value = values[0] == DependencyProperty.UnsetValue ? null : values[0];
            if (parameter is string[] paths && values[1] is System.Collections.IEnumerable items)
            {
                foreach (var item in items)
                {
                    var itemValue = string.IsNullOrEmpty(paths[0]) ? item : RowItemsPath.Resolve(item, paths[0]);
                    if (Equals(itemValue, value))
                        return RowItemsPath.Resolve(item, paths[1])?.ToString() ?? string.Empty;
                }
            }
            return Convert(value, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Converts a combo item into the AutomationId its presenter element carries, keyed by
    /// the item's business value (the Code the selection stores, falling back to Name) so a
    /// functional test can select `ComboItem.&lt;value&gt;`. Negative-binds (leaves the
    /// element unset) for values without a Code/Name.
    /// </summary>
    public sealed class ComboItemAutomationIdConverter : IValueConverter
    {
        public static readonly ComboItemAutomationIdConverter Instance = new ComboItemAutomationIdConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return DependencyProperty.UnsetValue;

            var type = value.GetType();
            // Code wins over Name. Only non-blank strings count, so an item whose Code is blank
            // falls back to its Name.
            if (type.GetProperty("Code")?.GetValue(value) is string code && !string.IsNullOrWhiteSpace(code))
                return GridViewComboColumn.ItemAutomationId(code);

            if (type.GetProperty("Name")?.GetValue(value) is string name && !string.IsNullOrWhiteSpace(name))
                return GridViewComboColumn.ItemAutomationId(name);

            // Leaving the id unset, instead of using an empty one, keeps items with no Code or
            // Name from all sharing the bare prefix.
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
