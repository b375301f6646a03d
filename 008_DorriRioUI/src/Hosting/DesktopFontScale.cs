/*
 * Keeps a desktop root font size within 12 to 20 pixels and turns mouse-wheel deltas into whole
 * steps. It also scales pixel sizes designed for a 12px root to the current root, and writes the
 * CSS custom property for the host element.
 */
using System;
using System.Globalization;

namespace Dorririo.UI.Hosting;

public static class DesktopFontScale
{
    public const double Min = 12;
    public const double Max = 20;
    public const double Default = 12;
    public const double Point = 1;
    public const int WheelNotch = 120;

    /// <summary>
    /// NaN, zero, negative and sub-12 sizes all become 12, and anything above 20 becomes 20.
    /// </summary>
    public static double Clamp( double size ) => double.IsNaN( size ) || size <= 0 || size < Min ? Min : size > Max ? Max : size;

    public static double Step( double current, int notches ) => Clamp( Clamp( current ) + notches * Point );

    /// <summary>
    /// Partial wheel deltas carry over in remainder. Two deltas of 60 give 0 steps and then 1 step
    /// with remainder 0, and -130 gives -1 step with remainder -10.
    /// </summary>
    public static int Notches( ref int remainder, int delta, int notch = WheelNotch )
    {
        if( notch <= 0 ) notch = WheelNotch;
        remainder += delta;
        int steps = remainder / notch;
        remainder -= steps * notch;
        return steps;
    }

    public static string Px( double atBase12, double root )
    {
        double clamped = Clamp( root );
        // Example: a 16px size at root 15 gives 16*15/12 = 20, so the result is "20px".
        double scaled = Math.Round( atBase12 * clamped / Min, MidpointRounding.AwayFromZero );
        if( double.IsNaN( scaled ) || double.IsInfinity( scaled )) scaled = atBase12;
        return ( (int) scaled ).ToString( CultureInfo.InvariantCulture ) + "px";
    }

    public static string HostStyle( double size ) => "--sc-desktop-font-size: " + Px( Min, size ) + ";";
}
