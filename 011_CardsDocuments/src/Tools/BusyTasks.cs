/*
 * Collects tasks; Busy awaits a snapshot and then removes only that snapshot, keeping tasks added
 * meanwhile.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cards.Documents.Tools;

public class BusyTasks
{
    List<Task> tasks = [];
    
    public void Add(Task t)
    {
        tasks.Add(t);
    }

    public async Task Busy()
    {
        var ctasks = tasks.ToList();
        await Task.WhenAll(ctasks);
        foreach(var t in ctasks)
        {
            tasks.Remove(t);
        }
    }
}
