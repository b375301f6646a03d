namespace Cards.Documents;

public static class BoolEX
{
    /// <summary>
    /// Runs the action when the value is true, and passes the value on.
    /// </summary>
    public static bool IsTrue(this bool value, Action action)
    {
        if (value)
            action();
        return value;
    }
}
