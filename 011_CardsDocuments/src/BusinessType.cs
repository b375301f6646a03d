namespace Cards.Documents;
/// <summary>
/// What a business is or can be used for. Some businesses are both customers and vendors.
/// </summary>
public enum BusinessType {
    /// <summary>
    /// CustomerAndVendor is a separate member, not a combination of flags.
    /// </summary>
    Customer,
    Vendor,
    CustomerAndVendor
}
