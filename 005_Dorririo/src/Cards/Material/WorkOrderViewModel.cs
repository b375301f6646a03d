/*
 * Drives the work order screen. It loads, creates, edits and deletes work orders and their items
 * through the injected services and keeps them in the shared Repository, from which each order's
 * items are read through Locator at the moment they are needed. Order emails, quote emails,
 * printed reports and PDFs are all built from CurrentOrder and those items. Paging reuses one
 * paged query until the filter changes. Selecting an order swaps a SignalR group registration
 * keyed on that order's number, while a second registration with no group id covers work orders in
 * general.
 */
using Cards.Documents;
using Cards.Reports;
using Cards.Services;
using DorriRio;
using DorriRio.Material;
using DorriRio.Services;
using DorriRio.Shell;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;
using static Calteto.Tools.Length;

namespace Cards.Material;

public class WorkOrderViewModel : OrderViewModel<workorder, workorderitem>
{
    private List<workorderitem> _workorderitems;
    private WorkOrderService _woService;
    private WorkOrderItemService _woitemService;
    private BusinessFunctionService _bService;
    private ReportService _rptService;
    private RelayCommandAction _showMoreCommand;
    /// <summary>
    /// Paged query reused by successive ShowMore calls and rebuilt only on the first call or after
    /// a filter change.
    /// </summary>
    IPagedQuery<workorder> pQuery;
    /// <summary>
    /// Per-order update registration, replaced each time the current order changes.
    /// </summary>
    private GroupSync itemUpdates;
    /// <summary>
    /// Registration for work order updates not tied to one order, made in RegisterForUpdates and
    /// removed in DeleteRegistrations.
    /// </summary>
    private GroupSync orderUpdates;
    private bool _newpoenabled = true;

    public WorkOrderViewModel(WorkOrderService woService, WorkOrderItemService itemService, IMTypeMSizeCache sizeCache, BusinessFunctionService vendorService, ReportService rptService, Calteto.Tools.TMessenger messenger, Calteto.Repository.ILocator loc) : base(sizeCache, loc)
    {
        _caller = messenger;
        _woService = woService;
        _woitemService = itemService;
        _sizeCache = sizeCache;
        _bService = vendorService;
        _rptService = rptService;
        InitCommands();

        // Vendors load under Busy, so the constructor can return before the vendor cache is
        // filled; Prospects is raised again once loading finishes.
        Busy(LoadVendors);
    }

    public bool NewPOEnabled
    {
        get => _newpoenabled;
        set => Set(ref _newpoenabled, value);
    }

    private async Task LoadVendors()
    {
        // The predicate accepts every globally added business item, so vendors added elsewhere
        // also reach this repository.
        Repository.AcceptGlobalAddedItems<business>(c => true);
        await _bService.LoadVendorsIntoCache();
        RaisePropertyChanged(nameof(Prospects));
    }

    public async Task LoadWO(long wo)
    {
        var woq = await _woService.LoadPO(wo);
        // CurrentOrder is taken from the sequence StoreItems returns, not from the list the
        // service loaded.
        woq = Repository.StoreItems(woq);
        CurrentOrder = woq.FirstOrDefault();
    }

    public IEnumerable<workorderitem> workorderitems
    {
        get => _workorderitems;
        // Only a List<workorderitem> or null can be assigned; any other sequence fails the cast.
        private set => Set(ref _workorderitems, (List<workorderitem>)value);
    }
    public void Addworkorderitem()
    {
        try
        {
            // Newworkorderitem returns null when there is no current order or creation failed, and
            // then no grid row is activated.
            var n = Newworkorderitem();
            if (n != null)
            {
                ActivateGrid(n);
            }
        }
        catch (Exception x)
        {
            ReportError(x);
        }
    }

