using System.ComponentModel.DataAnnotations;

namespace Cards.Documents;
/// <summary>
/// DateRange object is to help with displaying a range of data. This Date Range does not contain the making of the query,
/// that is performed by the Builder class.
/// </summary>
public enum DataRange {
    
    // This Week
    [Display(Name = "This Week")]
    ThisWeek = 0x00,
    
    // This Week To Date
    [Display(Name = "This Week To Date")]
    ThisWeekToDate = 0x01,
    
    // Last Week
    [Display(Name = "Last Week")]
    LastWeek = 0x02,
    
    // This Month
    [Display(Name = "This Month")]
    ThisMonth = 0x03,

    // This Month To Date
    [Display(Name = "This Month To Date")]
    ThisMonthToDate = 0x04,
    
    // Last Month
    [Display(Name = "Last Month")]
    LastMonth = 0x05,
    
    // This Quarter
    [Display(Name = "This Quarter")]
    ThisQuarter = 0x06,

    // This Quarter To Date
    [Display(Name = "This Quarter To Date")]
    ThisQuarterToDate = 0x07,
    
    // Last Quarter
    [Display(Name = "Last Quarter")]
    LastQuarter = 0x8,
    
    // This Year
    [Display(Name = "This Year")]
    ThisYear = 0x9,

    // This Year To Date
    [Display(Name = "This Year To Date")]
    ThisYearToDate = 0x0A,
    
    // Last Year
    [Display(Name = "Last Year")]
    LastYear = 0x0B,       
}
