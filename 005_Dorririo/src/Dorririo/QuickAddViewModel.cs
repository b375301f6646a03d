/*
 * A quick time-entry view model that passes its date, hours, job, code, lunch, foreman and
 * time-in/out properties through to one lazily created AddTimecardViewModel, raising change
 * notification under its own property names. Employees are chosen through an
 * EmployeeSummaryViewModel resolved from the locator in extended selection mode. Each selection
 * change rebuilds the offered job codes from the selected employees. Save does no work, and DoPost
 * hands this instance to whatever is assigned to Post.
 */
using Cards.Documents;
using Cards.Documents.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;
using Dorririo.UI.ViewModels;

namespace DorriRio
{
    public class QuickAddViewModel : SelectionViewModelBase, IAddTimecard
    {
        AddTimecardViewModel _addVM;

        EmployeeSummaryViewModel _empSummary;

        string empSummaryKey;

        TimeCardViewModel timeVM;

        string title = "Add Time";

        public QuickAddViewModel(TimeCardViewModel vm, ILocator loc) : base(loc)
        {
            timeVM = vm;
            // A new GUID for each instance, used as the key when the employee summary is resolved.
            empSummaryKey = System.Guid.NewGuid().ToString();
        }

        public System.Action<QuickAddViewModel> Post;

        public void DoPost()
        {
            // Does nothing if no handler has been assigned to Post.
            Post?.Invoke(this);
        }

        public override Task Save()
        {
            // Returns an already completed task without storing anything; within this class, Post
            // is the only outward path for the entered data.
            return Task.CompletedTask;
        }
        
        public DateTime Date
        {
            set
            {
                details.Date = value;
                RaisePropertyChanged("Date");
            }
            get => details.Date;
        }
        public bool Foreman
        {
            set
            {
                details.Foreman = value;
                RaisePropertyChanged("Foreman");
            }
            get => details.Foreman;
        }

        public bool NoLunch
        {
            set
            {
                details.NoLunch = value;
                RaisePropertyChanged("NoLunch");
            }
            get => details.NoLunch;
        }
        
        public string Title
        {
            set
            {
                title = value;
                RaisePropertyChanged("Title");
            }
            get => title;
        }

        public AddTimecardViewModel details
        {
            get
            {
                // Created on first access, so every forwarding property reads and writes the same
                // instance.
                if (_addVM is null)
                {
                    _addVM = new AddTimecardViewModel(Locator);
                }

                return _addVM;
            }
        }

        public EmployeeSummaryViewModel empSummary
        {
            get
            {
                if (_empSummary is null)
                {
                    // Runs only on first access, so the selection handler is attached once per
                    // instance.
                    _empSummary = Locator.Current.Resolve<EmployeeSummaryViewModel>(empSummaryKey);

                    _empSummary.SelectedItemsChanged += _empSummary_SelectedItemsChanged;

                    _empSummary.SelectionMode = System.Windows.Controls.SelectionMode.Extended;
                }

                return _empSummary;
            }
        }
        
        public double? Hours
        {
            set
            {
                details.Hours = value;
                RaisePropertyChanged("Hours");
            }
            get => details.Hours;
        }

        public string Job
        {
            set
            {
                details.Job = value;
                RaisePropertyChanged("Job");
            }
            get => details.Job;
        }

        public string SelectedCode
        {
            set
            {
                details.SelectedCode = value;
                RaisePropertyChanged("SelectedCode");
            }
            get => details.SelectedCode;
        }

        public IEnumerable<jobcode> Codes
        {
            set
            {
                details.Codes = value;
                RaisePropertyChanged("Codes");
            }
            get => details.Codes;
        }

        /// <summary>
        /// Reads through empSummary, so the first read here also creates and subscribes the
        /// summary.
        /// </summary>
        public IEnumerable<employee> SelectedEmployees => empSummary.SelectedEmployees;

        public DateTime? TimeIn
        {
            set
            {
                details.TimeIn = value;
                RaisePropertyChanged("TimeIn");
            }
            get => details.TimeIn;
        }
        public DateTime? TimeOut
        {
            set
            {
                details.TimeOut = value;
                RaisePropertyChanged("TimeOut");
            }
            get => details.TimeOut;
        }

        private void _empSummary_SelectedItemsChanged()
        {
            UpdateCodes();
        }

        private void UpdateCodes()
        {
            // Each selected employee's AllCodes are flattened and de-duplicated with
            // JobCodeComparer. For example, {A,B} and {B,C} give [A,B,C] when the comparer treats
            // both B entries as equal. An empty selection gives an empty list.
            List<jobcode> codes = empSummary.SelectedEmployees.Select(e => ((IEmployee)e).AllCodes(Locator)).SelectMany(jc => jc).Distinct(new JobCodeComparer()).ToList();
            // Assigned on details directly, so this class raises no "Codes" notification here,
            // unlike the Codes setter.
            details.Codes = codes;
        }
    }
}
