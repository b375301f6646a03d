/*
 * Pairs a job with an optional date that is fixed at construction. Only the job is exposed,
 * through the read-only Job property.
 */
using Cards.Documents;
using Cards.Services;
using System;
using System.Text.Json.Serialization;

namespace DorriRio.Jobs
{
#nullable enable
        /// <summary>
        /// Wraps a job with an optional date. 
        /// </summary>
        public class JobWrapper
        {
                job _job;
                DateTime? _date;

                /// <summary>
                /// When no date is passed, the stored date is null; no member shown changes either
                /// field afterwards.
                /// </summary>
                public JobWrapper(job j, DateTime? date = null)
                {
                        _job = j;
                        _date = date;
                }

                public job Job
                {
                        get
                        {
                                return _job;
                        }
                }
        }
#nullable restore
}
