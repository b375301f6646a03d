/*
 * Holds the name and class edited in the save-as dialog and raises change notifications through
 * Set. It also relays export requests to whoever subscribed to Export.
 */
using System;
using Calteto.Documents;

namespace Cards.Reports;

public class ReportSaveAsViewModel:PropertyChangedBase
{
    private string _name;
    private string _reportclass;

    public ReportSaveAsViewModel(string name, string reportclass)
    {
        _name = name;
        _reportclass = reportclass;
    }

    public string ReportName
    {
        get => _name;
        set => Set(ref _name, value);
    }

    public string ReportClass
    {
        get => _reportclass;
        set => Set(ref _reportclass, value);
    }


    public event Action Export;
    
    public void ExportMRT()
    {
        // Without a subscriber, the request is dropped.
        Export?.Invoke();
    }
}
