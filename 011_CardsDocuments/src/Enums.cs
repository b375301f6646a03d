/*
 * Declares the fixed value sets that the document types share: drawing and extra-price statuses
 * whose members carry Display names for presentation, three folder drop positions, label strings
 * for glue links, and the hours categories.
 */
using System.ComponentModel.DataAnnotations;

namespace Cards.Documents;

public enum DrawingStatus
{
    [Display(Name = "Fabrication Complete")]
    COMPLETE = 1,
    [Display(Name = "Shipped")]
    SHIPPED = 2,
    [Display(Name = "Hold")]
    HOLD = 4,
    [Display(Name = "Fabrication Ready")]
    READY = 8,
    [Display(Name = "New")]
    NEW = 16,
    [Display(Name = "Material Order")]
    ORDER = 32,
    [Display(Name = "Galv Ready")]
    GALV = 64,
    [Display(Name = "Paint Ready")]
    PAINT = 124
}

public enum ExtraPriceType
{
    /// <summary>
    /// Values are explicit, so a stored number keeps its meaning even if members are reordered or
    /// inserted.
    /// </summary>
    [Display(Name = "Accepted")]
    ACCEPTED = 0,
    [Display(Name = "Credit")]
    CREDIT = 1,
    [Display(Name = "Not Accepted")]
    NOTACCEPTED = 2
}


/// <summary>
/// Members have no explicit values, so they take 0, 1 and 2 in declaration order.
/// </summary>
public enum FolderDropZone
{
    Before,
    Inside,
    After
}

/// <summary>
/// These are const strings rather than an enum, so they can serve directly as label values and in
/// switch cases or attribute arguments. AssignedTo and WatchBy lack the Glue suffix the others
/// share, so code must use these constants instead of building a name from a prefix.
/// </summary>
public static class GlueLabels
{
    public const string General = "GeneralGlue";
    public const string Manager = "ManagerGlue";
    public const string Estimator = "EstimatorGlue";
    public const string User = "UserGlue";
    public const string Bid = "BidGlue";
    public const string AssignedTo = "Assigned_To";
    public const string BidBy = "BidByGlue";
    public const string Job = "JobGlue";
    public const string Department = "DepartmentGlue";
    public const string Scope = "ScopeGlue";
    public const string ChildTask = "ChildTaskGlue";
    public const string WatchBy = "WatchBy";

}

/// <summary>
/// Values are implicit, counting from 0 in declaration order, so inserting a member anywhere but
/// the end shifts every later number that has been stored.
/// </summary>
public enum HoursType
{
    AUTO,//#0
    REG,//#1
    OT,//#2
    DT,//#3
    EXCLUDED,//#4
    OTP,//#5
    DTP,//#6
    NIGHT,//#7
    Vacation//#8
}
