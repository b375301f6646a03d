namespace Cards.Documents;
/// <summary>
/// Generated Enum for Break Types.
/// </summary>
public enum BreakType {
    NONE = 0,
    BREAK = 0x1,    
    LUNCH = 0x2,    
            /// <summary>
            /// NOLUNCH equals BREAK|LUNCH numerically, although this is not a flags enum.
            /// </summary>
            NOLUNCH = 0x3
}
