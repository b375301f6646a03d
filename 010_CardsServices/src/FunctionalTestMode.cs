/*
 * Decides whether functional test mode is on from an environment variable or a command-line
 * switch. IsEnabled reads both from the current process on every access and passes them to
 * IsRequested, which can also be called with supplied values.
 */
using System;
using System.Collections.Generic;

namespace Cards.Services;

public static class FunctionalTestMode
{
    public const string VariableName = "DORRIRIO_FUNCTIONAL_TEST";
    public const string Argument = "--functional-test";

    public static bool IsEnabled => IsRequested(Environment.GetEnvironmentVariable(VariableName),
            Environment.GetCommandLineArgs());

    /// <summary>
    /// A truthy variable is enough; otherwise any argument equal to the switch, ignoring case,
    /// turns the mode on.
    /// </summary>
    public static bool IsRequested(string variable, IEnumerable<string> args)
    {
        if (IsTruthy(variable))
        {
            return true;
        }
        if (args == null)
        {
            return false;
        }
        foreach (string arg in args)
        {
            if (string.Equals(arg, Argument, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        return false;
    }

    private static bool IsTruthy(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }
        // Only 1, true or yes in any letter case count; surrounding spaces make the value
        // unrecognized.
        return value.Equals("1", StringComparison.OrdinalIgnoreCase) ||
               value.Equals("true", StringComparison.OrdinalIgnoreCase) ||
               value.Equals("yes", StringComparison.OrdinalIgnoreCase);
    }
}
