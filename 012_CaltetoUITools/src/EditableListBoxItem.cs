using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools.Controls;

namespace Calteto.UI.Tools
    {
    /// <summary>
    /// Represents an individual entry in an <see cref="EditableListBox"/>.
    /// </summary>
    /// <remarks>This class inherits from <see cref="Control"/>.</remarks>
    public class EditableListBoxItem : Control
        {
        #region Constants

        private BaseListControl listbox;
        #endregion
        #region Fields

        #region Attached Properties

        /// <summary>
        /// Identifies the <see cref="IsSelected"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected"
        , typeof (Boolean)
            , typeof (EditableListBoxItem)
        , new PropertyMetadata(false, ValueChanged));

        /// <summary>
        /// Identifies the <see cref="Content"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content"
        , typeof (Object)
            , typeof (EditableListBoxItem)
        , new PropertyMetadata());

        
        /// <summary>
        /// Identifies the <see cref="Index"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IndexProperty = DependencyProperty.Register("Index"
        , typeof (Int32)
            , typeof (EditableListBoxItem)
        , new PropertyMetadata(0, ValueChanged));

        /// <summary>
        /// Identifies the <see cref="Source"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source"
        , typeof (Object)
        , typeof (EditableListBoxItem)
        , new PropertyMetadata(null, ValueChanged));

        /// <summary>
        /// Identifies the <see cref="IsCurrentBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsCurrentBrushProperty = DependencyProperty.Register("IsCurrentBrush"
        , typeof (Brush)
            , typeof (EditableListBoxItem)
        , new PropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="NormalBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NormalBrushProperty = DependencyProperty.Register("NormalBrush"
        , typeof (Brush)
            , typeof (EditableListBoxItem)
        , new PropertyMetadata());

        #endregion
        #region Private

        private bool _isCurrent;
        private TextBlock _displayItem;
        #endregion
        #endregion
        #region Constructors

        internal EditableListBoxItem(BaseListControl list)
            {
            // Every member that reaches the list relies on it being set here.
            if (list == null)
                throw new ArgumentNullException("list", "can not be null");

            this.listbox = list;

            // Makes the theme look up a style keyed by this type rather than by Control.
            DefaultStyleKey = typeof (EditableListBoxItem);
            }
        #endregion
        #region Attached Properties


        #region Display / Edit

        // used for testing length of time between clicks
        //
        long lastTicks;

        // get a time span of 1 second
        readonly TimeSpan ONESECOND = new TimeSpan(0, 0, 1);
        //
        // determines if the present object is a child of item
        //
        private Boolean IsParentOf(FrameworkElement editItem, DependencyObject focus)
            {
            if (focus == editItem)
                return true;

            DependencyObject newFocus = focus.GetParent();

            if (newFocus == null)
                return false;

            return IsParentOf(editItem, newFocus);
            }
        /// <summary>
        /// Gets the TextBlock used when Displaying list items
        /// </summary>
        TextBlock displayItem
            {
            get
                {
                if (_displayItem == null)
                    {
                    this._displayItem = new TextBlock();
                    // A binding with no path binds Text to the data context itself, which
                    // DisplayValue sets to the list value.
                    this._displayItem.SetBinding(TextBlock.TextProperty, new Binding());
                    }

                return _displayItem;
                }
            }
     

        #region IsSelected Property

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="EditableListBoxItem"/> is selected.
        /// </summary>
        public Boolean IsSelected
            {
            get { return (Boolean) GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
            }
        #endregion
       
        #endregion
        #region Methods

        /// <summary>
        /// When overridden in a derived class, is invoked whenever the Template 
        /// property value changes.
        /// </summary>
        public override void OnApplyTemplate()
            {
            base.OnApplyTemplate();

            // Shows the list value once the template has been applied.
            DisplayValue();
            }

        bool HasFocus
            {
            get;
            set;
            }
        #region Mouse & Keyboard
        /// <summary>
        /// Invoked when an unhandled MouseLeftButtonDown routed event 
        /// reaches an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">An <see cref="T:System.Windows.Input.MouseButtonEventArgs"/> object that contains event data.</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
            {
            Boolean ShiftKeyDown = ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift);
            Boolean ControlKeyDown = ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control);

            // The selection state is read before this click changes it. The fast-click test below
            // therefore opens the editor only when the item was already selected, and the first
            // click on an unselected item just selects it.
            Boolean IsSelected = this.IsSelected;

            if (!HasFocus)
                Focus();

            // Control-click deselects a selected item, and any click selects an unselected one. A
            // plain or Shift click on a selected item leaves it selected.
            if (IsSelected && ControlKeyDown)
                this.IsSelected = false;
            else if (!IsSelected)
                this.IsSelected = true;

            // The list receives this item, whether Shift or Control is held, and separately
            // whether Shift is held.
            listbox.SetCurrent(this, ShiftKeyDown || ControlKeyDown, ShiftKeyDown);

            // look for a fast double click

            // measure the time since last click
            TimeSpan elapsed = new TimeSpan(DateTime.Now.Ticks - lastTicks);

            // if it was fast and the item was previously selected, then an edit is called for
            if ((elapsed < ONESECOND) && IsSelected && !ControlKeyDown)
                {
                // Ticks are 100 ns, so ONESECOND is 10,000,000 ticks. Clicks 0.4 s apart give
                // 4,000,000 and open the editor. On the first click lastTicks is 0, so the span
                // reaches back to year 1 and never qualifies.
                DisplayEditor();
                // Resetting to 0 means the next click is again measured from year 1 and cannot
                // count as another fast click.
                lastTicks = 0;
                }
            else
                lastTicks = DateTime.Now.Ticks;

            base.OnMouseLeftButtonDown(e);
            }
        /// <summary>
        /// Called when a focus is lost in an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">The event data for the event.</param>
        protected override void OnLostFocus(RoutedEventArgs e)
            {
            // this is the flow when leaving an listItem in edit mode
            //

            // get the focused element
            DependencyObject currentFocus = FocusManager.GetFocusedElement(Application.Current.MainWindow) as DependencyObject;

            // if still editing, but focus is not on a child...
            if (IsEditing && !ParentEX.IsChildOf(currentFocus, this))
                {
                // ...assume edits are complete, save the value
                CommitEdit();
                HasFocus = false;
                }

            // pass the event on
            base.OnLostFocus(e);
            }

        /// <summary>
        /// Called when a focus is gained in an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">The event data for the event.</param>
        protected override void OnGotFocus(RoutedEventArgs e)
            {
            HasFocus = true;

            base.OnGotFocus(e);
            }

        #endregion
        #region Edits
        bool IsEditing
            {
            get
                {
                // An item counts as editing exactly when its Content is the list's shared editor
                // element.
                return this.Content == editItem;
                }
            }

        FrameworkElement editItem
            {
            get
                {
                return listbox.EditItem;
                }
            }

        /// <summary>
        /// The editor element comes from the list and is shared by every item. Its data context is
        /// replaced with a CellValue for this item's index on every call, even when this item is
        /// already editing.
        /// </summary>
        internal void DisplayEditor()
            {
            // replace the item data context (usually already correct)
            editItem.DataContext = new CellValue(GetListValue(), this);

            // if not already editing
            //
            if (Content != editItem)
                {
                Content = editItem;

                // assume control has focus
                listbox.SetEditor(this);

                Action selectEditor = this.SelectEditor;
                // Focusing is queued on the dispatcher, so it runs after the current mouse
                // handling has finished rather than inside it.
                Dispatcher.BeginInvoke(selectEditor);

                // Raised only when switching into the editor, not when an item that is already
                // editing is entered again.
                listbox.RaiseItemEditBegin(this);
                }
            }

        #region Content Property

        public object Content
            {
                get { return GetValue(ContentProperty); }
                set { SetValue(ContentProperty, value); }
            }
        #endregion

        void SelectEditor()
            {
            if (editItem is TextBox)
                {
                TextBox TI = editItem as TextBox;

                TI.Focus();
                TI.SelectAll();
                }

            if (editItem is Control)
                {
                (editItem as Control).Focus();
                }
            }


        /// <summary>
        /// transfer data into the items display printout
        /// </summary>
        internal void DisplayValue()
            {
            // set the viewing value
            displayItem.DataContext = GetListValue();

            // if not already displaying
            //
            if (Content != displayItem)
                {
                Content = displayItem;
                }
            }

        bool CommitEdit()
            {
            if (Content == editItem)
                {
                CellValue cell = editItem.DataContext as CellValue;

                // If the editor's context is not a CellValue, the editor stays shown and false is
                // returned without raising ItemEditEnded.
                if (cell != null)
                    {
                    // data has been edited
                    DisplayValue();
                    // DisplayValue must run first, because UpdateValue inside CommitValue
                    // refreshes the text only while the text block is the content. CellValue has
                    // already written each change to the list, and this writes the final value
                    // once more.
                    CommitValue(cell);

                    listbox.RaiseItemEditEnded(this);
                    return true;
                    }
                }

            return false;
            }

        internal void CommitValue(CellValue cellData)
            {
            SetListValue(cellData.Value);
            UpdateValue();
            }
        void SetListValue(object value)
            {
            dSource.SetListValue(value, Index, DataMember, Converter);
            }

        protected override void OnKeyDown(KeyEventArgs e)
            {
            // Return commits only while editing. Handled is set only when a commit happened, so in
            // other cases Return keeps routing.
            if (e.Key == Key.Return)
                e.Handled = CommitEdit();

            base.OnKeyDown(e);
            }
        #endregion
        #region List Events
        // Handle the ListChanged events of the list
        #region Index Property

        /// <summary>
        /// Gets or sets a value indicating the Liststbox position that this <see cref="EditableListBoxItem"/> represents.
        /// </summary>
        /// <value>An integer indicating the position in the list.</value>
        public Int32 Index
            {
            get { return (Int32) GetValue(IndexProperty); }
            set { SetValue(IndexProperty, value); }
            }
        #endregion
        #region Source Property

        /// <summary>
        /// For internal use only.
        /// </summary>
        public Object Source
            {
            get
                {
                return GetValue(SourceProperty);
                }
            set
                {
                (this as dynamic).SetValue(SourceProperty, value);
                }
            }

        /// <summary>
        /// For internal use only.
        /// </summary>
        internal Object Item
            {
            get
                {
                dynamic IList = Source;
                int index = Index;

                // Source is used dynamically and must supply Count and an indexer. A null source
                // or an index outside 0..Count-1 yields null.
                if (IList != null && (index >= 0) && index < IList.Count)
                    return IList[index];

                return null;
                }
            }
        #endregion


        /// <summary>
        /// Refreshes the displayed value when the source or index changes.
        /// </summary>
        private void ListChanged()
            {
            this.DisplayValue();
            }
        #endregion
        #region Appearence

        #region Helpers

        /// <summary>
        /// finalize the display of the list based upon its state of various flags
        /// </summary>
        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
            EditableListBoxItem thisItem = d as EditableListBoxItem;

            if (thisItem != null)
                {
                // A new Source or Index reads the value again and puts the text block back as
                // content. An open editor is dropped without CommitEdit, so ItemEditEnded is not
                // raised.
                if ((e.Property == SourceProperty) || (e.Property == IndexProperty))
                    {
                    // item
                    thisItem.ListChanged();
                    }
                else if (e.Property == IsSelectedProperty)
                    {
                    // selected value
                    if (thisItem.IsSelected)
                        thisItem.Select();
                    else
                        thisItem.DeSelect();
                    }
                }
            }
        #endregion
        /// <summary>
        /// Gets or sets the border brush when <see cref="IsCurrent"/> is true.
        /// </summary>
        /// <value>The is current brush.</value>
        public Brush IsCurrentBrush
            {
            get { return (Brush) GetValue(IsCurrentBrushProperty); }
            set { SetValue(IsCurrentBrushProperty, value); }
            }

        /// <summary>
        /// Gets or sets the border brush when <see cref="IsCurrent"/> is false.
        /// </summary>
        /// <value>The normal brush.</value>
        public Brush NormalBrush
            {
            get { return (Brush) GetValue(NormalBrushProperty); }
            set { SetValue(NormalBrushProperty, value); }
            }

        internal bool IsCurrent
            {
            get
                {
                return _isCurrent;
                }
            set
                {
                // Brushes are applied only when IsCurrent flips. Changing IsCurrentBrush or
                // NormalBrush afterwards leaves the border unchanged until the next flip.
                if (value != _isCurrent)
                    {
                    _isCurrent = value;

                    if (_isCurrent)
                        this.BorderBrush = IsCurrentBrush;
                    else
                        this.BorderBrush = NormalBrush;
                    }
                }
            }

        void Select()
            {
            this.Background = listbox.SelectedItemBackground;
            }

        void DeSelect()
            {
            this.Background = listbox.ItemBackground;
            }
        #endregion
        #region Read Only

        public IValueConverter Converter
            {
            get
                {
                if (listbox != null)
                    return this.listbox.Converter;

                return null;
                }
            }
        private DynamicItemsSource dSource
            {
            get
                {
                if (listbox != null)
                    return this.listbox.dSource;

                return null;
                }
            }
        string DataMember
            {
            get
                {
                if (listbox != null)
                    return this.listbox.DataMember;

                return null;
                }
            }
        object GetListValue()
            {
            return dSource.GetListValue(Index, DataMember, Converter);
            }

        internal object ListItem()
            {
            return dSource.GetListMember(Index);
            }

        internal object GetContext()
            {
            return this.listbox.DataContext;
            }

        protected internal void UpdateValue()
            {
            // Nothing is refreshed while the editor is showing.
            if (Content == displayItem)
                {
                // update the output value
                object obj = GetListValue();

                // Non-string values are always shown through ToString. Strings are assigned only
                // when they differ from the current text.
                if (!(obj is string))
                    displayItem.DataContext = obj;

                string editvalue = obj as string;

                if (editvalue != null)
                    {
                    // insert changed value
                    if (displayItem.Text != editvalue)
                        displayItem.DataContext = editvalue;
                    }
                }
            }
        #endregion
        #endregion
        #endregion

        }
    }
