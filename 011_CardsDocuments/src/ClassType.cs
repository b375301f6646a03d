namespace Cards.Documents;
/// <summary>
/// Generated Enum for Class Types.
/// </summary>
public enum ClassType {    
    /// <summary>
    /// There is no member for 4; none is 5.
    /// </summary>
    shop = 0x1,
    field = 0x02,
    office = 0x03,
    none = 0x05
}