    public workorderitem AddToPo(part item)
    {
        if (CurrentOrder != null)
        {
            // The new item takes the order's number and a sort number after the existing parts;
            // without a current order nothing is stored and null is returned.
            var n = new workorderitem(item);
            n.number = CurrentOrder.number;
            n.sortNumber = CurrentOrder.Items(Locator).NextPartSort();
            StoreNewItem(n);
            return n;
        }
        return null;
    }

    public override bool BeforeSave()
    {
        // Every work order item in the repository is checked, not only those of the current order,
        // and one item with errors blocks the save.
        var itms = Repository.Items<workorderitem>();
        if (itms.Any(p => p.HasErrors))
        {
            ReportErrors(itms);
            return false;
        }
        return true;
    }

    public void Deleteworkorderitems()
    {
        // Rows selected in the grid take priority; the single SelectedItem is used only when no
        // rows are selected.
        var items = EditViewSelected<workorderitem>().ToList();
        if (items.Count == 0)
        {
            if (SelectedItem is workorderitem c)
            {
                items.Add(c);
            }
        }

        Deleteworkorderitems(items);
    }

    public void Deleteworkorderitems(IEnumerable<workorderitem> items)
    {
        if (items == null || !items.Any())
        {
            return;
        }
        var order = CurrentOrder;
        if (order is null)
            return;
        // Items are iterated from a snapshot, and only those belonging to the current order are
        // deleted; the rest are ignored.
        foreach (workorderitem it in items.ToList())
        {
            if (order.Items(Locator).Contains(it))
            {
                Repository.Delete(it);
            }
        }

        // Totals are recalculated even when none of the items matched.
        Recalc();
    }

    public void EditProspect()
    {
        if (CurrentOrder?.Vendor(Locator) is { } vn)
        {
            var vm = Locator.Current.VendorsVM();
            var cvm = new ContactCommunicationEditor();
            cvm.SearchVisible = false;
            cvm.DataContext = vm;
            vm.Prospect = (business)vn;
            DialogViewModel.ShowViewOk(cvm, Locator);
        }
    }

    public void NewPo()
    {
        // The button stays disabled for three seconds from the click, whether or not the order has
        // been created by then.
        NewPOEnabled = false;
        NewPo(null);
        ReEnableNewPO();
    }

    private async Task ReEnableNewPO()
    {
        await Task.Delay(3000);
        NewPOEnabled = true;
    }

    public async Task NewPo(Action afterCreate)
    {
        var wo = await _woService.NewWorkOrder();
        if (wo != null)
        {
            // With no signed-in user the creator is stored as an empty string.
            wo.createdBy = User()?.DisplayName ?? string.Empty;

            Repository.StoreNew(wo);
            CurrentOrder = wo;
            RaisePropertyChanged(nameof(Orders));
        }
        // The callback runs even when the service returned no order.
        afterCreate?.Invoke();
    }

    public void Email()
    {
        NotifyMissingVendorContact();
        var vm = Locator.Current.Resolve<EmailViewModel>(Guid.NewGuid().ToString());
        vm.EmailTo = CurrentOrder?.GetEmail(Locator) ?? string.Empty ;
        vm.EmailFrom = User()?.Email ?? string.Empty;
        vm.Body = EmailBody();
        vm.Subject = DisplayName;

        // The busy count is raised while the email window is open and lowered when it closes.
        AddBusy();
        vm.Closed += () => { RemoveBusy(); };
        vm.Show();
    }

