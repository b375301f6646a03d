using System;
using System.Collections.Generic;

namespace Cards.Services;

/// <summary>
/// Reads an optional Functional Test route directive.
/// </summary>
public static class FunctionalTestNavigation
{
    public const string VariableName = "DORRIRIO_FUNCTIONAL_TEST_NAV";
    public const string ArgumentPrefix = "--functional-test-nav=";

    /// <summary>
    /// The target requested by the active Functional Test process, or null.
    /// The directive is ignored outside Functional Test so release launches never use it.
    /// </summary>
    public static string RequestedTarget
    {
        get
        {
            if (!FunctionalTestMode.IsEnabled)
            {
                return null;
            }
            return ParseTarget(Environment.GetEnvironmentVariable(VariableName),
                               Environment.GetCommandLineArgs());
        }
    }

    /// <summary>
    /// Extract the target from the supplied sources, preferring the environment
    /// variable.  Returns null when neither source names a target.
    /// </summary>
    public static string ParseTarget(string environmentValue, IEnumerable<string> commandLineArgs)
    {
        if (! string.IsNullOrWhiteSpace(environmentValue))
        {
            return environmentValue;
        }
        if (commandLineArgs == null)
        {
            return null;
        }
        foreach (string arg in commandLineArgs)
        {
            // The prefix match ignores case and the first matching argument wins; an argument
            // equal to the bare prefix gives an empty target.
            if (arg.StartsWith(ArgumentPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return arg.Substring(ArgumentPrefix.Length);
            }
        }
        return null;
    }

    /// <summary>
    /// Remove the environment directive for the current process, so that a later
    /// restart performs a normal launch.
    /// </summary>
    public static void Clear()
    {
        if (!FunctionalTestMode.IsEnabled)
        {
            return;
        }
        // Only this process's environment is changed, and the command-line argument still applies.
        Environment.SetEnvironmentVariable(VariableName, null);
    }
}
