/*
 * Extends Formula with an hours type and a fallback hours value and type supplied from outside
 * through SyncFallback. While no expression is set, the display and edit texts come from the
 * fallback. An expression is evaluated either fully, giving hours and a type, or for its type
 * only, pairing the detected type with the fallback hours. The fallback is held in plain private
 * fields, so changing it records no change and requests no save.
 */
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using Calteto.Repository;

namespace Cards.Documents;

public class HoursFormula : Formula
{
    private HoursType _hoursType;
    private decimal _fallbackHours;
    private HoursType _fallbackType;

    public HoursFormula(){}

    public HoursFormula(IDocument parent, string property) : base(parent, property){}

    public HoursType HoursType
    {
        get => _hoursType;
        // Setting the type also notifies DisplayText and EditText.
        set => Set(ref _hoursType, value, nameof(DisplayText), nameof(EditText));
    }

    [JsonIgnore]
    public override string DisplayText
    {
        get
        {
            // Also covers the type-only case, where TryEvaluate returns the fallback hours with
            // the detected type. An expression that fails both ways shows the fallback.
            if (HasExpression && TryEvaluate(out var hours, out var type))
            {
                return HoursFormulaEvaluator.Format(hours, type);
            }

            return HoursFormulaEvaluator.Format(_fallbackHours, _fallbackType);
        }
    }

    [JsonIgnore]
    public override string EditText
    {
        get
        {
            if (!HasExpression)
            {
                return HoursFormulaEvaluator.FormatEdit(_fallbackHours, _fallbackType);
            }

            return Expression;
        }
        set
        {
            var text = value?.Trim() ?? string.Empty;

            // Committing text equal to how the fallback is shown leaves the expression empty, so
            // the formula keeps following the fallback. The text is stored only when the fallback
            // type is AUTO and the text yields a concrete type, so that type choice is kept.
            if (!HasExpression && HoursFormulaEvaluator.IsSameAsFallback(text, _fallbackHours, _fallbackType))
            {
                if (_fallbackType == HoursType.AUTO
                    && HoursFormulaEvaluator.TryEvaluate(text, out _, out var detected)
                    && detected != HoursType.AUTO)
                {
                    Expression = text;
                }

                return;
            }

            Expression = text;
        }
    }

    public void SyncFallback(decimal hours, HoursType type)
    {
        // Nothing happens unless the stored pair actually changes, and notifications fire only
        // when there is no expression.
        if (_fallbackHours == hours && _fallbackType == type)
        {
            return;
        }

        _fallbackHours = hours;
        _fallbackType = type;

        if (!HasExpression)
        {
            RaisePropertyChanged(nameof(DisplayText));
            RaisePropertyChanged(nameof(EditText));
        }
    }

    /// <summary>
    /// Returns false with the fallback values when there is no expression, and false when the
    /// expression cannot be evaluated in either way.
    /// </summary>
    public bool TryEvaluate(out decimal hours, out HoursType hoursType)
    {
        if (!HasExpression)
        {
            hours = _fallbackHours;
            hoursType = _fallbackType;
            return false;
        }

        if (HoursFormulaEvaluator.TryEvaluate(Expression, out hours, out hoursType))
        {
            return true;
        }

        if (HoursFormulaEvaluator.TryEvaluateTypeOnly(Expression, out hoursType))
        {
            hours = _fallbackHours;
            return true;
        }

        return false;
    }

    protected override void ProcessExpression(string prop, string strExp)
    {
        if (!IsEditable)
        {
            return;
        }

        // Clearing the text resets Value to zero and the type to AUTO. Text that evaluates neither
        // fully nor by type leaves Value and HoursType as they were.
        if (string.IsNullOrWhiteSpace(strExp))
        {
            Value = 0;
            HoursType = Cards.Documents.HoursType.AUTO;
        }
        else if (HoursFormulaEvaluator.TryEvaluate(strExp, out var hours, out var detected))
        {
            // Typed duration: "4h", "10 mins", "15.5"
            Value = hours;
            HoursType = detected;
        }
        else if (HoursFormulaEvaluator.TryEvaluateTypeOnly(strExp, out detected))
        {
            // Type only: "dd", "dw", "h"
            Value = _fallbackHours;
            HoursType = detected;
        }

        RaisePropertyChanged(nameof(DisplayText));
        RaisePropertyChanged(nameof(EditText));
    }
}