    /// <summary>
    /// Turns a due date into a word for the email: today gives "today", the next day "tomorrow",
    /// two or three days ahead the weekday name, and anything else, past or later, the short date.
    /// For example, on a Monday a Wednesday date gives "Wednesday", a Friday date gives the short
    /// date, and null gives an empty string.
    /// </summary>
    private string FormatDate(DateTime? date)
    {
        if (date.HasValue)
        {
            var d = date.Value.Date;

            if (d == DateTime.Today)
                return "today";
            
            if (d == DateTime.Today.AddDays(1))
                return "tomorrow";

            if (d > DateTime.Today)
            {
                if (d < DateTime.Today.AddDays(4))
                {
                    return $"{d.DayOfWeek}";
                }
            }

            return d.ToShortDateString();
        }
        return "";
    }
    public string EmailBody()
    {
        StringBuilder sb = new StringBuilder();
        var order = CurrentOrder;
        if (order != null)
        {
            if (CurrentContact != null)
            {
                // Only the first space-separated word of the contact name is used; a blank name
                // adds nothing before the comma.
                var name = FirstName(CurrentContact.name ?? string.Empty);
                sb.Append(name);
                sb.Append(",");
            }
            sb.AppendLine();

            if (order.willCall)
            {
                sb.AppendFormat("Please proceed on WO#{0} for Will Call {1}",
                               order.number, FormatDate(order.dueDate));
            }
            else
            {
                sb.AppendFormat("Please proceed on WO#{0} for delivery {1}",
                                order.number,FormatDate(order.dueDate));
            }
            
            sb.AppendLine();
            sb.AppendLine();

            // Each item becomes one line, such as "(4) HSS 4x4 " for quantity 4, type "HSS", size
            // "4x4" and a blank grade, since blank parts are skipped; a positive length and a
            // positive unit cost are appended after it.
            foreach (workorderitem it in order.Items(Locator).ToList())
            {
                sb.AppendFormat("({0}) ", it.quan);
                foreach (string s in new[] { it.type, it.size, it.grade })
                {
                    if (!string.IsNullOrWhiteSpace(s))
                        sb.AppendFormat("{0} ", s);
                }

                if (it.length > 0)
                {
                    sb.Append($"x {Length.Format(it.length)} ");
                }

                if (it.costper > 0.00m)
                {
                    // The unit cost shows between two and five decimals, followed by its cost unit
                    // and the item total in currency format.
                    sb.Append($"@ {it.costper:$#,###0.00###}/{it.costdesig} = {it.totalcost:c}");
                }

                sb.AppendLine();

                // Item notes go on their own line under the item.
                if (!it.notes.IsNullOrWhiteSpace())
                {
                    sb.AppendLine(it.notes);
                }
            }

            sb.AppendLine();

            sb.AppendLine("Thank you,");
            sb.AppendLine(User()?.DisplayName);
            sb.AppendLine("Harbor Fabrication Ltd.");
            sb.AppendLine(User()?.Email);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Follows the same layout as EmailBody, but the opening line shows only the due date and item
    /// lines carry no prices.
    /// </summary>
    public string QuoteEmailBody()
    {
        StringBuilder sb = new StringBuilder();
        var order = CurrentOrder;
        if (order != null)
        {
            if (CurrentContact != null)
            {
                var name = FirstName(CurrentContact.name ?? string.Empty);
                sb.Append(name);
                sb.Append(",");
            }
            sb.AppendLine();

            if (order.willCall)
            {
                sb.AppendFormat("Please quote for Will Call {1}",
                               order.number, FormatDate(order.dueDate));
            }
            else
            {
                sb.AppendFormat("Please quote for delivery on {1}",
                                order.number, FormatDate(order.dueDate));
            }
            
            sb.AppendLine();
            sb.AppendLine();

            foreach (workorderitem it in order.Items(Locator).ToList())
            {
                sb.AppendFormat("({0}) ", it.quan);
                foreach (string s in new[] { it.type, it.size, it.grade })
                {
                    if (!string.IsNullOrWhiteSpace(s))
                        sb.AppendFormat("{0} ", s);
                }

                if (it.length > 0)
                {
                    sb.AppendFormat("x {0} ", Length.Format(it.length));
                }

                sb.AppendLine();

                if (!it.notes.IsNullOrWhiteSpace())
                {
                    sb.AppendLine(it.notes);
                }
            }

            sb.AppendLine();

            sb.AppendLine("Thank you,");
            sb.AppendLine(User()?.DisplayName);
            sb.AppendLine("Harbor Fabrication Ltd.");
            sb.AppendLine(User()?.Email);
        }

        return sb.ToString();
    }

    object? FirstName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return null;
        return name.Split(' ').FirstOrDefault();
    }

    /// <summary>
    /// Sets the ship-to name and address from the company record and clears will call; nothing
    /// changes when there is no order or no company is found.
    /// </summary>
    public async Task DefaultShipTo()
    {
        if (CurrentOrder != null)
        {
            if (await Locator.Current.GetCompany() is { } cm)
            {
                CurrentOrder.ShipTo = cm.Name;
                CurrentOrder.ShipToAddress = cm.CloneAddress();
                CurrentOrder.willCall = false;
            }
        }
    }

    public bool CanDefaultShipTo => CurrentOrder != null;

    public override async Task Print()
    {
        try
        {
            var por = NewWOReport();
            await por.LoadReportDoc();
            por.PrintAndRelease();
        }
        catch (Exception ex)
        {
            ReportError(ex);
        }

    }

    private ReportAdv NewWOReport()
    {
        // Print catches this exception and reports it, while Preview and SaveToPdf check
        // CurrentOrder before calling here.
        if (CurrentOrder is not { } por)
            throw new InvalidOperationException("No work order selected.");

        // The "workorder" report layout receives the order as "WO" and its items as "Items".
        return new ReportAdv("workorder", RptJobs, Locator, ("WO", por), ("Items", por.Items(Locator)));
    }

    JobsString RptJobs
    {
        get
        {
            if (CurrentOrder is not { } por)
                return new JobsString();
            // Joins the distinct job values of the order's items with semicolons, so items on jobs
            // A, B and A give "A;B"; with no order an empty JobsString is returned.
            var jbs = string.Join(";", por.Items(Locator).Select(p => p.job).Distinct()); ;

            return new JobsString { jobs = jbs };
        }
    }

    public override async Task Preview()
    {
        if (CurrentOrder != null)
        {
            var por = NewWOReport();
            await por.LoadReportDoc();
            por.Preview(_caller!, $"WO#{CurrentOrder.number} Preview");

        }
    }

    public override async Task Design()
    {
        var por = NewWOReport();
        await por.LoadReportDoc();
        por.Design();
    }

    public async Task SaveToPdf()
    {
        if (CurrentOrder != null)
        {
            var por = NewWOReport();
            await por.LoadReportDoc();
            por.SaveToPdfAndRelease($"WO-{CurrentOrder.number}.pdf");
        }
    }

    public void Receive()
    {

    }
    public void SendToCurrentNest()
    {

    }

    public void Split()
    {
        if (SelectedItem is workorderitem p)
        {
            Action<QuestionViewModel> qa = vm => {
                if (int.TryParse(vm.Answer, out int amt))
                {
                    // The selected item keeps the entered quantity; the rest goes on a new line of
                    // the order, as the Purchase Orders page's split does.
                    var rest = orderitem.Split(p, amt);
                    rest.orderedOn = p.orderedOn;
                    rest.sortNumber = CurrentOrder.Items(Locator).NextPartSort();
                    StoreNewItem(rest);
                }
            };

            // An answer that does not parse as an integer leaves the item unchanged.
            QuestionViewModel.Ask($"How many do you want to keep on the selected item?", qa, Locator);
        }
    }
    public void VoidPo()
    {

    }
    
    internal workorderitem Newworkorderitem()
    {
        try
        {
            if (CurrentOrder is not {} po)
                return null;

            var p = new workorderitem();
            p.number = po.number;
       
            p.SetAsNew();
            // An order without a date gives the item the default DateTime value.
            p.orderedOn = po.date.GetValueOrDefault();
            // Sorting after the order's existing parts places the new row at the end of the item
            // list.
            p.sortNumber = po.Items(Locator).NextPartSort();

            StoreNewItem(p);

            return p;
        }
        catch (Exception x)
        {
            ReportError(x);
            return null;
        }

    }

    void InitCommands()
    {
        _showMoreCommand = new RelayCommandAction(ShowMore);
    }

    public ICommand ShowMoreCommand => _showMoreCommand;

    public override void ShowMore()
    {
        Busy(ShowMoreAsync);
    }

    private async Task ShowMoreAsync()
    {
        // Each call fetches and stores the next page, so pages accumulate in the repository until
        // the query is rebuilt.
        if (pQuery == null || _filterChanged)
        {
            await ResetPagedQuery();
            _filterChanged = false;
        }

        var os = await pQuery.ExecuteNext();

        Repository.StoreItems(os);
    }

    private async Task ResetPagedQuery()
    {
        // A non-empty filter selects the search query; otherwise all work orders are paged.
        if (CurrentFilter?.NotEmpty() == true)
        {
            pQuery = _woService.PagedSearchQuery(CurrentFilter);
        }
        else
        {
            pQuery = _woService.PagedQuery();
        }
    }

    public override ObservableCollection<contact> Contacts => CurrentProspect?.Contacts;

    protected override void DeleteItems(IEnumerable deleteItems)
    {
        var delps = deleteItems.Cast<workorderitem>();
        Deleteworkorderitems(delps);
    }

    protected override async Task LoadOrderItems()
    {
        if (CurrentOrder is { } co)
        {
            try
            {
                // Failures while loading items are sent to Locator as errors rather than thrown to
                // the caller.
                await SetRecentHistory(co.Id);
                var num = co.number;

                var pjs = await _woitemService.LoadWOItems(num);
                Repository.StoreItems(pjs);
            }
            catch (Exception ex)
            {
                Locator.SendError(ex);
            }

        }
    }

    public override string FilterWatermark => "Enter WO# or Vendor";

    void ActivateGrid(workorderitem p)
    {
        if (p == null)
            return;

        // Only the first open WorkOrderView has its grid row activated.
        if (GetViews<WorkOrderView>().FirstOrDefault() is { } pv)
        {
            pv.woitemsGrid.ActivateItem(p);
        }
    }
    public override string DisplayName => $"WO# {CurrentOrder?.number}";

    void ReportErrors(IEnumerable<workorderitem> entitySet)
    {
        // Each item with errors adds a line naming its order number, so several bad items on one
        // order repeat that line.
        var related = entitySet.Where(p => p.HasErrors);
        if (related.Any())
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("There are errors you must fix before you can save.");
            sb.AppendLine();
            foreach (var item in related)
            {
                sb.AppendLine($"Error in items on WO# {item.number}");
            }
            DialogService.Alert(sb.ToString());
        }
    }

    protected override void CurrentOrderChanged(workorder order)
    {
        // The registration swap runs under Busy, so the view shows activity until it finishes.
        Busy(OrderChanged, order);
    }

    async Task OrderChanged(workorder s)
    {
        // The registration for the previous order is removed before one is made for the new order;
        // with a null order none is made.
        await DeleteRegistration();
        if (s != null)
        {
            // Updates for the order come from the "Shipping" group, keyed by the order number and
            // scoped to the company.
            itemUpdates = new GroupSync { GroupName = "Shipping", GroupId = s.number.ToString(), IncludeCompanyId = true };

            var sr = await SignalR();

            await sr.RegisterUpdatesFor(itemUpdates);
        }
    }

    async Task DeleteRegistration()
    {
        await (await SignalR()).RemoveGroupRegistration(itemUpdates);
    }

    protected override async Task DeleteRegistrations()
    {
        await (await SignalR()).RemoveGroupRegistration(orderUpdates);
    }

    protected override async Task RegisterForUpdates()
    {
        var sr = await SignalR();
        // This registration has no group id, so it is not tied to any one order.
        orderUpdates = new GroupSync { GroupName = "Shipping", IncludeCompanyId = true };
        await sr.RegisterUpdatesFor(orderUpdates);
    }
}
