using System.Windows;
using System.Windows.Data;

namespace Calteto.UI.Tools;

/// <summary>
/// Copies bindings and passes a property's binding (or value) on from one element to another.
/// </summary>
public static class BindingFunctions
{
    /// <summary>
    /// A new Binding with the same settings; a non-null source replaces the original's source.
    /// Null gives null.
    /// </summary>
    public static Binding CloneBinding(this Binding binding, object source = null)
    {
        if (binding == null)
            return null;
        var b = new Binding
        {
            Path = binding.Path,
            XPath = binding.XPath,
            Mode = binding.Mode,
            UpdateSourceTrigger = binding.UpdateSourceTrigger,
            Converter = binding.Converter,
            ConverterParameter = binding.ConverterParameter,
            ConverterCulture = binding.ConverterCulture,
            StringFormat = binding.StringFormat,
            TargetNullValue = binding.TargetNullValue,
            FallbackValue = binding.FallbackValue,
            NotifyOnSourceUpdated = binding.NotifyOnSourceUpdated,
            NotifyOnTargetUpdated = binding.NotifyOnTargetUpdated,
            NotifyOnValidationError = binding.NotifyOnValidationError,
            ValidatesOnDataErrors = binding.ValidatesOnDataErrors,
            ValidatesOnExceptions = binding.ValidatesOnExceptions,
            ValidatesOnNotifyDataErrors = binding.ValidatesOnNotifyDataErrors,
            BindsDirectlyToSource = binding.BindsDirectlyToSource,
            IsAsync = binding.IsAsync,
            Delay = binding.Delay,
            BindingGroupName = binding.BindingGroupName,
        };
        foreach (var rule in binding.ValidationRules)
            b.ValidationRules.Add(rule);

        if (source != null)
            b.Source = source;
        else if (binding.ElementName != null)
            b.ElementName = binding.ElementName;
        else if (binding.RelativeSource != null)
            b.RelativeSource = binding.RelativeSource;
        else if (binding.Source != null)
            b.Source = binding.Source;
        return b;
    }

    /// <summary>
    /// Gives target.to the binding of source.from, cloned and made one way; without one, target.to follows
    /// source.from through a one-way binding to the source itself when bindToSource is set, or takes its
    /// current value otherwise.
    /// </summary>
    public static void TransferOneWayBinding(this DependencyObject source, DependencyProperty from, FrameworkElement target,
        DependencyProperty to, bool bindToSource)
    {
        var expr = BindingOperations.GetBindingExpression(source, from);
        if (expr != null)
        {
            var b = expr.ParentBinding.CloneBinding();
            b.Mode = BindingMode.OneWay;
            target.SetBinding(to, b);
        }
        else if (bindToSource)
        {
            target.SetBinding(to, new Binding(from.Name) { Source = source, Mode = BindingMode.OneWay });
        }
        else
        {
            target.SetValue(to, source.GetValue(from));
        }
    }

    /// <summary>
    /// Gives target.to the binding of source.from, cloned and made two way; without one, target.to is bound two
    /// way to source.from itself.
    /// </summary>
    public static void TransferTwoWayBinding(this DependencyObject source, DependencyProperty from, FrameworkElement target,
        DependencyProperty to)
    {
        var expr = BindingOperations.GetBindingExpression(source, from);
        Binding b;
        if (expr != null)
            b = expr.ParentBinding.CloneBinding();
        else
            b = new Binding(from.Name) { Source = source };
        b.Mode = BindingMode.TwoWay;
        target.SetBinding(to, b);
    }
}
