/*
 * Builds MudBlazor themes whose text uses one font family, no letter spacing, 400 or 600 weights
 * and sizes scaled from a 12px design. Create picks a clamped root, uses All to apply the shared
 * family and spacing to every style, then sets size, weight and line height per style through
 * DesktopFontScale.Px. Theme holds one instance built at the default size.
 */
using System.Collections.Generic;
using MudBlazor;

namespace Dorririo.UI.Hosting;

public static class DesktopMudTheme
{
    public const string BodyWeight = "400";
    public const string EmphasisWeight = "600";

    public static readonly string[] FontFamily = ["Segoe UI", "system-ui", "sans-serif"];

    public static MudTheme Theme { get; } = Create();

    public static MudTheme Create() => Create( DesktopFontScale.Default );

    /// Px sizes scale with the root (12px base); weights stay 400/600.
    public static MudTheme Create( double fontSize )
    {
        // Clamping first keeps every scaled size between its 12px value and 20/12 of it.
        double root = DesktopFontScale.Clamp( fontSize );
        Typography typography = new();
        // All yields 14 styles, so headings also get the shared family and spacing even though
        // their sizes are not set here.
        foreach( BaseTypography style in All( typography ))
        {
            style.FontFamily = FontFamily;
            style.LetterSpacing = "0";
        }

        // Example at root 15: Px(14) gives 14*15/12 = 17.5, which rounds away from zero to "18px".
        string Px( double at12 ) => DesktopFontScale.Px( at12, root );

        typography.Default.FontSize = Px( 12 );
        typography.Default.FontWeight = BodyWeight;
        typography.Default.LineHeight = Px( 16 );

        typography.Body1.FontSize = Px( 14 );
        typography.Body1.FontWeight = BodyWeight;
        typography.Body1.LineHeight = Px( 18 );

        typography.Body2.FontSize = Px( 12 );
        typography.Body2.FontWeight = BodyWeight;
        typography.Body2.LineHeight = Px( 16 );

        typography.Subtitle1.FontSize = Px( 14 );
        typography.Subtitle1.FontWeight = BodyWeight;
        typography.Subtitle1.LineHeight = Px( 18 );

        typography.Subtitle2.FontSize = Px( 12 );
        typography.Subtitle2.FontWeight = EmphasisWeight;
        typography.Subtitle2.LineHeight = Px( 16 );

        typography.Button.FontSize = Px( 12 );
        typography.Button.FontWeight = EmphasisWeight;
        typography.Button.LineHeight = Px( 16 );
        typography.Button.TextTransform = "none";

        typography.Caption.FontSize = Px( 12 );
        typography.Caption.FontWeight = BodyWeight;
        typography.Caption.LineHeight = Px( 16 );

        typography.Overline.FontSize = Px( 12 );
        typography.Overline.FontWeight = BodyWeight;
        typography.Overline.LineHeight = Px( 16 );

        // H1 to H6 keep the sizes of a new Typography; only H6's weight changes.
        typography.H6.FontWeight = EmphasisWeight;

        return new MudTheme { Typography = typography };
    }

    /// <summary>
    /// Lists each style of the Typography in a fixed order, so callers can apply one setting to all
    /// of them in a single loop.
    /// </summary>
    public static IEnumerable<BaseTypography> All( Typography typography )
    {
        yield return typography.Default;
        yield return typography.H1;
        yield return typography.H2;
        yield return typography.H3;
        yield return typography.H4;
        yield return typography.H5;
        yield return typography.H6;
        yield return typography.Subtitle1;
        yield return typography.Subtitle2;
        yield return typography.Body1;
        yield return typography.Body2;
        yield return typography.Button;
        yield return typography.Caption;
        yield return typography.Overline;
    }
}
