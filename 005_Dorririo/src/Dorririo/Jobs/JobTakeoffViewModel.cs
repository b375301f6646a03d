/*
 * Acts as the view model behind a job's takeoff screen, where a user browses a job's price extras,
 * drawings, assemblies and parts, edits them, copies and pastes them, imports drawings, and builds
 * and prints nests. LoadJob must run first: it switches the repository to the job and sets
 * CurrentJob, and that setter rebuilds the live document sets, the part definition filter pipeline
 * and the update group registration. Navigation goes through CurrentItem. Its setter pushes the
 * previous item onto a history stack, then updates the copy texts and tooltip and publishes the
 * selection. Creating, pasting and deleting items follow one hierarchy: extra, then drawing, then
 * assembly, then part.
 */
using Cards.Authentication.Client;
using Cards.Documents;
using Cards.Reports;
using Cards.Services;
using DevExpress.Mvvm;
using DynamicData;
using Microsoft.Identity.Client;
using Dorririo.AI;
using Dorririo.ViewModels;
using DorriRio.Interfaces;
using DorriRio.Shell;
using DorriRio.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Calteto.Data;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;

namespace DorriRio.Jobs
{
    /// <summary>
    /// Holds one job's takeoff state. Most operations read CurrentJob, CurrentItem or CurrentNest
    /// and do nothing when the one they need is null.
    /// </summary>
    public class JobTakeoffViewModel : JobViewModelBase, IHaveSizeCacheViewModel
    {

        JobFunctionService _funcService;
        jobVM _currentJob;
        /// <summary>
        /// Clipboard shared inside the application. Copy, CopySelection and CopyMaterial write to
        /// it, and PasteSelection and PastStock read from it.
        /// </summary>
        InternalClipboardService _clipboard;
        private const string _tracereportId = "TraceJobReport";
        private const string _labelreportId = "QCLabelsReport";
        private const string _qcreportId = "QCJobReport";
        /// <summary>
        /// Size cache used to validate part definitions, to load the alias and grade lists and by
        /// the nesting engine.
        /// </summary>
        protected IMTypeMSizeCache _sizeCache;
        /// <summary>
        /// These three strings are both the choices offered through FilterTypes and the values
        /// FilterPartDefs compares PartdefFilterType against, so a change here changes the UI text
        /// and the matching together.
        /// </summary>
        const string contains = "Contains";
        const string startswith = "Starts With";
        const string equals = "Equals";
        IDocumentVM _currentItem;
        DocumentSet<IJobItem> _currentChildren;
        /// <summary>
        /// One shared instance is handed out for each of these lookup lists. It is cleared and
        /// refilled on every request, so every binding holding it sees the newest contents.
        /// </summary>
        ObservableCollection<string> msizeGrades = new ObservableCollection<string>();
        ObservableCollection<string> msizeAliases = new ObservableCollection<string>();
        ObservableCollection<string> mtypeAliases = new ObservableCollection<string>();
        /// <summary>
        /// Back-navigation history. The CurrentItem setter pushes the item being left, and GoBack
        /// pops it.
        /// </summary>
        Stack<object> _currentItemHistory= new Stack<object>();
        /// <summary>
        /// Publishes each drawing, assembly or part created here, so views can react, for example
        /// by selecting the new row.
        /// </summary>
        Subject<IJobItem> _itemAdded = new Subject<IJobItem>();
        /// <summary>
        /// Publishes each newly selected job item through ItemSelected (see CurrentItemPath).
        /// </summary>
        Subject<IJobItem> _itemSelected = new Subject<IJobItem>();

        public override bool ReleasesCacheOnClose => true;
        public override bool DropsRepositoryOnClose => false;

        #region constructor

        public JobTakeoffViewModel(JobFunctionService data, InternalClipboardService clipboard, Calteto.Tools.TMessenger caller,IMTypeMSizeCache sizeCache, ILocator loc) : base(loc)
        {
            // Keeps the injected services for the object's lifetime. The repository is not set
            // here; LoadJob sets it.
            _funcService = data;
            _clipboard = clipboard;
            _caller = caller;
            _sizeCache = sizeCache;
        }
        /// <summary>
        /// Removes the given nesting items from the current nest's Parts. Nothing happens when
        /// there is no current nest or parts is null.
        /// </summary>
        internal void DeleteNestParts(IEnumerable<NestingItem> parts)
        {
            jobNest? nest = CurrentNest;
            if (nest != null && parts != null)
            {
                nest.Parts.SafeRemove(parts);
            }
        }
        #endregion

        #region add / remove items
        /// <summary>
        /// Creates a nest named "New Nest" for the current job. The instance returned by StoreItem,
        /// not the local one, becomes CurrentNest. Nothing happens without a job.
        /// </summary>
        public void NewNest()
        {

            jobVM? job = CurrentJob;
            if (job != null)
            {
                jobNest nest = new jobNest();
                nest.SetAsNew();
                nest.jobId = job.Id;
                nest.Name = "New Nest";
                CurrentNest = Repository.StoreItem(nest);
            }

        }
        /// <summary>
        /// Moves the item one position earlier among CurrentChildren, relying on ChildSorterEX to
        /// change the sort order.
        /// </summary>
        public void MovePartPrevious(IJobItem item)
        {
            if (item != null)
            {
                ChildSorterEX.MovePartPrevious(CurrentChildren, item);
            }
        }
        public void MovePartNext(IJobItem item)
        {
            if (item != null)
            {
                // Unlike the previous-move, a missing child set ends the call quietly.
                DocumentSet<IJobItem>? set = CurrentChildren;
                if (set == null)
                {
                    return;
                }
                ChildSorterEX.MovePartNext(set, item);
            }
        }

        /// <summary>
        /// Defaults stamped onto each drawing created by CreateDrawing. They start as today and an
        /// empty name.
        /// </summary>
        public DateTime LastDate { get; set; } = DateTime.Today;
        public string LastDrawnBy { get; set; } = "";

