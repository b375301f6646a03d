/*
 * Observable list of SchedulerColumn items that notifies listeners when columns are added, removed
 * or replaced.
 */
using System.Collections.ObjectModel;

namespace DorriRio.Controls; 

public class SchedulerColumnCollection : ObservableCollection<SchedulerColumn> {
    public SchedulerColumnCollection() {

    }
}
