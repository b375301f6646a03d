/*
 * A sub-document holding an expression text and its numeric value. Expression is set through the
 * base Set with ProcessExpression as callback, so evaluation runs only on edits made while
 * editable, not during loads or mapping. A successful evaluation updates Value, which in turn
 * notifies DisplayText.
 */
namespace Cards.Documents;

using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

using Calteto.Documents;
using Calteto.Repository;
using Calteto.Tools;

public class Formula : SubDocument
{
    private string _expression = string.Empty;
    private decimal _value = default;

    public Formula(){}

    public Formula(IDocument parent, string property) : base(parent, property){}

    public string Expression
    {
        get => _expression;
        set => Set(ref _expression, value, ProcessExpression);
    }


    public decimal Value
    {
        get => _value;
        set => Set(ref _value, value, nameof(DisplayText));
    }

    [JsonIgnore]
    public virtual bool HasExpression => !string.IsNullOrWhiteSpace(Expression);

    /// <summary>
    /// Empty only when there is no expression and the value is zero. Otherwise it shows up to two
    /// decimals, so 2.5 shows "2.5" and 3 shows "3".
    /// </summary>
    [JsonIgnore]
    public virtual string DisplayText => HasExpression || Value != 0 ? $"{Value:0.##}" : string.Empty;

    [JsonIgnore]
    public virtual string EditText
    {
        get => Expression ?? string.Empty;
        set => Expression = value;
    }

    protected virtual void ProcessExpression(string prop, string strExp)
    {
        if (!IsEditable) return;

        // When evaluation fails, Value keeps its previous number even though the text has changed.
        if (HoursFormulaEvaluator.TryEvaluateNCalc(strExp, out var seconds))
        {
            Value = seconds;
        }

        RaisePropertyChanged(nameof(DisplayText));
        RaisePropertyChanged(nameof(EditText));
    }

    public static  implicit operator decimal(Formula f) => f.Value;

    public static decimal operator +(Formula f, decimal d) => d + f.Value;
    /// <summary>
    /// The double is cast to decimal explicitly, which throws OverflowException for NaN, infinities
    /// or out-of-range values.
    /// </summary>
    public static decimal operator +(Formula f, double d) => (decimal)d + f.Value;
}