        public DocumentSet<IJobItem> CurrentChildren
        {
            get => _currentChildren;
            set => Set(ref _currentChildren, value);
        }
        /// <summary>
        /// Creates a child one level below the current item: an extra gets a drawing, a drawing an
        /// assembly, an assembly a part. Any other item is left alone, matching CanCreateItem.
        /// </summary>
        public void CreateItem()
        {
            if (CurrentItem is IJobExtra)
            {
                CreateDrawing();
            }
            else if (CurrentItem is IDrawing)
            {
                CreateAssembly();
            }
            else if (CurrentItem is IAssembly)
            {
                CreatePart();
            }
            else return;

        }
        /// <summary>
        /// Mirrors the type checks in CreateItem, so the command is enabled exactly when CreateItem
        /// would act. The CurrentItem setter raises its change notification.
        /// </summary>
        public bool CanCreateItem
        {
            get
            {
                if (CurrentItem is IJobExtra)
                {
                    return true;
                }
                else if (CurrentItem is IDrawing)
                {
                    return true;
                }
                else if (CurrentItem is IAssembly)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Each printer is created lazily on first access and then reused. Its callback builds the
        /// report when a print is requested, not when the property is read.
        /// </summary>
        ReportPrint? _qcprinter;
        public ReportPrint QCPrint
        {
            get
            {
                return _qcprinter ??= new ReportPrint(rp =>
                {
                    // The job is read when the callback runs, so a printer created for one job
                    // prints whichever job is current later. Returning null means no report is
                    // produced.
                    var j = CurrentJob;
                    if (j != null)
                    {
                        rp.Title = $"QC - {j.number}";
                        return new ReportAdv(_qcreportId, Locator).With("Job", j);
                    }
                    return null;
                }, _caller);
            }
        }

        ReportPrint? _tracePrinter;
        public ReportPrint TracePrint
        {
            get
            {
                // Builds the traceability report from the company, the job, its extras as prices,
                // and the current revision of every drawing across all extras, chosen by
                // TakeoffRevision.Current.
                return _tracePrinter ??= new ReportPrint(async rp =>
                {
                    var j = CurrentJob;
                    if (j != null)
                    {
                        rp.Title = $"Traceability - {j.number}";
                        var report = new ReportAdv(_tracereportId, Locator);
                        var c = await Company();
                        return report
                            .With("Company", c)
                            .With("Job", j)
                            .With("Prices", j.Extras)
                            .With("Drawings", TakeoffRevision.Current(j.Extras.SelectMany(e => e.Drawings)));
                    }
                    return null;
                }, _caller);
            }
        }

        ReportPrint? _labelPrinter;
        public ReportPrint LabelPrinter
        {
            get
            {
                // Prints labels for the rows handed in as PrintData. Each IJobItem is expanded to
                // its parts, parts excluded from calculations are dropped, and each part is
                // repeated by quantity so there is one label per piece.
                return _labelPrinter ??= new ReportPrint(async rp =>
                {
                    var j = CurrentJob;
                    // PrintData must be an IEnumerable; otherwise, or without a job, no report is
                    // built.
                    if (j != null && rp != null && rp.PrintData is IEnumerable data)
                    {
                        var parts = data.OfType<IJobItem>().SelectMany(ji => ji.Parts(Locator)).Where(part => !TakeoffRevision.ExcludedFromCalculations(part,Locator));
                        parts = ExpandParts(parts);
                        rp.Title = $"Labels - {j.number}";
                        var report = new ReportAdv(_labelreportId, Locator);
                        var c = await Company();
                        return report
                            .With("Company", c)
                            .With("Job", j)
                            .With("Parts", parts);
                    }
                    return null;
                }, _caller);
            }
        }

        /// <summary>
        /// Yields each part once per unit of quan, without copying it. A part with quan 3 appears
        /// three times in a row; quan 0 or a negative quan makes the part disappear from the
        /// output.
        /// </summary>
        private IEnumerable<part> ExpandParts(IEnumerable<part> parts)
        {
            foreach (var part in parts)
            {
                for (int i = 0; i < part.quan; i++)
                {
                    yield return part;
                }
            }
        }

        ReportPrint? _qcIndividualPrinter;
        public ReportPrint PrintQCIndividual
        {
            get
            {

                // Reuses the traceability report layout but limits it to the selected drawings and
                // the prices those drawings resolve to, instead of the whole job.
                return _qcIndividualPrinter ??= new ReportPrint(async rp =>
                {
                    var j = CurrentJob;

                    if (j != null && rp != null && rp.PrintData is IEnumerable data)
                    {
                        // Only drawing documents in the selection count; other rows in PrintData
                        // are ignored.
                        var dwgs = data.OfType<drawing>();
                        var prices = dwgs.Prices(Locator);
                        rp.Title = $"DWG Traceability - {j.number}";
                        var report = new ReportAdv(_tracereportId, Locator);
                        var c = await Company();
                        return report
                            .With("Company", c)
                            .With("Job", j)
                            .With("Prices", prices)
                            .With("Drawings", dwgs);
                    }
                    return null;
                }, _caller);
            }
        }

        /// <summary>
        /// A null argument sends an empty array to the clipboard, so a copy always happens even
        /// with nothing selected.
        /// </summary>
        public void CopyMaterial(IEnumerable<IMaterial>? parts = null)
        {
            _clipboard.Copy(parts ?? Array.Empty<IMaterial>());
        }


        /// <summary>
        /// The order matters. The repository must be switched to the job's own repository before
        /// CurrentJob is set, because the CurrentJob setter builds its document sets from
        /// Repository.
        /// </summary>
        public async Task LoadJob(string jobId)
        {
            // Registers ReloadJob as the refresh handler, so later refreshes fetch changes by
            // timestamp instead of reloading everything.
            SetRefresh(ReloadJob);
            var rep = Locator.Repository(jobId);
            this.Repository = rep;
            await this.SetRecentHistory(jobId);
            var objs = await _funcService.LoadJob(jobId);
            job j = default;
            // Every loaded document is stored. If several stored documents are jobs, the last one
            // wins. If none is, CurrentJob stays unchanged, but the nests are still set up.
            foreach (var obj in objs)
            {
                if (rep.StoreDocument(obj) is job stored)
                {
                    j = stored;
                }
            }
            if (j != null)
            {
                var vm = Locator.ResolveVM<jobVM>(j);
                this.CurrentJob = vm;
            }
            SetupNests(jobId);
        }
        /// <summary>
        /// Runs the validation under the base class's Busy wrapper.
        /// </summary>
        public void ValidateAllParts()
        {
            Busy(ValidateAllPartsAsync);
        }

        internal void CopySummary(IEnumerable<NestedStock> results)
        {
            var nest = this.CurrentNest;
            if (nest != null)
            {
                nest.Summarize(results);
            }
        }

        /// <summary>
        /// Starts size validation for every part definition in the repository at once, then waits
        /// for all of them. The definitions are not limited to the current job.
        /// </summary>
        private async Task ValidateAllPartsAsync()
        {
            var defs = this.Repository.Items<partdef>();
            List<Task> tasks = new List<Task>();
            foreach (var def in defs)
            {
                var tmp = def.ValidateSize(_sizeCache);
                tasks.Add(tmp);
            }
            await Task.WhenAll(tasks);
        }


        object? _selectedTab;

        public object? SelectedTab
        {
            get => _selectedTab;
            set => Set(ref _selectedTab, value);
        }


        /// <summary>
        /// Only enumerates the part items in the repository; the result is discarded.
        /// </summary>
        private void RefreshPartDefs()
        {
            Repository.Items<part>();
        }
        /// <summary>
        /// Refreshes an open job by fetching what the function service returns for the job id and
        /// the given stamp, and storing each object through StoreItemEtag. Without a current job
        /// nothing is fetched.
        /// </summary>
        public async Task ReloadJob(DateTime stamp)
        {
            if (CurrentJob != null)
            {

                var id = CurrentJob.Id;
                var objs = await _funcService.LoadJob(id, stamp);
                foreach (var obj in objs)
                {
                    StoreItemEtag(obj);

                }
            }
        }
        #endregion
        #region Nest Pack
        /// <summary>
        /// Replaces the nest set with a repository set limited to this job's nests. Nests is a
        /// computed property, so its change must be raised by hand here.
        /// </summary>
        void SetupNests(string jobId)
        {
            _nests = Repository.DocumentSet<jobNest>(jn => jn.jobId == jobId);
            RaisePropertyChanged(nameof(Nests));
        }

        /// <summary>
        /// Imports drawings from a KSS file into the current extra. The three sets are reset
        /// afterwards so that bound lists are rebuilt from the repository with the new documents.
        /// Without a current extra no dialog is shown.
        /// </summary>
        public void ImportKiss()
        {
            var ex = this.CurrentExtra;
            if (ex != null )
            {
                // The path is null when the user cancels the dialog, and it is passed to the
                // importer as it is.
                var file = OpenKssFile();
                var importer = new KissImporterService();
                var drawings = importer.Import(file);
                importer.Post(drawings, Repository, Locator, ex);
                ResetCurrentDrawings();
                ResetCurrentAssemblies();
                ResetCurrentPartDefs();

            }
        }
        /// <summary>
        /// Shows a file dialog filtered to *.kss with an all-files fallback. It returns the chosen
        /// path, or null when the dialog is cancelled or closed.
        /// </summary>
        public string? OpenKssFile()
        {
            string extension = "kss";
            var dlg = new Microsoft.Win32.OpenFileDialog()
            {
                DefaultExt = extension, // Default file extension
                Filter = $"KSS files (*.{extension})|*.{extension}|All files (*.*)|*.*",
                FilterIndex = 1
            };

            if (dlg.ShowDialog() == true)
            {
                return dlg.FileName;
            }
            return null;
        }
        /// <summary>
        /// Same dialog pattern as OpenKssFile, for *.cards files used by ImportTeklaExport.
        /// </summary>
        public string? OpenCardsFile()
        {
            string extension = "cards";
            var dlg = new Microsoft.Win32.OpenFileDialog()
            {
                DefaultExt = extension, // Default file extension
                Filter = $"Cards files (*.{extension})|*.{extension}|All files (*.*)|*.*",
                FilterIndex = 1
            };

            if (dlg.ShowDialog() == true)
            {
                return dlg.FileName;
            }
            return null;
        }

        DocumentSet<jobNest>? _nests;

        public ReadOnlyObservableCollection<jobNest>? Nests => _nests;
        /// <summary>
        /// Fetches the job's nests from JobNestService and stores them in the repository, where the
        /// job-filtered set built by SetupNests can pick them up.
        /// </summary>
        public async Task LoadNests()
        {
            var job = CurrentJob;
            if (job != null)
            {
                var jobId = job.Id;
                var nests = await Locator.Current.Resolve<JobNestService>().LoadJob(jobId);
                Repository.StoreItems(nests);
            }
        }



        /// <summary>
        /// The tab title shows the job number, falling back to a fixed title before a job is loaded
        /// or when it has no number.
        /// </summary>
        public override string? DisplayName => CurrentJob?.number ?? "Job Takeoff";

        public jobVM? CurrentJob
        {
            get => _currentJob;
            // All side effects run only when the value really changes. They raise CurrentJobs and
            // DisplayName, rebuild the part definition and assembly sets, join the job's update
            // group and point the job folder at the new job.
            set
            {
                if (Set(ref _currentJob, value))
                {
                    RaisePropertyChanged(nameof(CurrentJobs));
                    RaisePropertyChanged(nameof(DisplayName));
                    ResetCurrentPartDefs();
                    ResetCurrentAssemblies();
                    RegisterForUpdates();
                    SetJobFolder(_currentJob);
                }
                
            }
        }

        public void OpenFolder()
        {
            Busy(OpenFolderAsync);
        }
        /// <summary>
        /// Wraps the single current job in a one-element array for list controls. The element is
        /// null when no job is loaded.
        /// </summary>
        public IEnumerable<jobVM?> CurrentJobs => new jobVM?[] { CurrentJob };

        /// <summary>
        /// Returns the shared alias collection at once. LoadMSizeAliases clears it and refills it
        /// when the cache answers, so the caller first sees an empty list that then fills.
        /// </summary>
        public ObservableCollection<string> MSizeAliases(string type)
        {
            LoadMSizeAliases(type);
            return msizeAliases;
        }

        private async Task LoadMSizeAliases(string type)
        {
            msizeAliases.Clear();
            var res = await _sizeCache.GetMSizeAliases(type);
            msizeAliases.AddRange(res);
        }

        /// <summary>
        /// Same pattern as MSizeAliases, for the grades of one type and size pair.
        /// </summary>
        public ObservableCollection<string> MSizeGrades(string type, string size)
        {
            LoadMSizeGrades(type, size);
            return msizeGrades;
        }

        private async Task LoadMSizeGrades(string type, string size)
        {
            msizeGrades.Clear();
            var ll = await _sizeCache.GetGrades(type, size);
            msizeGrades.AddRange(ll);
        }

        public IEnumerable<string> MTypeAliases()
        {
            FillMTypeAliases();
            return mtypeAliases;
        }

        /// <summary>
        /// Duplicates are removed and the rest is ordered with StringNumericComparer before the
        /// shared list is replaced.
        /// </summary>
        protected async Task FillMTypeAliases()
        {
            var ll = await _sizeCache.GetMTypeAliases();
            ll = ll.Distinct().OrderBy(k => k,new Calteto.Tools.StringNumericComparer()).ToList();
            mtypeAliases.Clear();
            mtypeAliases.AddRange(ll);
        }



        /// <summary>
        /// Returns to the last item in the history. Setting the current item pushes the item being
        /// left, so that push is popped again. Example: history [A], current B. Popping A leaves
        /// the history empty, setting A pushes B, the count rises from 0 to 1, and B is popped, so
        /// repeated Back does not bounce between A and B.
        /// </summary>
        public void GoBack()
        {
            if (_currentItemHistory.Count > 0)
            {
                var last = _currentItemHistory.Pop();
                // Anything in the history that is not an IJobItem is dropped without navigating.
                if (last is IJobItem item)
                {
                    var count = _currentItemHistory.Count;
                    SetCurrentItem(item);
                    if (_currentItemHistory.Count > count)
                    {
                        _currentItemHistory.Pop();
                    }
                }
            }
        }

        /// <summary>
        /// Moves to the parent of the current item. The parent is used only when it is both a job
        /// item and a document view model; otherwise the selection stays.
        /// </summary>
        public void GoUp()
        {
            if (_currentItem is IJobItem item)
            {
                var parent = item.ParentVM(Locator);
                if (parent is IJobItem and IDocumentVM ji)
                {
                    this.CurrentItem = ji;
                }
            }
        }

        public part? CurrentPart { get; set; }
        public partdef? CurrentPartDef { get; set; }

        /// <summary>
        /// Accepts either a view model or a plain document. A document is resolved to its view
        /// model through the locator first. Other objects, or a document with no view model, leave
        /// the selection unchanged.
        /// </summary>
        public void SetCurrentItem(object item)
        {
            if (item is IDocumentVM vm)
            {
                this.CurrentItem = vm;
                return;
            }
            if (item is IDocument doc)
            {
                var vm2 = Locator.ResolveVM(doc);
                if (vm2 != null)
                {
                    this.CurrentItem = vm2;
                }
            }
        }

        public override IDocumentVM CurrentItem
        {
            get { return _currentItem; }
            set
            {
                // set records that a change was attempted, so CanCreateItem is re-raised even if
                // InternalSetCurrentItem throws. Setting the same item returns before any history
                // push.
                bool set = false;
                try
                {
                    if (_currentItem == value)
                    {
                        return;
                    }
                    // Only job items enter the history. Leaving, for example, a non-job view model
                    // records nothing for GoBack.
                    if (_currentItem is IJobItem ij)
                    {
                        _currentItemHistory.Push(ij);
                    }
                    set = true;
                    InternalSetCurrentItem(value);

                }
                catch (Exception er)
                {
                    // Failures while switching items are reported through the locator instead of
                    // escaping to the binding that set the property.
                    Locator.SendError(er);
                }
                finally
                {
                    if (set)
                    {
                        RaisePropertyChanged(nameof(this.CanCreateItem));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the takeoff list of whichever of the four known view model types is current, or
        /// null for any other item such as a part.
        /// </summary>
        public IEnumerable? CurrentTakeoff
        {
            get
            {
                if (CurrentItem is jobVM djob)
                {
                    return djob.Takeoff;
                }
                if (CurrentItem is jobExtraVM dwgs)
                {
                    return dwgs.Takeoff;
                }
                if (CurrentItem is drawingVM draw)
                {
                    return draw.Takeoff;
                }
                if (CurrentItem is assemblyVM asm)
                {
                    return asm.Takeoff;
                }
                return null;
            }
        }

        string? _copyText;
        public string? CopyText
        {
            get => _copyText;
            set => Set(ref _copyText, value);
        }

        Visibility _copyVisibility;
        public Visibility CopyCurrentVisibility
        {
            get => _copyVisibility;
            set => Set(ref _copyVisibility, value);
        }

        string? _currentItemToolTip;
        public string? CurrentItemToolTip
        {
            get => _currentItemToolTip;
            private set => Set(ref _currentItemToolTip, value);
        }

        /// <summary>
        /// Runs only on a real change. It sets the add tooltip, the copy menu text and the copy
        /// command's visibility for the new level, then clears the child selections in the views,
        /// publishes the selection and raises CurrentTakeoff.
        /// </summary>
        private void InternalSetCurrentItem(IDocumentVM value)
        {
            if (Set(ref _currentItem, value))
            {
                // The first matching interface wins, so the order of these checks decides the
                // labels for a view model that implements more than one.
                if (_currentItem is IJobExtra)
                {
                    this.CurrentItemToolTip = "Add Drawing";
                    this.CopyText = "Copy Price";
                    this.CopyCurrentVisibility = Visibility.Visible;
                }
                else if (_currentItem is IDrawing)
                {
                    this.CurrentItemToolTip = "Add Assembly";
                    this.CopyText = "Copy Drawing";
                    this.CopyCurrentVisibility = Visibility.Visible;
                }
                else if (_currentItem is IAssembly)
                {
                    this.CurrentItemToolTip = "Add Part";
                    this.CopyText = "Copy Assembly";
                    this.CopyCurrentVisibility = Visibility.Visible;
                }
                else if (_currentItem is IAssemblyPart)
                {
                    this.CurrentItemToolTip = "";
                    this.CopyCurrentVisibility = Visibility.Collapsed;
                }
                else if (_currentItem is IJob)
                {
                    this.CurrentItemToolTip = "";
                    this.CopyText = "Copy Job";
                    this.CopyCurrentVisibility = Visibility.Collapsed;
                }
                ClearChildSelections();
                CurrentItemPath();
                RaisePropertyChanged(nameof(CurrentTakeoff));
            }
        }

        /// <summary>
        /// Only job items from the selection reach the clipboard; other row objects are filtered
        /// out.
        /// </summary>
        internal void CopySelection(IEnumerable<object> items)
        {
            var data = items.OfType<IJobItem>();
            _clipboard.Copy(data);
        }

        /// <summary>
        /// The menu's Copy: the current price, drawing or assembly (CopyText names it) onto the clipboard.
        /// </summary>
        public void CopyCurrent()
        {
            if (CurrentItem is IJobItem item)
            {
                CopySelection(new object[] { item });
            }
        }

        /// <summary>
        /// Pastes into the current item when it is a job item; otherwise nothing happens.
        /// </summary>
        public void PasteSelection()
        {
            if (CurrentItem is IJobItem job)
            {
                PasteSelection(job);
            }
        }
        /// <summary>
        /// The target is unwrapped to its document, and each level accepts only its direct child
        /// type: an extra takes drawings, a drawing assemblies, an assembly parts. Clipboard
        /// entries of other types are skipped.
        /// </summary>
        public void PasteSelection(IJobItem item)
        {
            var p = TakeoffDocument(item);

            var data = _clipboard.PasteLast();
            if (p is jobExtra ex)
            {
                Paste<jobExtra, drawing>(ex, data);
            }
            else if (p is drawing dwg)
            {
                Paste<drawing, assembly>(dwg, data);
            }
            else if (p is assembly asm)
            {
                Paste<assembly, part>(asm, data);
            }
        }

        /// <summary>
        /// Filters the pasted items to TChild and copies each under newParent.
        /// </summary>
        private void Paste<TParent, TChild>(TParent newParent, IEnumerable items)
            where TParent : IJobItem
            where TChild: IJobItem
        {
            foreach (var item in items)
            {
                if (item is TChild ji)
                {
                    PasteJobItem(newParent, ji);
                }
            }
        }

        /// <summary>
        /// Clones the item together with its descendants. Only the top clone is re-parented and
        /// given the next sort number under the new parent. The descendants are stored as CloneNew
        /// returned them. The parent must already have an Id.
        /// </summary>
        protected void PasteJobItem(IJobItem newParent, IJobItem tocopy)
        {
            if (newParent != null && newParent.Id != null && tocopy != null)
            {
                var (top, items) = tocopy.CloneNew(Locator);
                top.sortNumber = newParent.TakeoffSet(Locator).NextPartSort();
                top.parentId = newParent.Id;
                StoreNew(top);
                foreach (var item in items)
                {
                    StoreNew(item);
                }
            }
        }

        /// <summary>
        /// Stores a new drawing, assembly or part through the repository. Any other item type is
        /// ignored.
        /// </summary>
        private void StoreNew(IJobItem item)
        {
            if (item is drawing dwg)
            {
                Repository.StoreNew(dwg);
            }
            else if (item is assembly asm)
            {
                Repository.StoreNew(asm);
            }
            else if (item is part p)
            {
                Repository.StoreNew(p);
            }
        }

        /// <summary>
        /// Deletion goes ahead only after the user confirms. The selection is copied to a list
        /// first, so deletions cannot disturb its enumeration.
        /// </summary>
        internal void DeleteSelection(IEnumerable<object> items)
        {
            if (DialogService.Ask("Are you sure you want to delete the selected items and their sub parts?"))
            {
                var datas = items.OfType<IJobItem>().ToList();
                foreach (var data in datas)
                {
                    DeleteItem(data);
                }
            }
        }

        /// <summary>
        /// Deletes depth first. The children listed by FinalizeList are deleted recursively before
        /// the item itself, so a drawing loses its assemblies and their parts before it is removed.
        /// An item that is not a drawing, assembly or part is not deleted, but its children still
        /// are.
        /// </summary>
        private void DeleteItem(IJobItem p)
        {
            p = TakeoffDocument(p);
            if (p != null)
            {
                foreach (var item in p.TakeoffSet(Locator).FinalizeList())
                {
                    DeleteItem(item);
                }
            }
            if (p is drawing dwg)
            {
                Repository.Delete(dwg);
            }
            else if (p is assembly asm)
            {
                Repository.Delete(asm);
            }
            else if (p is part part)
            {
                Repository.Delete(part);
            }
        }

        /// <summary>
        /// Publishes the current item on ItemSelected when it is a job item.
        /// </summary>
        protected void CurrentItemPath()
        {
            if (_currentItem is IJobItem ji)
            {
                _itemSelected.OnNext(ji);
            }
        }
        /// <summary>
        /// Clears the child row selections in every open JobTakeoffView of this view model, so rows
        /// picked under the old item do not carry over.
        /// </summary>
        private void ClearChildSelections()
        {
            this.GetViews<JobTakeoffView>().Apply(v => v.DeselectChildren());
        }

        public IObservable<IJobItem> ItemAdded => _itemAdded;
        public IObservable<IJobItem> ItemSelected => _itemSelected;

        /// <summary>
        /// Adds a part under the current assembly with the next sort number. When the assembly has
        /// a blank name and this new part is its only part, the part takes the assembly's mark and
        /// quantity. Example: an assembly with quan 0 sets both quantities to 1; an assembly with
        /// quan 4 gives the part 4.
        /// </summary>
        public part CreatePart()
        {
            if (CurrentJob != null)
            {
                if (CurrentItem is IAssembly a)
                {
                    var p = new part();
                    p.SetNewId();
                    p.assemblyId = a.Id;
                    p.jobId = a.jobId;
                    p.sortNumber = a.Parts(Locator).NextPartSort();
                    this.Repository.StoreNew(p);
                    if (string.IsNullOrWhiteSpace(a.name))
                    {
                        // The count is taken after StoreNew, so a count of 1 means the new part is
                        // the assembly's first part.
                        var count = a.Parts(Locator).Count();
                        if (count == 1)
                        {
                            p.mark = a.mark;
                            if (a.quan == 0)
                            {
                                p.quan = a.quan = 1;
                            }
                            else
                            {
                                p.quan = a.quan;
                            }
                        }
                    }
                    _itemAdded.OnNext(p);
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Deletes the job's part definitions whose total quantity is zero. A snapshot list is
        /// taken first because each deletion changes the live set.
        /// </summary>
        public void RemoveZeroPartDefs()
        {
            foreach (var zero in _currentPartDefs.Where(p => p.totalquan == 0).ToList())
            {
                this.Repository.Delete(zero);
            }
        }

        /// <summary>
        /// Works on a copied list, so the caller can pass a live collection that the deletions
        /// change.
        /// </summary>
        public void RemoveParts(IEnumerable<part> parts)
        {
            foreach (var p in parts.ToList())
            {
                DeletePart(p);
            }
        }

        DocumentSet<partdef>? _sortedPartDefs;
        DocumentSet<partdef>? _currentPartDefs;
        DocumentSet<assembly>? _currentAssemblies;
        DocumentSet<drawing>? _currentDrawings;

        bool _busyNest;

        /// <summary>
        /// Rebuilds the job's part definition set and the filtered SortedPartDefs pipeline. The
        /// current filter predicate is pushed at once, because the pipeline takes its predicate
        /// from updatePartdefFilter. Both sets become null when there is no job.
        /// </summary>
        protected void ResetCurrentPartDefs()
        {
            if (CurrentJob is jobVM djob)
            {
                var id = djob.Id;
                _currentPartDefs = Repository.DocumentSet<partdef>(bp => bp.jobId == id);
                SortedPartDefs = Repository.Connect<partdef>().Filter<partdef, string>(updatePartdefFilter, true).DocumentSet<partdef>();
                updatePartdefFilter.OnNext(FilterPartDefs);
            }
            else
            {
                _currentPartDefs = null;
                SortedPartDefs = null;
            }
            RaisePropertyChanged("CurrentPartDefs");
        }

        string? _selectedPartdefFilterType;
        /// <summary>
        /// Every value pushed here replaces the predicate of the SortedPartDefs pipeline. The
        /// filter type and size filter setters push FilterPartDefs again, so the pipeline
        /// re-evaluates.
        /// </summary>
        Subject<Func<partdef, bool>> updatePartdefFilter = new Subject<Func<partdef, bool>>();


        public string? PartdefFilterType
        {
            get
            {
                return _selectedPartdefFilterType;
            }
            set
            {
                if(this.Set(ref _selectedPartdefFilterType, value))
                {
                    updatePartdefFilter.OnNext(FilterPartDefs);
                }
            }
        }

        public string? PartDefSizeFilter
        {
            get
            {
                return partDefSizeFilter;
            }
            set
            {
                if (this.Set(ref partDefSizeFilter, value))
                {
                    updatePartdefFilter.OnNext(FilterPartDefs);
                }
            }
        }

        /// <summary>
        /// Matches the filter text against type and size joined with no separator, ignoring case.
        /// Example: type "W" and size "10X12" make "W10X12". The filter "w10" passes with Starts
        /// With and Contains but fails with Equals. An empty filter passes everything, and any
        /// filter type other than the two named ones, including null, falls back to Contains.
        /// </summary>
        private bool FilterPartDefs(partdef def)
        {
            var filter = this.PartDefSizeFilter;
            if (!filter.IsEmpty())
            {
                if(this.PartdefFilterType == startswith)
                {
                    return (def.type + def.size).StartsWith(filter, StringComparison.OrdinalIgnoreCase);
                }
                else if(this.PartdefFilterType == equals)
                {
                    return (def.type + def.size).Equals(filter, StringComparison.OrdinalIgnoreCase);
                }
                return (def.type + def.size).Contains(filter,StringComparison.OrdinalIgnoreCase);
            }
            return true;
        }

        IEnumerable<string> _filterTypes = new string[] { contains, startswith, equals };
        string? partDefSizeFilter;

        public IEnumerable<string> FilterTypes => _filterTypes;

        /// <summary>
        /// Rebuilds the job's assembly set, or clears it without a job, and raises the change by
        /// name because CurrentAssemblies is computed from the field.
        /// </summary>
        protected void ResetCurrentAssemblies()
        {
            if (CurrentJob is jobVM djob)
            {
                var id = djob.Id;
                _currentAssemblies = Repository.DocumentSet<assembly>(bp => bp.jobId == id);
            }
            else
            {
                _currentAssemblies = null;
            }

            RaisePropertyChanged("CurrentAssemblies");
        }
        /// <summary>
        /// Same as ResetCurrentAssemblies for drawings. Only the import paths call it.
        /// </summary>
        protected void ResetCurrentDrawings()
        {
            if (CurrentJob is jobVM djob)
            {
                _currentDrawings = Repository.DocumentSet<drawing>(bp => bp.jobId == djob.Id);
            }
            else
            {
                _currentDrawings = null;
            }

            RaisePropertyChanged("CurrentDrawings");
        }

        public DocumentSet<partdef>? SortedPartDefs 
        {
            get { return _sortedPartDefs; }
            private set => Set(ref _sortedPartDefs, value);
        }

        /// <summary>
        /// Parts are deleted through the repository. The part definition total is then
        /// recalculated, and that step is skipped when the part has no definition.
        /// </summary>
        private void DeletePart(part part)
        {
            if (part != null)
            {
                // The definition is captured before the delete, so it is still at hand for the
                // recalculation afterwards.
                var def = part.def;
                this.Repository.Delete(part);
                if (def == null)
                {
                    return;
                }
                def.RecalculateTotalQuantity(Locator);
            }
        }

        /// <summary>
        /// Adds an assembly under the current drawing with the next sort number in that drawing's
        /// takeoff, and announces it on ItemAdded.
        /// </summary>
        public void CreateAssembly()
        {
            if (CurrentJob != null)
            {
                if (CurrentItem is IDrawing dwg)
                {
                    var asm = new assembly();
                    asm.SetAsNew();
                    asm.jobId = CurrentJob.Id;
                    asm.drawingId = dwg.Id;
                    asm.sortNumber = dwg.TakeoffSet(Locator).NextPartSort();
                    this.Repository.StoreNew(asm);
                    _itemAdded.OnNext(asm);
                }
            }
        }

        /// <summary>
        /// Deletes the parts through DeletePart first, so each part's definition total is
        /// recalculated, then deletes the assembly. The part list is copied first because the
        /// deletions change it.
        /// </summary>
        private void DeleteAssembly(assembly asm)
        {
            if (asm != null)
            {
                foreach (var item in asm.Parts(Locator).ToList())
                {
                    this.DeletePart(item);
                }
                this.Repository.Delete(asm);
            }
        }

        /// <summary>
        /// Creates a placeholder drawing numbered "new" and pulses the focus flag, so the view can
        /// move focus to the drawing number for editing.
        /// </summary>
        public void CreateDrawing()
        {
            CreateDrawing("new");
            IsDrawingNumberFocused = true;
        }

        /// <summary>
        /// Resolves the target extra from the current item. It returns null when the number is null
        /// or no extra can be found.
        /// </summary>
        private drawing? CreateDrawing(string dwgno)
        {
            if (dwgno == null)
            {
                return null;
            }
            var ex = CurrentExtra;
            if (ex != null)
            {
                return CreateDrawing(dwgno, ex);
            }
            return null;
        }

        /// <summary>
        /// Creates the drawing with the remembered date and drawn-by defaults, places it under the
        /// extra with the next sort number, stores it and publishes it on ItemAdded.
        /// </summary>
        private drawing? CreateDrawing(string dwgno,jobExtra ex)
        {
            if (dwgno == null)
            {
                return null;
            }
            if (ex != null)
            {
                var extra = ex;
                var dwg = new drawing()
                {
                    number = dwgno,
                    date = LastDate,
                    drawnBy = this.LastDrawnBy,

                };
                dwg.SetNewId();
                dwg.jobId = extra.jobId;
                dwg.extraId = extra.Id;
                dwg.sortNumber = extra.Drawings(Locator).NextPartSort();
                this.Repository.StoreNew(dwg);
                _itemAdded.OnNext(dwg);
                return dwg;
            }
            return null;
        }

        /// <summary>
        /// Creates a drawing from extracted drawing info, then applies the rest of the info and the
        /// attachment through UpdateDrawing.
        /// </summary>
        private async Task<drawing?> CreateDrawing(DrawingInfo dwgi,Attachment? a,jobExtra ex)
        {
            var dwg = CreateDrawing(dwgi.DrawingNumber, ex);
            if (dwg != null)
            {
                await UpdateDrawing(dwg, dwgi, a);
                return dwg;
            }
            return null;
        }

        /// <summary>
        /// Copies the extracted info onto the drawing. When an attachment is given, the attachment
        /// service supersedes the drawing's attachments with it, and Attachments is raised so bound
        /// views reload.
        /// </summary>
        private async Task UpdateDrawing(IDrawing dwg, DrawingInfo res, Attachment? a)
        {
            dwg.Update(res);
            if(a != null)
            {
                await Locator.Resolve<IAttachmentService>().SuperceedAttachemnts(dwg,a);
                dwg.RaisePropertyChanged("Attachments");
            }
        }

        /// <summary>
        /// Asks the AI client to extract bill-of-material lines from the attachment's data. Nothing
        /// happens without an attachment.
        /// </summary>
        private async Task ImportBOM(drawing dwg, Attachment? a, Ai ai)
        {
            if (a != null)
            {
                var bom = await ai.ExtractBom(a.Data);
                await ImportBOM(dwg, bom);
            }
        }

        /// <summary>
        /// The lines are handed on only when the drawing already has assemblies; a drawing without
        /// assemblies gets nothing from this call.
        /// </summary>
        private async Task ImportBOM(drawing dwg, IEnumerable<BomLine> lines)
        {
            using var asms = dwg.Assemblies(Locator);
            if (asms.Any())
            {
                await MergeBOM(dwg, lines);
            }
        }

        private async Task MergeBOM(drawing dwg, IEnumerable<BomLine> lines)
        {
            using var asms = dwg.Assemblies(Locator);
            var exists = asms.Any();
        }
        private async Task NewBOM(drawing dwg, IEnumerable<BomLine> lines)
        {
            using var asms = dwg.Assemblies(Locator);
            var exists = asms.Any();
        }

        bool _isDrawingNumberFocused;

        /// <summary>
        /// Acts as a one-shot pulse. Setting true raises the change, which the view can use to
        /// focus the field, and the setter then resets it to false at once, so the next true is
        /// again a change.
        /// </summary>
        public bool IsDrawingNumberFocused
        {
            get => _isDrawingNumberFocused;
            set
            {
                Set(ref _isDrawingNumberFocused, value);
                if (_isDrawingNumberFocused)
                {
                    IsDrawingNumberFocused = false;
                }
            }
        }

        GroupSync? jobUpdates;

        /// <summary>
        /// Leaves the update group joined by RegisterForUpdates.
        /// </summary>
        protected override async Task DeleteRegistrations()
        {
            await LeaveGroup(jobUpdates);
        }

        /// <summary>
        /// Joins the "JobTakeoff" sync group keyed by the job id with the company id included, so
        /// CacheSync receives this job's changes. jobUpdates keeps the group for
        /// DeleteRegistrations.
        /// </summary>
        protected override async Task RegisterForUpdates()
        {
            if (CurrentJob is jobVM djob)
            {
                jobUpdates = new GroupSync() { GroupName = "JobTakeoff", GroupId = djob.Id, IncludeCompanyId = true };
                await JoinGroup(jobUpdates);
            }
        }

        /// <summary>
        /// Applies documents pushed through the update group. Each known type is stored only when
        /// its jobId, or its own Id for a job, matches the current job. Unknown types, or any
        /// object arriving while no job is loaded, are ignored.
        /// </summary>
        protected override void CacheSync(object obj)
        {
            if (CurrentJob is jobVM djob)
            {
                if (obj is jobExtra extra)
                {
                    if (extra.jobId == djob.Id)
                    {
                        Repository.StoreItem(extra);
                    }
                }
                else if (obj is drawing dwg)
                {
                    if (dwg.jobId == djob.Id)
                    {
                        Repository.StoreItem(dwg);
                    }
                }
                else if (obj is assembly asm)
                {
                    if (asm.jobId == djob.Id)
                    {
                        Repository.StoreItem(asm);
                    }
                }
                else if (obj is part part)
                {
                    if (part.jobId == djob.Id)
                    {
                        Repository.StoreItem(part);
                    }
                }
                else if (obj is partdef def)
                {
                    if (def.jobId == djob.Id)
                    {
                        Repository.StoreItem(def);
                    }
                }
                else if (obj is jobNest nest)
                {
                    if (nest.jobId == djob.Id)
                    {
                        Repository.StoreItem(nest);
                    }
                }
                else if (obj is job updatedJob)
                {
                    if (updatedJob.Id == djob.Id)
                    {
                        // The job itself is stored through StoreItemETag under typeof(bid), unlike
                        // the other types, which go through StoreItem.
                        this.Repository.StoreItemETag(typeof(bid), updatedJob);
                    }
                }
            }
        }

        public ReadOnlyObservableCollection<partdef>? CurrentPartDefs => _currentPartDefs;
        public ReadOnlyObservableCollection<assembly>? CurrentAssemblies => _currentAssemblies;
        public ReadOnlyObservableCollection<drawing>? CurrentDrawings => _currentDrawings;

        /// <summary>
        /// NestBusy stays true for the whole run and is reset in finally, so a busy indicator
        /// clears even when nesting fails. Errors are reported, not rethrown.
        /// </summary>
        public async Task RunNest()
        {
            NestBusy = true;
            try
            {
                var nest = this.CurrentNest;
                await RunNestAsync(nest);
            }
            catch (Exception er)
            {
                await Locator.SendError(er);
            }
            finally
            {
                NestBusy = false;
            }
        }

        /// <summary>
        /// Adds the given part definitions to the current nest. Nothing happens without a nest.
        /// </summary>
        public void SendPartsToCurrentNest(IEnumerable<partdef> parts)
        {
            var nest = this.CurrentNest;
            if (nest != null)
            {
                nest.AddParts(parts);
            }
        }

        public bool NestBusy
        {
            get { return _busyNest; }
            set => Set(ref _busyNest, value);
        }

        /// <summary>
        /// Builds a fresh nesting engine for each run from the size cache and the locator. A null
        /// nest does nothing, and engine errors are reported through the locator.
        /// </summary>
        public async Task RunNestAsync(jobNest nest)
        {
            try
            {
                if (nest != null)
                {
                    JobNestEngine engine = new JobNestEngine(_sizeCache, Locator);
                    await engine.Nest(nest);
                }
            }
            catch (Exception er)
            {
                await Locator.SendError(er);
            }
        }

        jobNest? _currentNest;

        public jobNest? CurrentNest
        {
            get => _currentNest;
            set => Set(ref _currentNest, value);
        }

        object? currentNestPartItem;

        public object? CurrentNestPartItem
        {
            get { return currentNestPartItem; }
            set => Set(ref currentNestPartItem, value);
        }

        object? currentNestItem;

        public object? CurrentNestItem
        {
            get { return currentNestItem; }
            set => Set(ref currentNestItem, value);
        }

        object? currentStockItem;

        public object? CurrentStockItem
        {
            get { return currentStockItem; }
            set => Set(ref currentStockItem, value);
        }

        const string NestReportId = "JobNestingReport";
        const string NestDataName = "Nest";

        /// <summary>
        /// Copies a text summary of the current nest to the system clipboard. Nothing happens when
        /// the nest is missing, is not a Nest, or yields no text.
        /// </summary>
        public void CopyNest()
        {
            var nest = CurrentNest as Nest;
            var text = nest?.Summarize();
            if (text != null)
            {
                Clipboard.SetText(text);
            }
        }
        /// <summary>
        /// Builds the nesting report from job header info and the nest. The file name is "&lt;job
        /// number&gt; - Nest &lt;nest name&gt;.pdf". The report document is loaded before it is
        /// returned, so preview, print, design and save can use it at once. It reads CurrentJob
        /// without a null check.
        /// </summary>
        private async Task<ReportAdv> NestReport(jobNest nest)
        {
            var job = CurrentJob;
            var info = new { job.name, job.number, job.address, job.customer };
            var report = new ReportAdv(NestReportId, Locator)
                .Info(info)
                .With(NestDataName, nest);
            report.SetFileName($"{CurrentJob.number} - Nest {nest.Name}.pdf");
            report.SyncLevel = 3;
            await report.LoadReportDoc();
            return report;
        }
        public async Task PreviewNest()
        {
            await PreviewNest(CurrentNest);
        }
        /// <summary>
        /// These overloads share one pattern: a null nest does nothing; otherwise they build the
        /// report and preview, print, open the designer or save it.
        /// </summary>
        public async Task PreviewNest(jobNest? nest)
        {
            if (nest != null)
            {
                var report = await NestReport(nest);
                report.Preview(_caller,"Nest - " + nest.Name + " Preview");
            }
        }
        public async Task PrintNest()
        {
            await PrintNest(CurrentNest);
        }
        public async Task PrintNest(jobNest? nest)
        {
            if (nest != null)
            {
                var report = await NestReport(nest);
                report.PrintAndRelease();
            }
        }
        public async Task DesignNest()
        {
            await DesignNest(CurrentNest);
        }
        public async Task DesignNest(jobNest? nest)
        {
            if (nest != null)
            {
                var report = await NestReport(nest);
                report.Design();
            }
        }
        public async Task SaveNestToPdf()
        {
            await SaveNestToPdf(CurrentNest);
        }

        /// <summary>
        /// Reads materials from the internal clipboard, wraps each in a NestingItem and adds it to
        /// the current nest as stock.
        /// </summary>
        public void PastStock()
        {
            var nest = CurrentNest;
            if (nest != null)
            {
                var items = _clipboard.Paste<IMaterial>();
                foreach (var item in items)
                {
                    if (item is IMaterial material)
                    {
                        var nested = NestingItem.Create(material);
                        nest.AddStock(nested);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the PDF under the report's file name into the current job's folder, then releases
        /// the report.
        /// </summary>
        public async Task SaveNestToPdf(jobNest? nest)
        {
            if (nest != null)
            {
                var report = await NestReport(nest);
				report.SaveToPdfAndRelease(report.FileName, await CurrentJob.Folder());
            }
        }

        #endregion


        /// <summary>
        /// Hands the base class the current job with the null warning suppressed; callers get null
        /// before a job is loaded.
        /// </summary>
        protected override jobVM GetCurrentJob()
        {
            return CurrentJob!;
        }

        #region TEK
        /// <summary>
        /// Same flow as ImportKiss for Cards export files, awaiting the importer's import and post,
        /// then rebuilding the drawing, assembly and part definition sets.
        /// </summary>
        internal async Task ImportTeklaExport()
        {
            var ex = this.CurrentExtra;
            if (ex != null)
            {
                var file = OpenCardsFile();
                var importer = new CardsImporterService();
                var cdrawings = await importer.Import(file);
                await importer.Post(cdrawings, Repository, Locator, ex);
                ResetCurrentDrawings();
                ResetCurrentAssemblies();
                ResetCurrentPartDefs();
            }

        }
        #endregion
        /// <summary>
        /// Runs the drop import under the base class's Busy wrapper.
        /// </summary>
        public void DropDrawings(IEnumerable<Attachment> a)
        {
            Busy(DropDrawingsAsync, a);
        }

        /// <summary>
        /// Starts one import per attachment. Once more than ten are pending, it waits until any one
        /// of them finishes and then clears the list before starting more. At the end it waits for
        /// the tasks still in the list.
        /// </summary>
        private async Task DropDrawingsAsync(IEnumerable<Attachment> a)
        {
            List<Task> tasks = new List<Task>();
            foreach (var att in a)
            {
                if (tasks.Count > 10)
                {
                    await Task.WhenAny(tasks);
                    tasks.Clear();
                }
                var task = DropDrawingAsync(att);
                tasks.Add(task);
            }
            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Only PDF attachments are handled, one page at a time. For each page a Document
        /// Intelligence client is created if it is configured and the drawing number is read. A
        /// page with a number then updates the matching drawing in the current extra, or creates
        /// one, and imports its BOM. A failure on one page is reported, and the loop moves on to
        /// the next page.
        /// </summary>
        private async Task DropDrawingAsync(Attachment a)
        {
            if (a.AttachmentType == AttachmentType.Pdf)
            {
                foreach (var page in a.SeparatePages())
                {

                    // Each page's bytes go into their own stream, which is disposed when that
                    // page's iteration ends.
                    using var ms = new System.IO.MemoryStream(page.Data);
                    try
                    {
                        if (DocumentIntelligenceClientFactory.TryCreate(out var client, out var endpoint))
                        {
                            Ai ai = new Ai(client);
                            var res = await ai.ExtractDrawingNumber(ms);
                            if (res is not null && res.DrawingNumber.NotEmpty())
                            {
                                var ex = CurrentExtra;
                                if (ex != null)
                                {
                                    var dwg = await ImportDrawing(ex, res, a);
                                    if (dwg != null)
                                    {
                                        await ImportBOM(dwg, a, ai);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception er)
                    {
                        await Locator.SendError(er);
                    }
                }
            }
        }

        /// <summary>
        /// Unwraps a view model to its underlying job item document when it has one; otherwise it
        /// returns the item unchanged.
        /// </summary>
        private static IJobItem TakeoffDocument(IJobItem item)
        {
            if (item is IDocumentVM vm && vm.Document is IJobItem doc)
            {
                return doc;
            }
            return item;
        }

        /// <summary>
        /// Finds the price extra that new drawings go under. An extra or extra view model is used
        /// directly, a job gives its base extra, and any other job item gives the extra it belongs
        /// to. Anything else gives null.
        /// </summary>
        jobExtra? CurrentExtra
        {
            get
            {
                jobExtra? ex = null;
                var item = CurrentItem;
                if (item is jobExtra e)
                {
                    ex = e;
                }
                else if (item is jobExtraVM eVM)
                {
                    ex = eVM.doc;
                }
                else if (item is IJob job)
                {
                    ex = job.BaseExtra(Locator);
                }else if(item is IJobItem and IDocumentVM vm)
                {
                    ex = (vm.Document as IJobItem)?.JobExtra(Locator);
                }
                else if(item is IJobItem j)
                {
                    ex = j.JobExtra(Locator);
                }
                return ex;
            }
        }

        public IMTypeMSizeCache SizeCache => _sizeCache;

        /// <summary>
        /// Trims the number and looks for an exact match among the job's drawings. It relies on
        /// CurrentDrawings being set.
        /// </summary>
        private bool DrawingExists(string dwgno)
        {
            var no = dwgno.Trim();
            var existing = this.CurrentDrawings.Where(d => d.number == no).FirstOrDefault();
            return existing != null;
        }

        /// <summary>
        /// Looks only inside the given extra. Both sides are trimmed, the stored number through
        /// TrimNull, so "A-101 " matches a stored " A-101". A null number gives null.
        /// </summary>
        private drawing? GetDrawing(string dwgno, jobExtra ex)
        {
            if (dwgno == null)
            {
                return null;
            }
            var no = dwgno.Trim();
            var existing = ex.Drawings(Locator).Where(d => d.number.TrimNull() == no).FirstOrDefault();
            return existing;
        }

        /// <summary>
        /// Reuses a drawing with the same number in the extra and updates it from the extracted
        /// info and attachment. A new drawing is created only when there is no match.
        /// </summary>
        private async Task<drawing?> ImportDrawing(jobExtra ex, DrawingInfo res, Attachment? a)
        {
            var existing = GetDrawing(res.DrawingNumber, ex);
            if (existing != null)
            {
                await UpdateDrawing(existing, res, a);
                return existing;
            }
            return await CreateDrawing(res, a, ex);
        }
    }

}
