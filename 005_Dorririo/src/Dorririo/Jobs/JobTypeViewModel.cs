/*
 * Holds the editable list of job types shown in a view. The constructor starts the load through
 * the service and keeps the task. When the load completes, the loaded document is stored in the
 * repository and a change for JobTypes is raised so that bindings pick up the items. Adding and
 * removing then work directly on the loaded collection.
 */
using Cards.Documents;
using Cards.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Calteto.Repository;

namespace DorriRio.Jobs
{
        public class JobTypeViewModel : CardsViewModelBase
        {
                #region 
                JobTypesService _service;
                JobTypes _jobTypes;

                Task _loading;
                #endregion
                
                #region 
                public JobTypeViewModel(JobTypesService service, ILocator loc) : base(loc)
                {
                        _service = service;
                        // The constructor does not await this task; it only keeps what Busy
                        // returns.
                        _loading = Busy(LoadAsync);

                        SetDisplayName("Job Types");
                }

                async Task LoadAsync()
                {
                        _jobTypes = await _service.Load();

                        Repository.StoreItem(_jobTypes);

                        // Raised because, until _jobTypes is set, the getter returns an empty
                        // placeholder instead of the loaded items.
                        RaisePropertyChanged(nameof(JobTypes));
                }
                #endregion
                
                #region 
                public ObservableDocumentCollection<JobType> JobTypes
                {
                        get
                        {
                                // Before the load completes, each read returns a new empty
                                // collection, so items added to it are not kept.
                                return _jobTypes?.Items ?? new ObservableDocumentCollection<JobType>();
                        }
                }

                public void AddJobType()
                {
                        var jt = new JobType();

                        jt.Name = "new";

                        // This needs the load to have completed, because _jobTypes is assigned
                        // only in LoadAsync.
                        _jobTypes.Items.Add(jt);
                }

                public void RemoveJobType()
                {
                        JobType jt = SelectedItem as JobType;

                        // Only a selected JobType is removed; a null selection or one of another
                        // type leaves the list unchanged.
                        if (jt != null)
                                _jobTypes.Items.Remove(jt);
                }
                #endregion
        }
}
