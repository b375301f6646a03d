/*
 * View model for a Stimulsoft preview tab. The constructor builds the StiReport from the
 * ReportBase and assigns it through the Report setter. The setter renders the report inside a
 * report HTML markup scope whenever Set reports a change, and the scope is disposed right after
 * rendering. Render errors go to Locator.SendError rather than propagating. Preview sends an
 * OpenTabMessage, and the cache repository is the ReportBase's Repository, or null when there is
 * no ReportBase.
 */
using DorriRio;
using Stimulsoft.Report;
using System;
using Calteto.Repository;
using Calteto.Tools;
using Cards.Services;
using Cards.Micro;

namespace Cards.Reports
{
    public class SReportPreviewViewModel : CardsViewModelBase
    {
        private StiReport _rpt;
        private string _title;
        TMessenger caller;

        ReportBase rbase;

        public SReportPreviewViewModel(TMessenger caller, ReportBase report, string title, ILocator loc)
            : base(loc)
        {
            rbase = report;
            _title = title;
            this.caller = caller;
            Report = rbase.StiReport();
        }

        public override string DisplayName { get { return _title; } }

        public void Preview()
        {
            caller.Send(new OpenTabMessage(this));
        }

        public ReportBase ReportBase => rbase;

        public override bool ReleasesCacheOnClose => true;
        public override IRepository? CacheRepository => rbase?.Repository;
        public override bool DropsRepositoryOnClose => true;

        public StiReport Report
        {
            get { return _rpt; }
            set 
            {
                if (Set(ref _rpt, value))
                {
                    try
                    {
                        using var htmlScopee = Cards.Documents.ScopeMarkup.BeginReportHtml();
                        _rpt.Render(true);
                    }
                    catch(Exception ex)
                    {
                        Locator.SendError(ex);
                    }
                }
            }
        }
    }

}
