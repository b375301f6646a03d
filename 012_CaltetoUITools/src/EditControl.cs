/*
 * A WPF control that shows a read-only view element while idle and swaps in an editor while
 * IsEditing is true, using its Content property as the slot for whichever element is current.
 * Keyboard focus on the control, or a mouse press that focuses it, starts editing. Escape, Enter
 * or focus leaving the control and its own popup ends editing. When IsEditing turns false,
 * LoadView pushes the editor's pending text to Value unless the edit was cancelled, then
 * OnEditEnded raises EditCommited and EditEnded. The watermark is recomputed whenever Value or
 * Content changes, and counts null, empty strings, zero and default struct values as empty.
 * Subclasses can override GetEditElement and GetViewElement to supply other elements while keeping
 * this flow.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DevExpress.Xpf.Editors;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools.Annotations;
using Calteto.UI.Tools.Editors;

namespace Calteto.UI.Tools
{
    public class EditControl : Control, INotifyPropertyChanged
    {
        /// <summary>
        /// Copied into every EditBegin, EditCommited and EditCancelled argument object so handlers
        /// can tell multi-edits apart; nothing else in this class reads it.
        /// </summary>
        public bool IsMultiEdit { get; set; }

        public EditControl()
        {
            // HeaderText is taken from the template part named HeaderTextBox if one is found;
            // otherwise it stays null.
            InitParts();
        }

        /// <summary>
        /// Plain CLR property, so it is only read when GetEditElement builds a new editor; changing
        /// it during an edit does not affect the open editor.
        /// </summary>
        public CharacterCasing CharacterCasing { get; set; }

        /// <summary>
        /// Holds whichever element is on show; LoadEditor and LoadView both replace it, and each
        /// change recomputes the watermark.
        /// </summary>
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(nameof(Content),
            typeof(object), typeof(EditControl),
            new PropertyMetadata(null, ContentChanged));

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        private static void ContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is EditControl ec)
            {
                ec.OnContentChanged(e.OldValue, e.NewValue);
            }
        }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
            UpdateWatermarkVisibilityAsync();

        }

        /// <summary>
        /// Handlers receive EditCommittedEventArgs carrying the DataContext, the last segment of
        /// the Value binding path and IsMultiEdit, the same shape as the commit and begin events.
        /// </summary>
        public static readonly RoutedEvent EditCancelledEvent =
            EventManager.RegisterRoutedEvent("EditCancelled", RoutingStrategy.Bubble, typeof(EditComittedEventHandler),
                typeof(EditControl));

        /// <summary>
        /// Called only from CancelAndEndEdit, after IsEditing has already switched back to the
        /// view.
        /// </summary>
        protected virtual void RaiseEditCancelledEvent()
        {
            var e = new EditCommittedEventArgs(EditCancelledEvent, DataContext)
            { Property = ValuePath, IsMultiEdit = IsMultiEdit };
            RaiseEvent(e);
        }

        public event RoutedEventHandler EditCancelled
        {
            add { AddHandler(EditCancelledEvent, value); }
            remove { RemoveHandler(EditCancelledEvent, value); }
        }

        /// <summary>
        /// Raised from CommitEdit, so it fires only when the edit was not cancelled.
        /// </summary>
        public static readonly RoutedEvent EditCommitedEvent = EventManager.RegisterRoutedEvent("EditCommited",
            RoutingStrategy.Bubble, typeof(EditComittedEventHandler), typeof(EditControl));

        public event EditComittedEventHandler EditCommited
        {
            add { AddHandler(EditCommitedEvent, value); }
            remove { RemoveHandler(EditCommitedEvent, value); }
        }

        protected virtual void RaiseEditCommittedEvent()
        {
            var e = new EditCommittedEventArgs(EditCommitedEvent, DataContext)
            { Property = ValuePath, IsMultiEdit = IsMultiEdit };
            RaiseEvent(e);
        }

        /// <summary>
        /// Raised from IsEditingChanged once the editor is loaded, and only on a control that is
        /// not read-only.
        /// </summary>
        public static readonly RoutedEvent EditBeginEvent = EventManager.RegisterRoutedEvent("EditBegin",
            RoutingStrategy.Bubble, typeof(EditComittedEventHandler), typeof(EditControl));

        public event EditComittedEventHandler EditBegin
        {
            add { AddHandler(EditBeginEvent, value); }
            remove { RemoveHandler(EditBeginEvent, value); }
        }

        protected virtual void RaiseEditBeginEvent()
        {
            var e = new EditCommittedEventArgs(EditBeginEvent, DataContext)
            { Property = ValuePath, IsMultiEdit = IsMultiEdit };
            RaiseEvent(e);
        }

        /// <summary>
        /// Zero is the default and is passed through as-is to the EditBox when it is built.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength",
            typeof(int), typeof(EditControl), new PropertyMetadata(0));

        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }

        /// <summary>
        /// Starts collapsed; HeaderChanged turns it visible the first time a Header is assigned,
        /// unless this property is bound.
        /// </summary>
        public static readonly DependencyProperty HeaderVisibilityProperty =
            DependencyProperty.Register("HeaderVisibility",
                typeof(Visibility),
                typeof(EditControl), new PropertyMetadata(Visibility.Collapsed));

        public Visibility HeaderVisibility
        {
            get => (Visibility)GetValue(HeaderVisibilityProperty);
            set => SetValue(HeaderVisibilityProperty, value);
        }

        /// <summary>
        /// Copied into both the view TextBlock and the EditBox at the moment each is created.
        /// </summary>
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping",
            typeof(TextWrapping), typeof(EditControl), new PropertyMetadata(TextWrapping.Wrap));

        public TextWrapping TextWrapping
        {
            get => (TextWrapping)GetValue(TextWrappingProperty);
            set => SetValue(TextWrappingProperty, value);
        }


        public static readonly DependencyProperty ShowBorderOnMouseOverProperty =
            DependencyProperty.Register("ShowBorderOnMouseOver", typeof(bool), typeof(EditControl),
                new PropertyMetadata(false));

        public bool ShowBorderOnMouseOver
        {
            get => (bool)GetValue(ShowBorderOnMouseOverProperty);
            set => SetValue(ShowBorderOnMouseOverProperty, value);
        }

        /// <summary>
        /// With ShowBorderOnMouseOver on, the border is drawn at 1 while the pointer is over the
        /// control and set back to 0 when it leaves.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if (ShowBorderOnMouseOver)
            {
                BorderThickness = new Thickness(1);
            }

            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (ShowBorderOnMouseOver)
            {
                BorderThickness = new Thickness(0);
            }

            base.OnMouseLeave(e);
        }

        public static readonly DependencyProperty ConverterProperty =
            DependencyProperty.Register("Converter", typeof(IValueConverter), typeof(EditControl),
                new PropertyMetadata(null));

        public IValueConverter Converter
        {
            get => (IValueConverter)GetValue(ConverterProperty);
            set => SetValue(ConverterProperty, value);
        }

        /// <summary>
        /// Together with AcceptsCtrlReturn this decides which Enter combination commits in
        /// OnKeyDown; it is also passed to the EditBox.
        /// </summary>
        public static readonly DependencyProperty AcceptsReturnProperty =
            DependencyProperty.Register("AcceptsReturn", typeof(bool), typeof(EditControl),
                new PropertyMetadata(false));

        public bool AcceptsReturn
        {
            get => (bool)GetValue(AcceptsReturnProperty);
            set => SetValue(AcceptsReturnProperty, value);
        }

        public static readonly DependencyProperty AcceptsCtrlReturnProperty = DependencyProperty.Register(
            "AcceptsCtrlReturn", typeof(bool), typeof(EditControl), new PropertyMetadata(false));

        public bool AcceptsCtrlReturn
        {
            get => (bool)GetValue(AcceptsCtrlReturnProperty);
            set => SetValue(AcceptsCtrlReturnProperty, value);
        }

        public static readonly DependencyProperty HeaderOnLeftProperty = DependencyProperty.Register("HeaderOnLeft",
            typeof(bool), typeof(EditControl), new PropertyMetadata(false));

        public bool HeaderOnLeft
        {
            get => (bool)GetValue(HeaderOnLeftProperty);
            set => SetValue(HeaderOnLeftProperty, value);
        }

        public static readonly DependencyProperty VerticalWatermarkAlignmentProperty =
            DependencyProperty.Register("VerticalWatermarkAlignment", typeof(VerticalAlignment), typeof(EditControl),
                new PropertyMetadata(VerticalAlignment.Center));

        public VerticalAlignment VerticalWatermarkAlignment
        {
            get => (VerticalAlignment)GetValue(VerticalWatermarkAlignmentProperty);
            set => SetValue(VerticalWatermarkAlignmentProperty, value);
        }

        /// <summary>
        /// Runs the watermark update immediately on the calling thread.
        /// </summary>
        protected void UpdateWatermarkVisibilityAsync()
        {
           UpdateWatermarkVisibility();
        }
        public TextBlock HeaderText { get; set; }
        #region Header
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(EditControl), new PropertyMetadata(null, HeaderChanged));
        public string Header
        {
            get
            {
                return (string)GetValue(HeaderProperty);
            }
            set
            {
                SetValue(HeaderProperty, value);
            }
        }
        /// <summary>
        /// Acts only on the null-to-value transition: setting Header from null to "Name" shows the
        /// header, but later setting it back to null does not hide it again. A binding on
        /// HeaderVisibility takes precedence and is left alone.
        /// </summary>
        private static void HeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue == null && e.NewValue != null)
            {
                if (d is EditControl ec && ec.GetBindingExpression(HeaderVisibilityProperty) == null)
                {
                    ec.HeaderVisibility = Visibility.Visible;
                }
            }
        }
        #endregion //Header

        private void InitParts()
        {
            HeaderText = GetTemplateChild("HeaderTextBox") as TextBlock;

        }


        #region header font size

        public static readonly DependencyProperty HeaderFontSizeProperty =
            DependencyProperty.Register("HeaderFontSize", typeof(double), typeof(EditControl),
                new PropertyMetadata(12.0));

        public double HeaderFontSize
        {
            get => (double)GetValue(HeaderFontSizeProperty);
            set => SetValue(HeaderFontSizeProperty, value);
        }
        #endregion //header font size

        public static readonly DependencyProperty HeaderFontWeightProperty = DependencyProperty.Register(
            "HeaderFontWeight", typeof(FontWeight), typeof(EditControl), new PropertyMetadata(FontWeights.Regular));

        public FontWeight HeaderFontWeight
        {
            get => (FontWeight)GetValue(HeaderFontWeightProperty);
            set => SetValue(HeaderFontWeightProperty, value);
        }


        /// <summary>
        /// Registered under the name "HandleMouseDown" and exposed through the HandleMouseDown
        /// property below.
        /// </summary>
        public static readonly DependencyProperty StopMouseDownProperty =
            DependencyProperty.Register("HandleMouseDown", typeof(bool),
                typeof(EditControl), new PropertyMetadata(false));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly",
            typeof(bool), typeof(EditControl), new PropertyMetadata(false, IsReadOnlyChanged));

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        /// <summary>
        /// A read-only control is removed from the tab order so Tab cannot land on it;
        /// IsEditingChanged also restores this after each edit.
        /// </summary>
        private static void IsReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is EditControl ec)
            {
                ec.IsTabStop = !ec.IsReadOnly;
            }

        }
        /// <summary>
        /// Only focus landing on the control itself starts editing; focus moving into its child
        /// editor has a different NewFocus and does not re-trigger the edit.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);

            if (e.NewFocus == this)
            {
                IsEditing = true;
            }
        }



        /// <summary>
        /// Walks upward from the child's parent until the tree ends, so passing the same element as
        /// child and parent returns false. Non-DependencyObject inputs also return false.
        /// </summary>
        protected bool IsChildOf(IInputElement child, IInputElement parent)
        {
            if (child is DependencyObject c && parent is DependencyObject p)
            {
                var curParent = VisualTreeEX.GetParent(c);
                while (curParent != null)
                {
                    if (ReferenceEquals(curParent, p))
                    {
                        return true;
                    }

                    curParent = VisualTreeEX.GetParent(curParent);
                }
            }

            return false;
        }

        private void RaiseResize()
        {
        }

        /// <summary>
        /// Base handling runs first, before any decision about leaving edit mode.
        /// </summary>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            RootLostKeyboardFocus(e);

            // If keyboard focus merely moved to another element inside this EditControl
            // (e.g. from the editor into its embedded popup), keep editing.
            if (IsKeyboardFocusWithin)
            {
                return;
            }

            // If the focus moved into the Content's own popup (which lives outside this control in the
            // visual tree), do not leave edit mode - the user is interacting with the drop-down.
            // When the popup closes, focus returns to the editor and normal handling resumes.
            if (e.NewFocus is DependencyObject focused && IsFocusInsideOwnPopup(focused))
            {
                return;
            }

            // An open DevExpress drop-down is closed before switching back to the view, since its
            // editor content is about to be replaced.
            if (Content is PopupBaseEdit pb && pb.IsPopupOpen)
            {
                pb.ClosePopup();
            }

            // Setting this false routes through IsEditingChanged, which loads the view, pushes or
            // drops the pending text and raises the end events.
            IsEditing = false;
        }

        /// <summary>
        /// Finds the editor that owns the popup containing the focused element, then climbs visual
        /// parents and falls back to logical parents where the visual chain breaks. It returns true
        /// only when this control is on that chain.
        /// </summary>
        private bool IsFocusInsideOwnPopup(DependencyObject focused)
        {
            var ownerEdit = PopupBaseEdit.GetPopupOwnerEdit(focused);
            if (ownerEdit == null)
            {
                return false;
            }

            for (DependencyObject node = ownerEdit; node != null; node = VisualTreeEX.GetParent(node) ?? LogicalTreeHelper.GetParent(node))
            {
                if (ReferenceEquals(node, this))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Gives subclasses that override OnLostKeyboardFocus a way to reach Control's own handling
        /// without running this class's edit-mode logic.
        /// </summary>
        protected void RootLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
        }
        /// <summary>
        /// Return handling, traced: neither flag set commits; AcceptsReturn with Ctrl commits;
        /// AcceptsCtrlReturn without Ctrl commits; AcceptsReturn alone without Ctrl does nothing
        /// here so the editor can insert a newline. The key is never marked handled here, and the
        /// base handler always runs.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if ((e.Key == Key.Escape || e.Key == Key.Return))
            {
                if (e.Key == Key.Escape)
                {
                    CancelAndEndEdit();
                }
                else
                {
                    // Any modifier combination that includes Control counts as Ctrl being held.
                    bool controlDown = (Keyboard.Modifiers & ModifierKeys.Control) > 0;
                    if ((!AcceptsReturn) && (!AcceptsCtrlReturn))
                    {
                        CommitAndEndEdit();
                    }
                    else
                    {
                        if (AcceptsReturn && controlDown)
                        {
                            // pressing ctrl+enter commits and ends editing
                            CommitAndEndEdit();
                        }
                        else if (AcceptsCtrlReturn && (!controlDown))
                        {
                            // pressing enter commits and ends editing
                            CommitAndEndEdit();
                        }
                        else if (AcceptsCtrlReturn && controlDown)
                        {
                            e.Handled = false;
                        }
                    }
                }
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Either branch runs OnEditEnded, and so CommitEdit, once; when editing, the
        /// IsEditingChanged callback makes that call.
        /// </summary>
        public void CommitAndEndEdit()
        {
            if (IsEditing)
            {
                // set this property so that event handlers can determine that
                // editing was completed successfully
                IsEditing = false;
            }
            else
            {
                // Calling IsEditing=false will cause the OnIsEditingChanged event to occur
                // which will call OnEditEnded. So, when IsEditing is false we need to
                // call OnEditEnded here to commit the edit.

                OnEditEnded();
            }
        }
        /// <summary>
        /// The cancel flag is set before IsEditing changes so both LoadView and CommitEdit skip
        /// pushing the editor text to Value. When the control is not editing, nothing happens and
        /// no event is raised.
        /// </summary>
        public void CancelAndEndEdit()
        {
            if (IsEditing)
            {
                EditCanceled();
                IsEditing = false;
                RaiseEditCancelledEvent();
            }
        }
        /// <summary>
        /// During a normal end of edit, LoadView has already pushed and cleared _editBinding, so
        /// the push here only matters when OnEditEnded is reached while an edit binding is still
        /// held.
        /// </summary>
        protected virtual void CommitEdit()
        {
            if (!_editCanceled)
            {
                _editBinding?.UpdateSource();
                RaiseEditCommittedEvent();
            }
        }
        protected bool IsEditCanceled { get => _editCanceled; }
        protected virtual void EditCanceled()
        {
            _editCanceled = true;
        }
        /// <summary>
        /// Reset to false by LoadEditor at the start of each edit session, and set to true only by
        /// EditCanceled.
        /// </summary>
        protected bool _editCanceled;
        #region HandleMouseDOwn

        public bool HandleMouseDown
        {
            get => (bool)GetValue(StopMouseDownProperty);
            set => SetValue(StopMouseDownProperty, value);
        }

        /// <summary>
        /// Base handling runs first; the event is optionally marked handled to stop it bubbling,
        /// and focus is then moved to the control, which starts editing once keyboard focus lands
        /// on it.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            RootOnMouseDown(e);

            if (HandleMouseDown)
            {
                e.Handled = true;
            }

            FocusEX.SetFocus(this);
        }

        protected void RootOnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
        }



        #endregion

        /// <summary>
        /// Not read by the code in this class.
        /// </summary>
        public static readonly DependencyProperty ViewerVisibilityProperty =
            DependencyProperty.Register("ViewerVisibility", typeof(Visibility),
                typeof(EditControl), new PropertyMetadata(Visibility.Visible));

        public Visibility ViewerVisibility
        {
            get => (Visibility)GetValue(ViewerVisibilityProperty);
            set => SetValue(ViewerVisibilityProperty, value);
        }

        public static readonly DependencyProperty IsEditingProperty = DependencyProperty.Register("IsEditing",
            typeof(bool), typeof(EditControl), new PropertyMetadata(false, IsEditingChanged));

        public bool IsEditing
        {
            get => (bool)GetValue(IsEditingProperty);
            set => SetValue(IsEditingProperty, value);
        }

        /// <summary>
        /// A true value on a read-only control falls into the else branch, so it loads the view and
        /// raises the end events instead of opening an editor. The control stops being a tab stop
        /// while its editor holds focus.
        /// </summary>
        private static void IsEditingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is EditControl ec)
            {

                if (e.NewValue is bool b && b && !ec.IsReadOnly)
                {
                    ec.LoadEditor();
                    ec.IsTabStop = false;

                    ec.RaiseEditBeginEvent();
                }
                else
                {
                    ec.LoadView();
                    ec.OnEditEnded();
                    ec.IsTabStop = !ec.IsReadOnly;
                }
            }
        }
        /// <summary>
        /// CommitEdit runs before EditEnded fires, so EditEnded handlers already see the committed
        /// Value.
        /// </summary>
        protected virtual void OnEditEnded()
        {
            CommitEdit();
            EditEnded?.Invoke(this, new EventArgs());
        }
        public event EventHandler EditEnded;
        /// <summary>
        /// The editor is built from the current property values, placed into Content, given focus,
        /// and the cancel flag is cleared for the new session.
        /// </summary>
        protected virtual void LoadEditor()
        {
            if (IsReadOnly)
            {
                return;
            }

            WatermarkVisibility = Visibility.Hidden;
            var fe = GetEditElement();
            Content = fe;
            FocusEX.SetFocus(fe);
            _editCanceled = false;
        }



        /// <summary>
        /// Builds the initial view once the template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            LoadView();
        }

        /// <summary>
        /// A still-active edit binding is flushed to Value unless cancelled and then dropped, so
        /// the discarded editor cannot write later. Content ends up as the new view element in both
        /// branches.
        /// </summary>
        private void LoadView()
        {
            if (_editBinding is { Status: BindingStatus.Active })
            {
                if (!_editCanceled)
                    _editBinding.UpdateSource();

                _editBinding = null;
            }
            var v = GetViewElement();

            if (Content != null)
            {
                _ = Content; //old content
                Content = v;
            }

            Content = v;
            UpdateWidth();

            UpdateWatermarkVisibility();
        }

        protected void UpdateWidth()
        {
        }

        /// <summary>
        /// Static cache shared by all EditControl instances, mapping a value type to its default
        /// instance; filled lazily by UpdateWatermarkVisibility.
        /// </summary>
        private static Dictionary<Type, object> _defaultValues = new Dictionary<Type, object>();

        protected static Dictionary<Type, object> defaultValues => _defaultValues;

        /// <summary>
        /// While editing the watermark is always collapsed. Otherwise, for example, Value 5 gives
        /// Collapsed; Value 0m misses the cache, stores 0m as the decimal default, compares equal
        /// and gives Visible; Value false is also treated as empty through the bool default.
        /// Non-null reference types other than string always collapse the watermark.
        /// </summary>
        protected virtual void UpdateWatermarkVisibility()
        {
            var v = Visibility.Collapsed;
            if (IsEditing)
            {
                WatermarkVisibility = v;
                return;
            }

            // When Value is null, the property named by the Value binding path is read from the
            // DataContext instead.
            var o = (Value) ?? GetValue();
            var b = GetBindingExpression(ValueProperty);
            if (b != null)
            {
        
                if (b.Status == BindingStatus.Unattached)
                {
                    _ = b.DataItem;
                }
            }
            if (o is string s && s.IsEmpty())
            {
                v = Visibility.Visible;
            }
            else if (o == null)
            {
                v = Visibility.Visible;
            }
            else if (o is double dbl && dbl == 0.0)
            {
                v = Visibility.Visible;
            }
            else if (o is int i && i == 0)
            {
                v = Visibility.Visible;
            }
            else
            {
                var valT = o.GetType();
                if (defaultValues.ContainsKey(valT))
                {
                    var defaultVal = defaultValues[valT];
                    if (Equals(o, defaultVal))
                        v = Visibility.Visible;
                }
                else if (valT.IsValueType)
                {
                    // it's a struct; store the default and compare.
                    var defaultVal = Activator.CreateInstance(valT);
                    defaultValues.Add(valT, defaultVal);
                    if (Equals(o, defaultVal))
                        v = Visibility.Visible;
                }
            }

            WatermarkVisibility = v;
        }
        /// <summary>
        /// Binds two-way by default; each change recomputes the watermark and schedules a
        /// re-layout.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(object), typeof(EditControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ValueChanged));

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is EditControl ec)
            {
                ec.DoValueChanged();
            }
        }

        private void DoValueChanged()
        {
            UpdateWatermarkVisibilityAsync();
            ValuePropertyChanged();
        }

        /// <summary>
        /// Layout work is deferred to Loaded priority and skipped once the dispatcher is shutting
        /// down; any exception thrown by it is caught and not rethrown.
        /// </summary>
        protected virtual void ValuePropertyChanged()
        {
            if (Dispatcher?.HasShutdownStarted == false) //#could be null
            {
                Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        try
                        {
                            InvalidateMeasure();
                            if (IsLoaded)
                                UpdateLayout();
                        }
                        catch (Exception ex)
                        {
                            ex.ToString();
                        }
                    }), DispatcherPriority.Loaded);
            }

        }
        /// <summary>
        /// Binding expression of the current editor's text; set by BindEditToValue and cleared by
        /// LoadView.
        /// </summary>
        protected System.Windows.Data.BindingExpression _editBinding { get; set; }
        /// <summary>
        /// Settings are copied once when the editor is built. MinWidth only ever grows to fit the
        /// editor, never shrinks back. The editor's own border is removed when the control already
        /// draws one, and all text is selected so typing replaces it.
        /// </summary>
        protected virtual FrameworkElement GetEditElement()
        {
            var tb = new EditBox() { FontSize = FontSize, MaxLength = MaxLength, CharacterCasing = CharacterCasing, VerticalAlignment = VerticalAlignment.Stretch, AcceptsReturn = AcceptsReturn, AcceptsCtrlReturn = AcceptsCtrlReturn, TextAlignment = TextAlignment, TextWrapping = TextWrapping, HorizontalAlignment = HorizontalAlignment.Stretch };

            tb.SizeChanged += (s, e) =>
            {
                if (tb.OverallWidth() > this.OverallWidth())
                    MinWidth = tb.OverallWidth();
            };

            if (HasValues(BorderThickness))
            {
                tb.BorderThickness = new Thickness(0);
            }

            BindEditToValue(tb, TextBox.TextProperty);
            tb.SelectAll();
            return tb;
        }
        /// <summary>
        /// Explicit update means typing does not touch Value until UpdateSource is called in
        /// LoadView or CommitEdit, which is what lets a cancel discard the text. The element's
        /// DataContext is set to this control so the path "Value" resolves here.
        /// </summary>
        protected void BindEditToValue(FrameworkElement fe, DependencyProperty prop)
        {
            var b = new Binding(nameof(Value));
            b.Mode = BindingMode.TwoWay;
            if (Converter != null)
            {
                b.Converter = Converter;


            }
            b.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
            fe.DataContext = this;
            fe.SetBinding(prop, b);
            _editBinding = fe.GetBindingExpression(prop);
        }

        /// <summary>
        /// One-way, so the view never writes back; the target-updated hook recomputes the watermark
        /// whenever the displayed text refreshes.
        /// </summary>
        protected void BindViewToValue(FrameworkElement fe, DependencyProperty prop)
        {
            var b = new Binding(nameof(Value));
          b.Mode = BindingMode.OneWay;
            if (Converter != null)
            {
                b.Converter = Converter;
            }

            fe.DataContext = this;
            UpdateWatermarkOnTargetUpdated(fe, b);
            fe.SetBinding(prop, b);
        }

        /// <summary>
        /// A new handler is attached for each element passed in; the same binding must then be set
        /// on that element for the notification to reach it.
        /// </summary>
        protected void UpdateWatermarkOnTargetUpdated(FrameworkElement fe, Binding b)
        {
            b.NotifyOnTargetUpdated = true;

            fe.TargetUpdated += (s, e) =>
            {
                UpdateWatermarkVisibility();
            };
        }

        /// <summary>
        /// Sums all four sides, so Thickness(0,0,0,1) gives 1 and counts as having a border.
        /// </summary>
        protected bool HasValues(Thickness t)
        {
            return (t.Left + t.Right + t.Top + t.Bottom) > 0;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }

        public bool StrikeText { get; set; }
        /// <summary>
        /// The view element takes alignment, wrapping and strikethrough from the control when
        /// created; its foreground follows the control through a one-way binding.
        /// </summary>
        protected virtual FrameworkElement GetViewElement()
        {
            var tb = new TextBlock
            {
                DataContext = this,

                TextAlignment = TextAlignment,
                TextWrapping = TextWrapping,


            };
            if (StrikeText)
            {
                tb.TextDecorations = TextDecorations.Strikethrough;
            }
            BindViewToValue(tb, TextBlock.TextProperty);

            SetForeground(tb);

            return tb;
        }
        /// <summary>
        /// When no source property is given the target property is used as the source too, then the
        /// four-argument overload does the binding.
        /// </summary>
        protected void TransferOneWayBinding(FrameworkElement e, DependencyProperty toProp,
            DependencyProperty fromProp = null)
        {
            if (fromProp == null)
            {
                fromProp = toProp;
            }

            this.TransferOneWayBinding(fromProp, e, toProp, true);
        }

        public void SetForeground(Control c)
        {
            TransferOneWayBinding(c, Control.ForegroundProperty);
        }

        /// <summary>
        /// TextBlock is checked first because it is not a Control; any other FrameworkElement gets
        /// no foreground binding.
        /// </summary>
        public void SetForeground(FrameworkElement fe)
        {
            if (fe is TextBlock tb)
            {
                SetForeground(tb);
            }
            else if (fe is Control c)
            {
                SetForeground(c);
            }
        }

        /// <summary>
        /// Binds the TextBlock's foreground to this control's Control.ForegroundProperty.
        /// </summary>
        public void SetForeground(TextBlock c)
        {
            TransferOneWayBinding(c, TextBlock.ForegroundProperty, Control.ForegroundProperty);
        }
        /// <summary>
        /// Reads through the full binding path string on the DataContext; false when the
        /// DataContext is null or Value is unbound.
        /// </summary>
        protected bool HasValue()
        {
            var propName = ValueBinding?.Path?.Path;
            return DataContext != null && propName != null &&
                   DataContext.GetProperty(propName) != null;
        }

        /// <summary>
        /// Same lookup as HasValue but returns the value, or null when it cannot be resolved.
        /// </summary>
        protected virtual object GetValue()
        {
            var propName = ValueBinding?.Path?.Path;
            return DataContext != null && propName != null ? DataContext.GetProperty(propName) : null;
        }
        /// <summary>
        /// Each read clones the binding again; null when Value has no binding.
        /// </summary>
        protected System.Windows.Data.Binding ValueBinding
        {
            get
            {
                var b = GetBindingExpression(ValueProperty);
                return b != null ? b.ParentBinding.CloneBinding() : null;
            }
        }

        /// <summary>
        /// Keeps only the last path segment, so a path of "Customer.Name" gives "Name"; null when
        /// Value is unbound.
        /// </summary>
        public string ValuePath => ValueBinding?.Path?.Path?.Split('.').LastOrDefault();
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register(
            "TextAlignment", typeof(TextAlignment), typeof(EditControl), new PropertyMetadata(TextAlignment.Left));



        public TextAlignment TextAlignment
        {
            get => (TextAlignment)GetValue(TextAlignmentProperty);
            set => SetValue(TextAlignmentProperty, value);
        }

        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register("Watermark",
            typeof(string), typeof(EditControl), new PropertyMetadata(""));

        public string Watermark
        {
            get => (string)GetValue(WatermarkProperty);
            set => SetValue(WatermarkProperty, value);
        }


        /// <summary>
        /// Starts visible; UpdateWatermarkVisibility and LoadEditor keep it current.
        /// </summary>
        public static readonly DependencyProperty WatermarkVisibilityProperty =
            DependencyProperty.Register("WatermarkVisibility", typeof(Visibility), typeof(EditControl),
                new PropertyMetadata(Visibility.Visible));

        public Visibility WatermarkVisibility
        {
            get => (Visibility)GetValue(WatermarkVisibilityProperty);
            set => SetValue(WatermarkVisibilityProperty, value);
        }

        /// <summary>
        /// Points the default style key at this type so WPF looks up the theme style defined for
        /// EditControl.
        /// </summary>
        static EditControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditControl), new FrameworkPropertyMetadata(typeof(EditControl)));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the caller's member name when no name is passed.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
