/*
 * View model for a report designer tab. The constructor builds the StiReport from the ReportBase,
 * and assigning Report compiles and renders it only when Set reports a change. Design opens the
 * tab only if SetDesignReport accepts the report, and CloseNow calls ClearDesignReport before the
 * base close runs.
 */
using DorriRio;
using Stimulsoft.Report;
using Calteto.Repository;
using Calteto.Tools;
using Cards.Services;
using Cards.Micro;
using System.ComponentModel;

namespace Cards.Reports
{
    public class ReportDesignViewModel : CardsViewModelBase
    {
        private StiReport _rpt;
        private string _title;
        TMessenger caller;
        ReportBase rbase;

        public ReportDesignViewModel(TMessenger caller, ReportBase report, ILocator loc, string title) : base(loc)
        {
            rbase = report;
            _title = title;
            this.caller = caller;
            Report = rbase.StiReport();
        }

        public override string DisplayName { get { return _title; } }

        public void Design()
        {
            if (ReportBase.SetDesignReport(rbase))
                caller.Send(new OpenTabMessage(this));
        }

        public ReportBase ReportBase { get => rbase; }
        public StiReport Report
        {
            get { return _rpt; }
            set
            {
                if (Set(ref _rpt, value))
                {
                    _rpt.Compile();
                    _rpt.Render(false);
                }
            }
        }

        /// <summary>
        /// Clearing here pairs with the SetDesignReport call in Design.
        /// </summary>
        protected override void CloseNow(bool success = true)
        {
            ReportBase.ClearDesignReport(rbase);
            base.CloseNow(success);
        }
    }

}
