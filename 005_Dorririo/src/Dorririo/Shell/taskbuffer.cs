/*
 * Collects tasks and awaits them in batches. When 25 are held, Add waits for all of them and
 * empties the list, even if one failed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorriRio.Shell
{
    public class TaskBuffer
    {
        private List<Task> tasks = new List<Task>();
        public async Task Add(Task t)
        {
            tasks.Add(t);
            if (tasks.Count >= 25)
            {
                try
                {
                    await Task.WhenAll(tasks);
                }
                finally
                {
                    tasks.Clear();
                }
            }
        }
        /// <summary>
        /// Waits for the tasks still held but leaves the list as it is.
        /// </summary>
        public async Task Flush()
        {
            await Task.WhenAll(tasks);
        }
    }

}
