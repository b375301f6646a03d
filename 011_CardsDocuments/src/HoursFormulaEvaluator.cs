/*
 * Turns typed hours text into a decimal hour count and an HoursType, and formats such values back
 * to text. TryEvaluate strips type tokens, turns digit-comma-digit into a dot and trims stray end
 * operators. It then sends text with any operator or parenthesis to NCalc, and other text first to
 * the hours-literal parser, then to NCalc. IsSameAsFallback and TryEvaluateTypeOnly reuse these
 * steps and share the three static compiled regexes.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using NCalc;
using Calteto.Tools;

namespace Cards.Documents;

/// <summary>
/// Parses scope hours entries that may be a fixed hour value, arithmetic, or
/// an NCalc expression with DD-tracker tokens such as DT, OT, n0.5, AUTO.
/// </summary>
public static class HoursFormulaEvaluator
{
	/// <summary>
	/// The first branch matches standalone tokens. The second catches a token glued to a digit or
	/// an h/m unit, as in "4DT", which \b alone would miss. Case is ignored, so "ot" counts.
	/// </summary>
	private static readonly Regex TokenRegex = new(
		@"\b(DTP|OTP|EXCLUDED|NIGHT|AUTO|OT|DT|REG|N)\b|(?<=\d|[hm])(DTP|OTP|EXCLUDED|NIGHT|AUTO|OT|DT|REG|N)(?!\w)",
		RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

	/// <summary>
	/// Branches are tried in order: hours plus minutes ("1h 30m"), hours, whole minutes ("90m"),
	/// fractional minutes, decimals, then integers.
	/// </summary>
	private static readonly Regex HoursLiteralRegex = new(
		@"(?<hour>\d+\s*h)\s*(?<min>\d+\s*m)|(?<hour>\d+\s*h)|(?<min>\d+\s*m)|(?<min>((\d+[.,]\d+)|(0?[.,]\d+)|(\d+[.,]0?))m)|(?<dec>\d+[.,]\d+)|(?<dec>0?[.,]\d+)|(?<dec>\d+[.,]0?)|(?<int>\d+)",
		RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

	/// <summary>
	/// Any one of these characters, a minus included, marks text as arithmetic.
	/// </summary>
	private static readonly Regex ArithmeticRegex = new(
		@"[-+*/()]",
		RegexOptions.Compiled);

	public static bool TryEvaluate(string expression, out decimal hours, out HoursType hoursType)
	{
		hours = 0;
		hoursType = HoursType.REG;

		if (string.IsNullOrWhiteSpace(expression))
			return false;

		// The last token found sets the type, so "4 OT DT" gives (4, DT). With no token the type
		// is REG, so "4" gives (4, REG).
		var working = StripTokens(expression, out hoursType, out var hasToken);
		if (!hasToken)
			hoursType = HoursType.REG;

		// Text that was only a token, like "OT", leaves nothing to evaluate and gives false;
		// TryEvaluateTypeOnly covers that case.
		if (string.IsNullOrWhiteSpace(working))
			return false;

		working = NormalizeDecimalSeparators(working);
		// Example: "10 * DT" is "10 *" after stripping and "10" here, since trailing *, + and /
		// are dropped; a minus never is.
		working = CleanOperators(working);
		if (string.IsNullOrWhiteSpace(working))
			return false;

		// Arithmetic never reaches the literal parser. For example, "2*1,5" becomes "2*1.5" and
		// evaluates to 3. If NCalc fails, the result is false.
		if (LooksLikeArithmetic(working))
		{
			if (TryEvaluateNCalc(working, out hours))
			{
				hours = hours.RoundTo(2);
				return true;
			}

			return false;
		}

		if (TryParseHoursLiteral(working, out hours))
		{
			hours = hours.RoundTo(2);
			return true;
		}

		if (TryEvaluateNCalc(working, out hours))
		{
			hours = hours.RoundTo(2);
			return true;
		}

		return false;
	}

	public static bool HasExpression(string? expression)
	{
		return !string.IsNullOrWhiteSpace(expression);
	}

	/// <summary>Canonical stored/display text, e.g. "4 DT" or "2" for REG.</summary>
	public static string Format(decimal hours, HoursType hoursType)
	{
		// Only zero REG gives empty text; (0, AUTO) gives "0".
		if (hours == 0m && hoursType == HoursType.REG)
			return string.Empty;

		// Current culture may print 2.5 as "2,5"; TryEvaluate turns that comma back into a dot.
		var num = hours.ToString("0.##", CultureInfo.CurrentCulture);
		var token = TokenText(hoursType);
		return token.Length == 0
			? num
			: num + " " + token;
	}

	/// <summary>Text for the grid edit box when there is no formula.</summary>
	public static string FormatEdit(decimal hours, HoursType hoursType)
	{
		return Format(hours, hoursType);
	}

	/// <summary>Whether typed text is the same as the fallback display (not a DD formula).</summary>
	public static bool IsSameAsFallback(string? text, decimal hours, HoursType hoursType)
	{
		var trimmed = text?.Trim() ?? string.Empty;
		// Empty text matches only a fallback of zero hours with type AUTO.
		if (trimmed.Length == 0)
			return hours == 0m && hoursType == HoursType.AUTO;

		if (string.Equals(
			Normalize(trimmed),
			Normalize(FormatEdit(hours, hoursType)),
			StringComparison.OrdinalIgnoreCase))
		{
			return true;
		}

		// A bare token equal to the fallback type matches whatever the hours, e.g. "ot" against
		// (6, OT).
		if (TryEvaluateTypeOnly(trimmed, out var typeOnly) && typeOnly == hoursType)
			return true;

		if (TryEvaluate(trimmed, out var parsedHours, out var parsedType))
		{
			var stripped = StripTokens(trimmed, out _);
			// Example: "4.0 DT" matches (4, DT), but arithmetic never matches: "2+2 DT" against
			// (4, DT) stays a formula.
			return parsedHours == hours.RoundTo(2)
				&& parsedType == hoursType
				&& !LooksLikeArithmetic(stripped);
		}

		return false;
	}

	/// <summary>Token only, no numbers (e.g. "OT").</summary>
	public static bool TryEvaluateTypeOnly(string? expression, out HoursType hoursType)
	{
		hoursType = HoursType.REG;
		if (string.IsNullOrWhiteSpace(expression))
			return false;

		var working = StripTokens(expression, out hoursType, out var hasToken);
		if (!hasToken)
			return false;

		working = NormalizeDecimalSeparators(working);
		working = CleanOperators(working);
		// Only operators and spaces may remain, so "*OT" passes and "2 OT" fails, though hoursType
		// is then still OT.
		return string.IsNullOrWhiteSpace(working);
	}

	/// <summary>True when text is an NCalc expression (not a plain hours literal).</summary>
	public static bool LooksLikeArithmetic(string? text)
	{
		return !string.IsNullOrWhiteSpace(text)
			&& ArithmeticRegex.IsMatch(text);
	}

	internal static string StripTokens(string expression, out HoursType hoursType)
	{
		return StripTokens(expression, out hoursType, out _);
	}

	internal static string StripTokens(string expression, out HoursType hoursType, out bool hasToken)
	{
		hoursType = HoursType.REG;
		hasToken = false;

		foreach (Match match in TokenRegex.Matches(expression))
		{
			hoursType = ParseToken(match.Value);
			hasToken = true;
		}

		return TokenRegex.Replace(expression, " ");
	}

	internal static bool TryEvaluateNCalc(string expression, out decimal hours)
	{
		hours = 0;

		try
		{
			// Invariant culture is why commas were turned into dots first. Syntax errors and any
			// exception give false.
			var e = new Expression(expression, CultureInfo.InvariantCulture);
			if (e.HasErrors())
				return false;

			var result = e.Evaluate();
			// NCalc may return several numeric types; a result Convert can't handle throws and is
			// caught below.
			hours = result switch
			{
				decimal d => d,
				double dd => Convert.ToDecimal(dd, CultureInfo.InvariantCulture),
				float f => Convert.ToDecimal(f, CultureInfo.InvariantCulture),
				int i => i,
				long l => l,
				_ => Convert.ToDecimal(result, CultureInfo.InvariantCulture)
			};
			return true;
		}
		catch
		{
			return false;
		}
	}

	private static string NormalizeDecimalSeparators(string text)
	{
		// Users often type 1,9 meaning 1.9; NCalc uses invariant "." decimals.
		// Only treat commas as decimal separators (not argument separators).
		return Regex.Replace(text, @"(\d),(\d)", "$1.$2");
	}

	private static string CleanOperators(string text)
	{
		var cleaned = Regex.Replace(text, @"\s+", " ").Trim();

		// "10**DD" often means "10*DD" (token left shells a * behind).
		cleaned = Regex.Replace(cleaned, @"\*\s*\*", "*");

		// Leading/trailing binary operators from stripped tokens ("* DD" -> "DD").
		// Do not strip * from mid-expression; handled above.
		cleaned = Regex.Replace(cleaned, @"^[\s*+/]+", string.Empty);
		cleaned = Regex.Replace(cleaned, @"[\s*+/]+$", string.Empty);

		return cleaned.Trim();
	}

	private static bool TryParseHoursLiteral(string text, out decimal hours)
	{
		hours = 0;
		var trimmed = text.Trim();

		var match = HoursLiteralRegex.Match(trimmed);
		if (!match.Success)
		{
			return decimal.TryParse(trimmed, NumberStyles.Number,
					CultureInfo.CurrentCulture, out hours)
				|| decimal.TryParse(trimmed, NumberStyles.Number,
					CultureInfo.InvariantCulture, out hours);
		}

		// The first match must cover the whole text, so "1.5 2" is rejected here and left for
		// NCalc.
		if (match.Index != 0 || match.Length != trimmed.Length)
			return false;

		var hourGroup = match.Groups["hour"];
		var minGroup = match.Groups["min"];
		var decGroup = match.Groups["dec"];
		var intGroup = match.Groups["int"];

		if (hourGroup.Success || minGroup.Success)
		{
			decimal hoursPart = 0;
			decimal minutesPart = 0;
			if (hourGroup.Success)
				hoursPart = ParseDecimal(hourGroup.Value.Replace("h", string.Empty, StringComparison.OrdinalIgnoreCase));
			if (minGroup.Success)
				minutesPart = ParseDecimal(minGroup.Value.Replace("m", string.Empty, StringComparison.OrdinalIgnoreCase));
			// Minutes are divided by 60: "1h 30m" and "90m" both give 1.5.
			hours = hoursPart + (minutesPart / 60m);
			return true;
		}

		if (decGroup.Success)
		{
			hours = ParseDecimal(decGroup.Value);
			return true;
		}

		if (intGroup.Success)
		{
			hours = ParseDecimal(intGroup.Value);
			return true;
		}

		return false;
	}

	private static decimal ParseDecimal(string value)
	{
		// A value neither culture parses becomes 0.
		if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var parsed))
			return parsed;

		return decimal.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out parsed)
			? parsed
			: 0;
	}

	private static HoursType ParseToken(string token)
	{
		return token.ToUpperInvariant() switch
		{
			"DTP" => HoursType.DTP,
			"OTP" => HoursType.OTP,
			"EXCLUDED" => HoursType.EXCLUDED,
			"NIGHT" or "N" => HoursType.NIGHT,
			"AUTO" => HoursType.AUTO,
			"OT" => HoursType.OT,
			"DT" => HoursType.DT,
			"REG" => HoursType.REG,
			_ => HoursType.AUTO
		};
	}

	private static string TokenText(HoursType hoursType)
	{
		// REG and AUTO have no token, so Format shows them as the number alone.
		return hoursType switch
		{
			HoursType.OT => "OT",
			HoursType.DT => "DT",
			HoursType.OTP => "OTP",
			HoursType.DTP => "DTP",
			HoursType.NIGHT => "NIGHT",
			HoursType.EXCLUDED => "EXCLUDED",
			_ => string.Empty
		};
	}

	private static string Normalize(string text)
	{
		return Regex.Replace(text.Trim(), @"\s+", " ");
	}
}
