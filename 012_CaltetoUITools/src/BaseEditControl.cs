/*
 * Base for a field control that switches between three visual states, Watermark, View and Edit,
 * through the State property. Keyboard focus landing on the control sets IsEditing, which moves to
 * Edit. Losing focus from the whole subtree, or pressing Enter or Escape, clears IsEditing.
 * Clearing it recomputes Watermark or View from the bound source value and raises EditEnded.
 * Changes to Value also recompute the state and then call the ValuePropertyChanged hook for
 * derived classes.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Calteto.Repository;

namespace Calteto.UI.Tools
{
    /// <summary>
    /// These names must match the strings StateChanging passes to VisualStateManager.GoToState.
    /// </summary>
    [TemplateVisualState(Name = "Watermark", GroupName = "VisualStateGroup")]
    [TemplateVisualState(Name = "View", GroupName = "VisualStateGroup")]
    [TemplateVisualState(Name = "Edit", GroupName = "VisualStateGroup")]
    public class BaseEditControl : Control
    {

        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register(
            nameof(HeaderTemplate),
            typeof(DataTemplate),
            typeof(BaseEditControl),
            new PropertyMetadata(null)
        );
        public static readonly DependencyProperty ViewTemplateProperty = DependencyProperty.Register(
            nameof(ViewTemplate),
            typeof(DataTemplate),
            typeof(BaseEditControl),
            new PropertyMetadata(null)
        );

        public static readonly DependencyProperty EditTemplateProperty = DependencyProperty.Register(
            nameof(EditTemplate),
            typeof(DataTemplate),
            typeof(BaseEditControl),
            new PropertyMetadata(null)
        );

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value),
            typeof(object),
            typeof(BaseEditControl),
            new PropertyMetadata(null, new PropertyChangedCallback(ValueChanged))
        );

        /// <summary>
        /// The change callback does not run for the default, so no GoToState call happens until
        /// State first changes from Watermark.
        /// </summary>
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
            nameof(State),
            typeof(EditState),
            typeof(BaseEditControl),
            new PropertyMetadata(EditState.Watermark, StateChanging)
        );

        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
            nameof(Watermark),
            typeof(string),
            typeof(BaseEditControl),
            new PropertyMetadata(null)
        );

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header),
            typeof(object),
            typeof(BaseEditControl),
            new PropertyMetadata(null)
        );


        public static readonly DependencyProperty IsEditingProperty =
            DependencyProperty.Register(
                nameof(IsEditing),
                typeof(bool),
                typeof(BaseEditControl),
                new PropertyMetadata(false, IsEditingChanged));

        static BaseEditControl()
        {
            // Makes the control use the implicit style keyed by the BaseEditControl type; derived
            // types inherit this key unless they override it.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseEditControl), new FrameworkPropertyMetadata(typeof(BaseEditControl)));
        }

        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }
        public DataTemplate ViewTemplate
        {
            get { return (DataTemplate)GetValue(ViewTemplateProperty); }
            set { SetValue(ViewTemplateProperty, value); }
        }
        public DataTemplate EditTemplate
        {
            get { return (DataTemplate)GetValue(EditTemplateProperty); }
            set { SetValue(EditTemplateProperty, value); }
        }
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as BaseEditControl;
            c?.DoValueChanged();
        }
        void DoValueChanged()
        {
            UpdateState();
            ValuePropertyChanged();
        }

        /// <summary>
        /// The state comes from the source property read through GetCurrentValue, not from Value.
        /// Null, or a value type equal to its default such as 0, false or default DateTime, gives
        /// Watermark; anything else gives View. For example, a bound int of 0 shows the watermark,
        /// 5 shows View, and an empty string shows View. An unbound control always gets Watermark
        /// because GetCurrentValue returns null.
        /// </summary>
        protected virtual void UpdateState()
        {
            var obj = GetCurrentValue();
            if (obj == null)
                this.State = EditState.Watermark;
            else
            {
                var type = obj.GetType();
                // Activator.CreateInstance on a value type yields its default, compared here with
                // Equals on the boxed value.
                if (type.IsValueType && obj.Equals(Activator.CreateInstance(type)))
                {
                    State = EditState.Watermark;
                }
                else
                {
                    State = EditState.View;
                }
            }
        }

        protected object? GetDefault(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }

        protected virtual void ValuePropertyChanged()
        {

        }

        protected object? GetCurrentValue()
        {
            // Only the binding path is used, read against DataContext; a Source, ElementName or
            // RelativeSource on the binding plays no part. Returns null when there is no
            // DataContext or no binding.
            if (DataContext != null && ValueBinding?.Path?.Path is string path)
            {
                return DataContext?.GetProperty(path);
            }
            return null;
        }

        /// <summary>
        /// Returns the result of BindingFunctions.CloneBinding on the binding behind Value, or null
        /// when Value is not bound.
        /// </summary>
        protected Binding? ValueBinding
        {
            get
            {
                var be = GetBindingExpression(ValueProperty);
                if (be != null)
                    return BindingFunctions.CloneBinding(be.ParentBinding);
                return null;
            }
        }
        public EditState State
        {
            get { return (EditState)GetValue(StateProperty); }
            set
            {
                SetValue(StateProperty, value);
            }
        }

        /// <summary>
        /// Maps the new State to the visual state of the same name, with transitions. A value that
        /// is not an EditState falls back to Watermark.
        /// </summary>
        private static void StateChanging(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BaseEditControl c)
            {
                if (e.NewValue is EditState state)
                {
                    switch (state)
                    {
                        case EditState.Watermark:
                            VisualStateManager.GoToState(c, "Watermark", true);
                            break;
                        case EditState.View:
                            VisualStateManager.GoToState(c, "View", true);
                            break;
                        case EditState.Edit:
                            VisualStateManager.GoToState(c, "Edit", true);
                            break;
                    }
                }
                else
                {
                    VisualStateManager.GoToState(c, "Watermark", true);
                }
            }
        }

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }

        /// <summary>
        /// True enters Edit. False recomputes Watermark or View first, so EditEnded handlers see
        /// the updated State. WPF calls this only on actual changes, so EditEnded fires once per
        /// edit session.
        /// </summary>
        private static void IsEditingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BaseEditControl cd)
            {
                if (e.NewValue is bool b)
                {
                    if (b)
                        cd.State = EditState.Edit;
                    else
                    {
                        cd.UpdateState();

                        cd.EditEnded?.Invoke(cd, new EventArgs());
                    }
                }
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);

            // The routed focus event also arrives when a child gets focus; only focus on the
            // control itself starts editing.
            if (e.NewFocus == this)
                IsEditing = true;
        }


        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);

            // Focus moving between the control and its children keeps editing on.
            if (IsKeyboardFocusWithin is false)
            {
                IsEditing = false;
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Enter and Escape end editing in the same way here.
            if (e.Key is Key.Enter or Key.Escape)
                IsEditing = false;
            base.OnKeyUp(e);
        }
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            // Marking the event handled stops it from bubbling to parents; SetFocus is then called
            // on the control.
            e.Handled = true;
            base.OnMouseUp(e);
            this.SetFocus();
        }
        /// <summary>
        /// Raised from IsEditingChanged each time IsEditing turns false.
        /// </summary>
        public event EventHandler EditEnded;
    }
}
