/*
 * Describes one convention-binding rule that Actions stores per control type. A rule either hooks
 * an event to a view-model method, data-binds a dependency property, or hands the control itself
 * to the view model. Each construction path fixes a BindType and fills only the fields that kind
 * uses. Id supplies the registry key, so two rules with the same Id on one type replace each
 * other.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Cards.Micro
{
    public class ActionBinding
    {
        #region Variables

        readonly string _name;
        readonly DependencyProperty _prop;
        readonly BindingMode _mode;
        readonly BindType _type;
        readonly IValueConverter _converter;
        public readonly string _bindTo;
        private Action _beforeEvent;
        private Action _afterEvent;

        public readonly Type _controlType;

        private ActionBinding(string eventName, BindType type = BindType.EVENT, string bindTo = null)
        {
            _name = eventName;
            _type = type;
            _bindTo = bindTo;
        }

        private ActionBinding()
        {
        }

        /// <summary>
        /// Event rules go through this factory because the hooks live in private fields. Actions
        /// runs BeforeEvent and AfterEvent around the view-model method on every raise.
        /// </summary>
        public static ActionBinding RegisterEvent(string eventName, BindType type = BindType.EVENT, string bindTo = null,Action beforeEvent= null,Action afterEvent= null)
        {
            return new ActionBinding(eventName, type, bindTo){_beforeEvent = beforeEvent,_afterEvent = afterEvent};
        }

        public ActionBinding(Type controlType, string bindTo = null)
        {
            _controlType = controlType;
            _type = BindType.CONTROL;
            _bindTo = bindTo;
        }

        public ActionBinding(DependencyProperty prop, BindType type = BindType.PROPERTY, BindingMode mode = BindingMode.TwoWay, IValueConverter converter = null, string bindTo = null)
        {
            _prop = prop;
            _type = type;
            _mode = mode;
            _converter = converter;
            _bindTo = bindTo;
        }
        #endregion

        #region Properties

        public IValueConverter Converter
        {
            get { return _converter; }
        }

        /// <summary>
        /// When null, Actions uses the element's Name as the view-model member to bind.
        /// </summary>
        public string BindTo
        {
            get { return _bindTo; }
        }

        public DependencyProperty property
        {
            get { return _prop; }
        }

        /// <summary>
        /// Takes the property name first, then the control type name, then the event name.
        /// TextBox.TextProperty gives "Text", a PasswordBox control rule gives "PasswordBox", and a
        /// Click event rule gives "Click".
        /// </summary>
        public string Id
        {
            get { return (_prop?.Name ?? _controlType?.Name) ?? (_name ?? String.Empty); }
        }

        public string name
        {
            get { return _name; }
        }

        public Action BeforeEvent => _beforeEvent;

        public Action AfterEvent => _afterEvent;

        #endregion

        public BindType type
        {
            get { return _type; }
        }

        public BindingMode Mode
        {
            get { return _mode; }
        }
    }
}
