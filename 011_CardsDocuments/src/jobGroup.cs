/*
 * Document grouping jobs by their ids under a name and number, synced in the JobGroup group keyed
 * by Id. Each setter goes through Set.
 */
using Newtonsoft.Json;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

[SyncGroup("JobGroup", nameof(jobGroup.Id), true)]
public class jobGroup : TCalcDocument, IJobGroup
{
    private List<string> jobIds;
    private string name1;
    private string number1;
    private DocumentSet<job> _jobs;

    public List<string> JobIds { get => jobIds; set => Set(ref jobIds, value); }

    public string name { get => name1; set => Set(ref name1, value); }
    public string number { get => number1; set => Set(ref number1, value); }
}
