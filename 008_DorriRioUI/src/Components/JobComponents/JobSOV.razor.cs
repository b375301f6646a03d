/*
 * Renders a two-pane job editor: a tree of the job and its SOV items on the left, and on the right
 * breadcrumbs, tabbed Takeoff, Rates, Scope, Exclusions and Summary views, and an amount strip for
 * whichever item is current. The shared state is VM.CurrentItem. Tree selection, breadcrumb clicks
 * and grid row clicks all set it and then call RefreshTakeoffItems, so the grid shows that item's
 * children. OnParametersSetAsync binds the view model to a new job before the tree is built, and
 * expansion state is kept in JobVM.TabState so rebuilt trees reopen the same nodes. View-model
 * events reach the renderer through InvokeAsync, and Dispose detaches them.
 */
using Cards.Documents;
using Cards.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.ViewModels;
using Calteto.Repository;

namespace Dorririo.UI.Components.JobComponents;

public class JobSOV : ComponentBase, IDisposable
{
    /// <summary>
    /// Inline SVG markup passed to MudBlazor Icon parameters; each constant is used by exactly one
    /// toolbar button or menu below.
    /// </summary>
    private const string ReloadIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";
    private const string BackIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.559 34.559\"><path fill=\"currentColor\" d=\"M11.068992,0L12.690991,1.2470026 3.3698097,13.366051 31.998999,13.366051 31.998999,15.413051 3.370545,15.413051 12.690991,27.532066 11.068992,28.779069 0,14.389034z\" /></svg>";
    private const string UpIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.559 34.559\"><path fill=\"currentColor\" transform=\"rotate(90 15.999 15.999)\" d=\"M11.068992,0L12.690991,1.2470026 3.3698097,13.366051 31.998999,13.366051 31.998999,15.413051 3.370545,15.413051 12.690991,27.532066 11.068992,28.779069 0,14.389034z\" /></svg>";
    private const string AddIcon = "<g>\r\n  <path id=\"path1\" transform=\"rotate(0,12,12) translate(1.6,1.60032482147217) scale(0.65,0.65)  \" fill=\"#2735F5\" d=\"M12.126984,0L19.872009,0 19.872009,12.128 32,12.128 32,19.872999 19.872009,19.872999 19.872009,31.999 12.126984,31.999 12.126984,19.872999 0,19.872999 0,12.128 12.126984,12.128z\" />\r\n</g>";
    private const string AddOtherIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M17.000014,24.999981L17.000014,28.585979 20.58594,24.999981z M11.001012,7.9999952L13.001011,7.9999952 13.001011,11.999995 17.001012,11.999995 17.001012,13.999995 13.001011,13.999995 13.001011,17.999996 11.001012,17.999996 11.001012,13.999995 7.0010118,13.999995 7.0010118,11.999995 11.001012,11.999995z M2,2L2,30.000001 15.000054,30.000001 15.000054,23.999981C15.000055,23.447002,15.447006,22.999981,16.000034,22.999981L22,22.999981 22,2z M1,0L23,0C23.552999,0,24,0.4470005,24,1L24,24.000001 23.999238,24.015467 23.998709,24.050829 23.995958,24.082072 23.995121,24.099081 23.993503,24.10997 23.99233,24.123286 23.982439,24.184398 23.980656,24.196391 23.975734,24.216023 23.963946,24.26569 23.960705,24.275966 23.956862,24.291288 23.948472,24.314736 23.942062,24.335052 23.933454,24.356706 23.924,24.383126 23.917412,24.397057 23.91513,24.402797 23.897649,24.438851 23.882323,24.47126 23.863636,24.502432 23.846361,24.532264 23.841346,24.539614 23.832093,24.555047 23.816371,24.576214 23.804645,24.593399 23.78948,24.612417 23.773566,24.633842 23.764107,24.644238 23.75812,24.651747 23.71419,24.699097 23.707,24.707 16.800948,31.613052 16.70699,31.707012 16.706486,31.707469 16.633842,31.773567C16.481674,31.898746,16.295686,31.975692,16.09908,31.995122L16.097327,31.995209 16.059946,31.997049 16,32.000001 1,32.000001C0.44699955,32.000001,0,31.553,0,31.000001L0,1C0,0.4470005,0.44699955,0,1,0z\" /></svg>";
    private const string DeleteIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M2.0050016,10.291992L6.2790426,10.291992 6.2790426,28.350006 9.5599821,28.350006 9.5599821,10.291992 14.490027,10.291992 14.490027,28.350006 17.772981,28.350006 17.772981,10.291992 22.04696,10.291992 22.04696,32 2.0050016,32z M0,3.5249939L24.053,3.5249939 24.053,6.6329956 0,6.6329956z M6.5170182,0L17.535981,0 17.535981,2.8399963 6.5170182,2.8399963z\" /></svg>";
    private const string CopyIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"#FFFFFF\" d=\"M10.499459,0.84199134 C9.0701724,2.2346294 7.3978146,3.3773586 5.9020563,4.6861472 4.2924284,6.0945716 3.2554752,8.055304 1.66829,9.54329 0.85005834,10.310382 0.90618966,11.334458 0.70725108,12.478355 0.47168089,13.832884 0.78517316,15.241141 0.78517316,16.634199 0.78517316,18.070567 0.81393675,19.478448 0.91504329,20.893939 0.97917793,21.791824 1.0751236,22.707328 1.2527056,23.595238 1.4876321,24.76987 1.2138578,25.203665 2.655303,25.647186 3.6095868,25.940812 4.6701591,25.595238 5.66829,25.595238 6.4587971,25.595238 6.7686754,25.678033 7.5643939,25.958874 7.9296808,26.087799 8.2916667,25.957234 8.2916667,26.530303 8.2916667,27.121477 8.2831894,27.877256 8.4475108,28.452381 8.6534919,29.173315 8.2674873,29.804825 8.8630952,30.400433 9.647582,31.18492 10.355728,31.179654 11.590368,31.179654 12.716494,31.179654 13.854705,31.313596 14.966991,31.101732 16.585855,30.793377 18.2759,30.146723 19.954004,30.426407 20.796984,30.566904 21.539684,30.695333 22.395563,30.634199 23.018847,30.589679 23.28228,30.633281 23.746212,30.036797 24.324858,29.292823 24.291667,28.811961 24.291667,27.751082 24.291667,26.379081 24.499459,25.021353 24.499459,23.67316 24.499459,21.045321 24.32745,18.440219 24.109848,15.829004 24.025737,14.819668 23.92803,13.773433 23.92803,12.764069 23.92803,12.34555 23.87612,11.959177 23.824134,11.54329 23.718841,10.700947 24.280283,10.849701 22.941017,10.738095 22.475499,10.699302 21.93221,10.536402 21.512446,10.296537 20.741123,9.8557807 20.580547,9.3671558 20.473485,8.2965368 20.274776,6.3094495 20.210737,4.2834175 20.0579,2.2965368 19.963957,1.0752719 20.319497,1.0757576 18.187771,1.0757576 16.904532,1.0757576 15.65227,0.89393939 14.369589,0.89393939 13.085768,0.89393939 11.790121,0.84199134 10.499459,0.84199134 z\"/><path fill=\"#383434\" d=\"M15.844,11.559021 L15.844,15.695984 C15.844,15.695984 15.764998,18.413025 12.761999,18.177002 L9.253997,18.194031 9.253997,29.643982 C9.253997,29.908997 9.4619972,30.117004 9.7219984,30.117004 L22.904995,30.117004 C23.163998,30.117004 23.371998,29.90802 23.371998,29.643982 L23.374996,29.643982 23.374996,12.026978 C23.374996,11.768982 23.166996,11.559021 22.906994,11.559021 z M10.267996,2.28302 L10.267996,7.3029785 C10.267996,7.3029785 10.176001,10.598999 6.5360023,10.315002 L2.2779993,10.333008 2.2779993,24.223022 C2.2779995,24.536987 2.5360028,24.79303 2.8560022,24.79303 L7.368003,24.79303 7.368003,17.700012 13.235998,11.47998 13.251997,11.47998 14.971998,9.6740112 19.405996,9.6740112 19.405996,2.8499756 C19.405996,2.5369873 19.151999,2.28302 18.835997,2.28302 z M9.2209999,0 L18.837996,0 C19.706138,0 20.484083,0.38710905 21.008317,0.99748696 21.436973,1.4965802 21.695997,2.1449507 21.695997,2.8530273 L21.695997,9.677002 22.902996,9.677002 22.905995,9.6749878 C24.202999,9.6749878 25.258999,10.728027 25.258999,12.028015 L25.258999,29.643982 C25.258999,30.945984 24.202999,32 22.905995,32 L9.7229978,32 C8.4230033,32 7.3690025,30.944031 7.3690025,29.643982 L7.3690025,27.078003 2.8570017,27.078003 C1.2770001,27.078003 -1.3611906E-07,25.798035 1.4210855E-14,24.221985 L1.4210855E-14,9.7319946 7.1129981,2.1940308 7.140998,2.1940308 z\"/></svg>";
    private const string PasteIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><defs><mask id=\"scPasteFront\" maskUnits=\"userSpaceOnUse\"><rect x=\"-8\" y=\"-8\" width=\"50\" height=\"50\" fill=\"black\"/><path d=\"M15.844,11.559021 L15.844,15.695984 C15.844,15.695984 15.764998,18.413025 12.761999,18.177002 L9.253997,18.194031 9.253997,29.643982 C9.253997,29.908997 9.4619972,30.117004 9.7219984,30.117004 L22.904995,30.117004 C23.163998,30.117004 23.371998,29.90802 23.371998,29.643982 L23.374996,29.643982 23.374996,12.026978 C23.374996,11.768982 23.166996,11.559021 22.906994,11.559021 z\" fill=\"white\" stroke=\"white\" stroke-width=\"3.8\" stroke-linejoin=\"round\"/><path d=\"M15.6,9.2 L11.6,12.6 L8.4,16.7 L14.2,16.7 L14.8,13.8 Z\" fill=\"white\"/></mask></defs><rect x=\"0\" y=\"0\" width=\"21.7\" height=\"27.08\" rx=\"2.15\" fill=\"#383434\"/><rect x=\"1.9\" y=\"1.9\" width=\"17.9\" height=\"23.28\" rx=\"1.1\" fill=\"#8B5A2B\"/><rect x=\"6.7\" y=\"-1.05\" width=\"8.3\" height=\"4.85\" rx=\"0.75\" fill=\"#383434\"/><rect x=\"7.4\" y=\"-0.4\" width=\"6.9\" height=\"3.55\" rx=\"0.45\" fill=\"#C8C8C8\"/><rect x=\"9.75\" y=\"0.4\" width=\"2.2\" height=\"1.85\" rx=\"0.28\" fill=\"#383434\"/><g mask=\"url(#scPasteFront)\"><path fill=\"#FFFFFF\" d=\"M10.499459,0.84199134 C9.0701724,2.2346294 7.3978146,3.3773586 5.9020563,4.6861472 4.2924284,6.0945716 3.2554752,8.055304 1.66829,9.54329 0.85005834,10.310382 0.90618966,11.334458 0.70725108,12.478355 0.47168089,13.832884 0.78517316,15.241141 0.78517316,16.634199 0.78517316,18.070567 0.81393675,19.478448 0.91504329,20.893939 0.97917793,21.791824 1.0751236,22.707328 1.2527056,23.595238 1.4876321,24.76987 1.2138578,25.203665 2.655303,25.647186 3.6095868,25.940812 4.6701591,25.595238 5.66829,25.595238 6.4587971,25.595238 6.7686754,25.678033 7.5643939,25.958874 7.9296808,26.087799 8.2916667,25.957234 8.2916667,26.530303 8.2916667,27.121477 8.2831894,27.877256 8.4475108,28.452381 8.6534919,29.173315 8.2674873,29.804825 8.8630952,30.400433 9.647582,31.18492 10.355728,31.179654 11.590368,31.179654 12.716494,31.179654 13.854705,31.313596 14.966991,31.101732 16.585855,30.793377 18.2759,30.146723 19.954004,30.426407 20.796984,30.566904 21.539684,30.695333 22.395563,30.634199 23.018847,30.589679 23.28228,30.633281 23.746212,30.036797 24.324858,29.292823 24.291667,28.811961 24.291667,27.751082 24.291667,26.379081 24.499459,25.021353 24.499459,23.67316 24.499459,21.045321 24.32745,18.440219 24.109848,15.829004 24.025737,14.819668 23.92803,13.773433 23.92803,12.764069 23.92803,12.34555 23.87612,11.959177 23.824134,11.54329 23.718841,10.700947 24.280283,10.849701 22.941017,10.738095 22.475499,10.699302 21.93221,10.536402 21.512446,10.296537 20.741123,9.8557807 20.580547,9.3671558 20.473485,8.2965368 20.274776,6.3094495 20.210737,4.2834175 20.0579,2.2965368 19.963957,1.0752719 20.319497,1.0757576 18.187771,1.0757576 16.904532,1.0757576 15.65227,0.89393939 14.369589,0.89393939 13.085768,0.89393939 11.790121,0.84199134 10.499459,0.84199134 z\"/><path fill=\"#383434\" d=\"M15.844,11.559021 L15.844,15.695984 C15.844,15.695984 15.764998,18.413025 12.761999,18.177002 L9.253997,18.194031 9.253997,29.643982 C9.253997,29.908997 9.4619972,30.117004 9.7219984,30.117004 L22.904995,30.117004 C23.163998,30.117004 23.371998,29.90802 23.371998,29.643982 L23.374996,29.643982 23.374996,12.026978 C23.374996,11.768982 23.166996,11.559021 22.906994,11.559021 z M10.267996,2.28302 L10.267996,7.3029785 C10.267996,7.3029785 10.176001,10.598999 6.5360023,10.315002 L2.2779993,10.333008 2.2779993,24.223022 C2.2779995,24.536987 2.5360028,24.79303 2.8560022,24.79303 L7.368003,24.79303 7.368003,17.700012 13.235998,11.47998 13.251997,11.47998 14.971998,9.6740112 19.405996,9.6740112 19.405996,2.8499756 C19.405996,2.5369873 19.151999,2.28302 18.835997,2.28302 z M9.2209999,0 L18.837996,0 C19.706138,0 20.484083,0.38710905 21.008317,0.99748696 21.436973,1.4965802 21.695997,2.1449507 21.695997,2.8530273 L21.695997,9.677002 22.902996,9.677002 22.905995,9.6749878 C24.202999,9.6749878 25.258999,10.728027 25.258999,12.028015 L25.258999,29.643982 C25.258999,30.945984 24.202999,32 22.905995,32 L9.7229978,32 C8.4230033,32 7.3690025,30.944031 7.3690025,29.643982 L7.3690025,27.078003 2.8570017,27.078003 C1.2770001,27.078003 -1.3611906E-07,25.798035 1.4210855E-14,24.221985 L1.4210855E-14,9.7319946 7.1129981,2.1940308 7.140998,2.1940308 z\"/></g></svg>";
    private const string MoveUpIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M16.261993,0L16.359985,0.065002445 16.454987,0 16.48999,0.15399169 32,11.294986 32,19.745 16.359985,8.5149861 0,19.745 0,11.294986 16.22699,0.15399169z\" /></svg>";
    private const string MoveDownIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" transform=\"translate(0,19.745) scale(1,-1)\" d=\"M16.261993,0L16.359985,0.065002445 16.454987,0 16.48999,0.15399169 32,11.294986 32,19.745 16.359985,8.5149861 0,19.745 0,11.294986 16.22699,0.15399169z\" /></svg>";
    private const string ClearIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M7.1999998,0L16,8.7999997 24.799999,0 32,7.1999998 23.2,16 32,24.799999 24.799999,32 16,23.2 7.1999998,32 0,24.799999 8.7999997,16 0,7.1999998z\" /></svg>";

    /// <summary>
    /// Job that VM was last bound to; compared by reference so BindAsync runs only when the
    /// cascaded job changes, not on every parameter update.
    /// </summary>
    job? _boundJob;
    /// <summary>
    /// Subscription to VM.ItemAdded, created in OnInitialized and released in Dispose.
    /// </summary>
    IDisposable? _itemAddedSub;

    /// <summary>
    /// Holds at most one root node, built by BuildTree; empty while there is no job.
    /// </summary>
    public IReadOnlyCollection<TreeItemData<ISOV>> TreeItems { get; private set; } = [];
    /// <summary>
    /// Snapshot of VM.CurrentChildren taken by RefreshTakeoffItems and fed to the takeoff grid; it
    /// does not follow later view-model changes until refreshed again.
    /// </summary>
    public IReadOnlyList<ISOV> TakeoffItems { get; private set; } = [];

    [CascadingParameter] public job? Job { get; set; }
    [CascadingParameter] public JobInfoViewModel? JobVM { get; set; }
    /// <summary>
    /// Every member that reads VM needs JobVM to have been cascaded, because the null-forgiving
    /// access throws otherwise.
    /// </summary>
    private SOVTakeoffViewModel VM => JobVM!.SovTakeoff;

    [Inject] public IOnlineTaxRateService TaxRateService { get; set; } = null!;
    [Inject] public ISnackbar Snackbar { get; set; } = null!;

    /// <summary>
    /// Null when the current item is not an ISOV, which leaves the tree with no selected value.
    /// </summary>
    private ISOV? SelectedTreeValue => VM.CurrentItem as ISOV;

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so a node counts as selected either when both values are
    /// IDocument and compare equal with ==, or when both are non-null and share the same Id. The Id
    /// test lets a freshly created node object still match the current item.
    /// </summary>
    private bool IsItemSelected(ITreeItemData<ISOV> context)
        => VM.CurrentItem is IDocument current
           && context.Value is IDocument node
           && current == node
           || (VM.CurrentItem?.Id == context.Value?.Id
               && VM.CurrentItem != null
               && context.Value != null);

    /// <summary>
    /// The tree can report null when selection is cleared; that is ignored so the current item
    /// stays put.
    /// </summary>
    private void OnSelectedValueChanged(ISOV value)
    {
        if (value == null) return;
        VM.CurrentItem = value;
        RefreshTakeoffItems();
    }
    /// <summary>
    /// The crumb's Href is used as the lookup key for VM.Item, which supplies the item the crumb
    /// stands for.
    /// </summary>
    private void BreadcrumbClicked(BreadcrumbItem item)
    {
        VM.CurrentItem = VM.Item(item.Href!);
        RefreshTakeoffItems();
    }

    /// <summary>
    /// Arms are tested top to bottom and the first match wins, so an item implementing more than
    /// one of these interfaces gets the earliest label. For example, a job with number 42 gives
    /// "Job 42", and an ISOVGroup whose SOVName is null gives "Group".
    /// </summary>
    private string CurrentItemHeader => VM.CurrentItem switch
    {
        IJob j       => $"Job {j.number}",
        IJobSOV s    => s.SOVName ?? "SOV",
        ISOVPrice p  => p.SOVName ?? "Price",
        ISOVGroup g  => g.SOVName ?? "Group",
        ISOVPart pt  => pt.SOVName ?? "Part",
        _            => string.Empty
    };

    /// <summary>
    /// Null whenever the current item is not an ICalculation; the Rates tab then receives null
    /// rates and the tax lookup below does not apply its result.
    /// </summary>
    private BidRates? CurrentRates => (VM.CurrentItem as ICalculation)?.Rates;
    private ICalculation? CurrentCalculation => VM.CurrentItem as ICalculation;

    /// <summary>
    /// Same first-match ordering as CurrentItemHeader; any other item type, including a job, falls
    /// to the default title.
    /// </summary>
    private string RatesTitle => VM.CurrentItem switch
    {
        IJobSOV  => "SOV Rates",
        ISOVPrice => "Price Rates",
        ISOVGroup => "Group Rates",
        ISOVPart  => "Part Rates",
        _         => "Current Price Rates"
    };

    /// <summary>
    /// Checks eligibility first so the service is never asked about a missing or unsupported
    /// address. It then fetches a rate, writes it into the current item's rates and recalculates
    /// the job. Failures in the lookup or the recalculation are caught and shown as an error
    /// snackbar instead of propagating to the renderer.
    /// </summary>
    private async Task OnGetTaxRateClicked()
    {
        var address = Job?.address;
        if (address == null || !TaxRateService.CanLookup(address))
        {
            Snackbar.Add("Job address is not eligible for automatic tax rate lookup.", Severity.Warning);
            return;
        }
        try
        {
            var rate = await TaxRateService.TaxRates(address);
            if (rate == null)
            {
                Snackbar.Add("No tax rate returned for the job address.", Severity.Info);
                return;
            }
            // A rate fetched while the current item has no rates is dropped without a message.
            if (CurrentRates != null)
            {
                // The rate is stored first so that ReCalcCurrentJobAsync computes totals with it.
                CurrentRates.taxRate = rate.Rate;
                await VM.ReCalcCurrentJobAsync();
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error looking up tax rate: {ex.Message}", Severity.Error);
        }
    }
    /// <summary>
    /// Runs before the first parameter set, so the handlers are in place before BindAsync can raise
    /// any events.
    /// </summary>
    protected override void OnInitialized()
    {
        VM.OnChange += OnVMChanged;
        // The callback can arrive outside the renderer's dispatcher, so it is marshalled with
        // InvokeAsync before rebuilding the tree and re-rendering. A newly added item needs a
        // fresh tree because TreeItems is a snapshot.
        _itemAddedSub = VM.ItemAdded.Subscribe(_ => InvokeAsync(() =>
        {
            BuildTree();
            StateHasChanged();
        }));
    }

    /// <summary>
    /// Binding must finish before BuildTree and RefreshTakeoffItems, because both read the view
    /// model that BindAsync fills for the job.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (_boundJob != Job)
        {
            _boundJob = Job;
            await VM.BindAsync(Job!, JobVM!.Repository);
        }
        // The tree and grid are rebuilt on every parameter update, even when the job is unchanged,
        // so cascaded changes appear right away.
        BuildTree();
        RefreshTakeoffItems();
    }

    /// <summary>
    /// Replaces the whole tree with a new root built from the job. Expansion survives the rebuild
    /// only through the saved node ids in TabState.
    /// </summary>
    private void BuildTree()
    {
        if (Job == null)
        {
            TreeItems = [];
            return;
        }
        var rootNode = new SOVTreeItem(Job, JobVM!);
        PopulateChildrenRecursive(rootNode);
        TreeItems = [rootNode];
    }

    /// <summary>
    /// Depth-first walk: each node's Expanded flag is restored from the saved ids, and its children
    /// are loaded before recursion. Children that are not SOVTreeItem are skipped, so the walk and
    /// the cast in RenderTreeNode both depend on nodes being built as SOVTreeItem.
    /// </summary>
    private void PopulateChildrenRecursive(SOVTreeItem node)
    {
        node.Expanded = JobVM!.TabState.SovExpandedNodeIds.Contains(node.Id);
        node.EnsureChildrenLoaded();
        if (node.Children == null) return;
        foreach (var child in node.Children.OfType<SOVTreeItem>())
            PopulateChildrenRecursive(child);
    }

    /// <summary>
    /// Given to the tree view as ServerData, so it can ask for a node's children. Results are
    /// wrapped as SOVTreeItem, the same type BuildTree uses.
    /// </summary>
    private Task<IReadOnlyCollection<TreeItemData<ISOV>>> LoadServerData(ISOV? parent)
    {
        // Without a repository there is nothing to query, so an empty child list is returned and
        // the node shows no children.
        if (JobVM!.Repository == null)
            return Task.FromResult<IReadOnlyCollection<TreeItemData<ISOV>>>([]);
        // The child set is materialised with ToList inside the using scope, because enumerating it
        // after disposal would not be possible.
        using var childSet = JobVM.Repository.SOVChildren(parent);
        var children = childSet.ToList();
        return Task.FromResult<IReadOnlyCollection<TreeItemData<ISOV>>>(
            children.Select(item => new SOVTreeItem(item, JobVM)).ToList());
    }

    /// <summary>
    /// Records expansion in TabState as well as on the node, so PopulateChildrenRecursive can
    /// reopen the same nodes after a reload or rebuild. Adding an id that is already present or
    /// removing one that is absent goes through the set's own Add and Remove.
    /// </summary>
    private Task OnExpandedChanged(SOVTreeItem node, bool expanded)
    {
        node.Expanded = expanded;
        if (expanded)
            JobVM!.TabState.SovExpandedNodeIds.Add(node.Id);
        else
            JobVM!.TabState.SovExpandedNodeIds.Remove(node.Id);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only IDocument values are accepted; any other value leaves the current item and the grid
    /// unchanged.
    /// </summary>
    private void OnTreeSelected(object? value)
    {
        if (value is IDocument doc)
        {
            VM.CurrentItem = doc;
            RefreshTakeoffItems();
        }
    }

    /// <summary>
    /// Same rule as OnTreeSelected, applied to a row clicked in the takeoff grid: the row's item
    /// becomes current and the grid switches to its children.
    /// </summary>
    private void OnRowClicked(DataGridRowClickEventArgs<ISOV> args)
    {
        if (args.Item is IDocument doc)
        {
            VM.CurrentItem = doc;
            RefreshTakeoffItems();
        }
    }

    private void RefreshTakeoffItems()
    {
        // A null children set from the view model becomes an empty list, so the grid never
        // receives null.
        TakeoffItems = VM.CurrentChildren?.ToList() ?? [];
    }
    /// <summary>
    /// ReloadSOV runs first so the rebuilt tree and the grid read the reloaded data.
    /// </summary>
    private void OnReloadClicked()
    {
        VM.ReloadSOV();
        BuildTree();
        RefreshTakeoffItems();
    }
    /// <summary>
    /// The selection is copied into a list before the call, so DeleteSelection receives a fixed
    /// set. The tree is rebuilt afterwards so deleted nodes leave the snapshot.
    /// </summary>
    void OnDeleteSelectionClicked()
    {
        if (!VM.HasTakeoffSelection) return;
        VM.DeleteSelection(VM.SelectedTakeoffItems.Cast<object>().ToList());
        BuildTree();
    }
    /// <summary>
    /// Does nothing without a selection; otherwise hands a copied list of the selected items to
    /// CopySelection.
    /// </summary>
    void OnCopySelectionClicked()
    {
        if (!VM.HasTakeoffSelection) return;
        VM.CopySelection(VM.SelectedTakeoffItems.Cast<object>().ToList());
    }
    /// <summary>
    /// Only the first selected item is moved; with no selection nothing happens.
    /// </summary>
    void OnMovePartPreviousClicked()
    {
        var item = VM.SelectedTakeoffItems.FirstOrDefault();
        if (item != null) VM.MovePartPrevious(item);
    }

    /// <summary>
    /// Mirror of OnMovePartPreviousClicked, moving the first selected item the other way.
    /// </summary>
    void OnMovePartNextClicked()
    {
        var item = VM.SelectedTakeoffItems.FirstOrDefault();
        if (item != null) VM.MovePartNext(item);
    }

    void OnClearSelectionClicked() => VM.ClearTakeoffSelection();

    /// <summary>
    /// Raised by the view model on any change. The grid snapshot is refreshed on the dispatcher
    /// before re-rendering, but the tree is not rebuilt here.
    /// </summary>
    private void OnVMChanged()
    {
        InvokeAsync(() =>
        {
            RefreshTakeoffItems();
            StateHasChanged();
        });
    }
    /// <summary>
    /// Detaches both subscriptions, so the view model holds no reference to this component after it
    /// leaves the page.
    /// </summary>
    public void Dispose()
    {
        VM.OnChange -= OnVMChanged;
        _itemAddedSub?.Dispose();
    }

    /// <summary>
    /// Until both cascades are present only a loading text is rendered. Otherwise a full-height row
    /// stack holds the tree pane beside the detail pane.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Job == null || JobVM == null || VM == null)
        {
            AddText(builder, 0, Typo.body2, "Loading job...");
            return;
        }

        builder.OpenComponent<MudStack>(1);
        builder.AddComponentParameter(2, "Row", true);
        builder.AddComponentParameter(3, "Style", "height: 100%;");
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(layout =>
        {
            RenderTreePane(layout);
            RenderDetailPane(layout);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Binding the callback to this component makes Blazor re-render it after the action runs,
    /// which is how toolbar actions reach the screen.
    /// </summary>
    private EventCallback<MouseEventArgs> Click(Action action)
        => EventCallback.Factory.Create<MouseEventArgs>(this, action);

    /// <summary>
    /// Wrapping the button in a region gives its frames their own sequence space. Helpers can then
    /// restart at 0 while callers only pick one distinct sequence per call.
    /// </summary>
    private void AddIconButton(RenderTreeBuilder builder, int sequence, string icon, Action onClick, string? title)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", icon);
        builder.AddComponentParameter(2, "OnClick", Click(onClick));
        builder.AddComponentParameter(3, "Title", title);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Region-wrapped MudText whose content is the given string; a null text renders an empty
    /// element.
    /// </summary>
    private static void AddText(RenderTreeBuilder builder, int sequence, Typo typo, string? text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", typo);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Region-wrapped tab panel; the content fragment is only invoked when MudTabs renders that
    /// panel.
    /// </summary>
    private static void AddTabPanel(RenderTreeBuilder builder, int sequence, string text, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTabPanel>(0);
        builder.AddComponentParameter(1, "Text", text);
        builder.AddComponentParameter(2, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Left column, limited to 200 to 350 pixels wide, holding a reload toolbar above the tree.
    /// </summary>
    private void RenderTreePane(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(10);
        builder.AddComponentParameter(11, "Style", "min-width: 200px; max-width: 350px;");
        builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(pane =>
        {
            pane.OpenComponent<MudToolBar>(0);
            pane.AddComponentParameter(1, "Dense", true);
            pane.AddComponentParameter(2, "ChildContent", (RenderFragment)(toolbar =>
                AddIconButton(toolbar, 0, ReloadIcon, OnReloadClicked, "Reload SOV")));
            pane.CloseComponent();

            // The tree's selected value comes from the view model, and changes go back through
            // OnSelectedValueChanged. The tree therefore reflects VM.CurrentItem instead of
            // keeping its own selection.
            pane.OpenComponent<MudTreeView<ISOV>>(3);
            pane.AddComponentParameter(4, "Class", "my-tree-item");
            pane.AddComponentParameter(5, "Items", TreeItems);
            pane.AddComponentParameter(6, "Hover", true);
            pane.AddComponentParameter(7, "ServerData", new Func<ISOV?, Task<IReadOnlyCollection<TreeItemData<ISOV>>>>(LoadServerData));
            pane.AddComponentParameter(8, "SelectedValue", SelectedTreeValue);
            pane.AddComponentParameter(9, "SelectedValueChanged", EventCallback.Factory.Create<ISOV>(this, OnSelectedValueChanged));
            pane.AddComponentParameter(10, "SelectionMode", SelectionMode.SingleSelection);
            pane.AddComponentParameter(11, "AutoExpand", true);
            // Each node is drawn by RenderTreeNode, so selection highlighting and expansion
            // tracking use this component's rules rather than the tree view's defaults.
            pane.AddComponentParameter(12, "ItemTemplate", (RenderFragment<ITreeItemData<ISOV>>)(node => item => RenderTreeNode(item, node)));
            pane.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The cast to SOVTreeItem holds because every node is created as one by BuildTree or
    /// LoadServerData. Expansion changes are routed to OnExpandedChanged so they are persisted.
    /// </summary>
    private void RenderTreeNode(RenderTreeBuilder builder, ITreeItemData<ISOV> node)
    {
        builder.OpenComponent<MudTreeViewItem<ISOV>>(0);
        builder.AddComponentParameter(1, "Value", node.Value);
        builder.AddComponentParameter(2, "Items", node.Children);
        builder.AddComponentParameter(3, "Expanded", node.Expanded);
        builder.AddComponentParameter(4, "ExpandedChanged", EventCallback.Factory.Create<bool>(this,
            new Func<bool, Task>(expanded => OnExpandedChanged((SOVTreeItem)node, expanded))));
        builder.AddComponentParameter(5, "CanExpand", node.Expandable);
        builder.AddComponentParameter(6, "Text", node.Text);
        builder.AddComponentParameter(7, "Icon", node.Icon);
        // Selection is computed per node from VM.CurrentItem by IsItemSelected, not taken from the
        // tree view's own state.
        builder.AddComponentParameter(8, "Selected", IsItemSelected(node));
        builder.AddComponentParameter(9, "LoadingIconColor", Color.Info);
        builder.CloseComponent();
    }

    /// <summary>
    /// Right column that takes the remaining width. Breadcrumbs appear only when an item is
    /// current, while the tabs and the bottom strip always render.
    /// </summary>
    private void RenderDetailPane(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(20);
        builder.AddComponentParameter(21, "Class", "sov-right-column");
        builder.AddComponentParameter(22, "Style", "flex: 1;");
        builder.AddComponentParameter(23, "ChildContent", (RenderFragment)(pane =>
        {
            if (VM.CurrentItem != null)
                RenderBreadcrumbs(pane);
            RenderTabs(pane);
            RenderBottomStrip(pane);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each crumb renders as a button whose click makes that crumb's item current and refreshes the
    /// grid. Disabled crumbs cannot be clicked.
    /// </summary>
    private void RenderBreadcrumbs(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBreadcrumbs>(0);
        builder.AddComponentParameter(1, "Items", VM.Breadcrumbs);
        builder.AddComponentParameter(2, "ItemTemplate", (RenderFragment<BreadcrumbItem>)(crumb => content =>
        {
            content.OpenComponent<MudButton>(0);
            content.AddComponentParameter(1, "StartIcon", crumb.Icon);
            content.AddComponentParameter(2, "OnClick", Click(() => BreadcrumbClicked(crumb)));
            content.AddComponentParameter(3, "Disabled", crumb.Disabled);
            content.AddComponentParameter(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, crumb.Text)));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// With KeepPanelsAlive off, inactive panels are not kept rendered, so each tab is rebuilt from
    /// the current item when it is shown.
    /// </summary>
    private void RenderTabs(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTabs>(10);
        builder.AddComponentParameter(11, "Class", "sov-tabs");
        builder.AddComponentParameter(12, "Outlined", true);
        builder.AddComponentParameter(13, "Border", true);
        builder.AddComponentParameter(14, "Rounded", true);
        builder.AddComponentParameter(15, "KeepPanelsAlive", false);
        builder.AddComponentParameter(16, "ChildContent", (RenderFragment)(tabs =>
        {
            AddTabPanel(tabs, 0, "Takeoff", RenderTakeoffTab);
            AddTabPanel(tabs, 1, "Rates", RenderRatesTab);
            // Scope and Exclusions share one editor and differ only in which text property of
            // IJobScope is read and written.
            AddTabPanel(tabs, 2, "Scope", panel =>
                RenderScopeEditor(panel, item => item.Scope, (item, value) => item.Scope = value));
            AddTabPanel(tabs, 3, "Exclusions", panel =>
                RenderScopeEditor(panel, item => item.Exclusions, (item, value) => item.Exclusions = value));
            AddTabPanel(tabs, 4, "Summary", RenderSummaryTab);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Toolbar above the grid, then the grid wrapped in a fixed cascading view model. IsFixed means
    /// descendants get the value once and are not updated if a different view model is cascaded
    /// later.
    /// </summary>
    private void RenderTakeoffTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudToolBar>(0);
        builder.AddComponentParameter(1, "Dense", true);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderTakeoffToolbar);
        builder.CloseComponent();

        builder.OpenComponent<CascadingValue<SOVTakeoffViewModel>>(3);
        builder.AddComponentParameter(4, "Value", VM);
        builder.AddComponentParameter(5, "IsFixed", true);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<JobSOVDataGrid>(0);
            // The grid receives the TakeoffItems snapshot, so its rows change only after
            // RefreshTakeoffItems runs.
            content.AddComponentParameter(1, "Items", TakeoffItems);
            content.AddComponentParameter(2, "CurrentItem", VM.CurrentItem);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Toolbar order: navigation, create, add-other menu, delete, a vertical divider, then the copy
    /// menu, paste, reorder and clear. The add button's tooltip comes from the view model, so it
    /// can change with the current item.
    /// </summary>
    private void RenderTakeoffToolbar(RenderTreeBuilder builder)
    {
        AddIconButton(builder, 0, BackIcon, VM.GoBack, "Back");
        AddIconButton(builder, 1, UpIcon, VM.GoUp, "Up");
        AddIconButton(builder, 2, AddIcon, VM.CreateItem, VM.CurrentItemToolTip);
        RenderAddOtherMenu(builder, 3);
        AddIconButton(builder, 4, DeleteIcon, OnDeleteSelectionClicked, "Delete");

        builder.OpenComponent<MudDivider>(5);
        builder.AddComponentParameter(6, "Vertical", true);
        builder.AddComponentParameter(7, "FlexItem", true);
        builder.CloseComponent();

        RenderCopyMenu(builder, 8);
        AddIconButton(builder, 9, PasteIcon, VM.PasteSelection, "Paste");
        AddIconButton(builder, 10, MoveUpIcon, OnMovePartPreviousClicked, "Move Up");
        AddIconButton(builder, 11, MoveDownIcon, OnMovePartNextClicked, "Move Down");
        AddIconButton(builder, 12, ClearIcon, OnClearSelectionClicked, "Clear Selection");
    }

    /// <summary>
    /// The menu is disabled unless the view model allows ancillary parts. Separator entries become
    /// dividers, and every other entry becomes an item that creates an ancillary part by name.
    /// </summary>
    private void RenderAddOtherMenu(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudMenu>(0);
        builder.AddComponentParameter(1, "Icon", AddOtherIcon);
        builder.AddComponentParameter(2, "Title", "Add Other");
        builder.AddComponentParameter(3, "Disabled", !VM.CanAddAncillary);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(menu =>
        {
            foreach (var entry in VM.AncillaryMenus)
            {
                if (entry.IsSeparator)
                {
                    menu.OpenComponent<MudDivider>(0);
                    menu.CloseComponent();
                }
                else
                {
                    // Copying the name into a local fixes the value the click lambda captures for
                    // this entry.
                    var name = entry.Name;
                    menu.OpenComponent<MudMenuItem>(1);
                    menu.AddComponentParameter(2, "OnClick", Click(() => VM.CreateAncillaryPart(name)));
                    menu.AddComponentParameter(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, name)));
                    menu.CloseComponent();
                }
            }
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Two entries: copy the current item, enabled only when the view model allows it and labelled
    /// by VM.CopyText, and copy the current takeoff selection.
    /// </summary>
    private void RenderCopyMenu(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudMenu>(0);
        builder.AddComponentParameter(1, "Icon", CopyIcon);
        builder.AddComponentParameter(2, "Title", "Copy");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(menu =>
        {
            menu.OpenComponent<MudMenuItem>(0);
            menu.AddComponentParameter(1, "OnClick", Click(VM.CopyCurrent));
            menu.AddComponentParameter(2, "Disabled", !VM.CopyCurrentVisible);
            menu.AddComponentParameter(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, VM.CopyText)));
            menu.CloseComponent();

            menu.OpenComponent<MudMenuItem>(4);
            menu.AddComponentParameter(5, "OnClick", Click(OnCopySelectionClicked));
            menu.AddComponentParameter(6, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Copy Selection")));
            menu.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Passes the current item's rates, which may be null, along with callbacks for recalculating
    /// the job and running the tax lookup above.
    /// </summary>
    private void RenderRatesTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RatesView>(0);
        builder.AddComponentParameter(1, "Rates", CurrentRates);
        builder.AddComponentParameter(2, "Title", RatesTitle);
        builder.AddComponentParameter(3, "ReadOnly", VM.RatesReadOnly);
        builder.AddComponentParameter(4, "OnRecalc", EventCallback.Factory.Create(this, VM.ReCalcCurrentJobAsync));
        builder.AddComponentParameter(5, "OnGetTaxRate", EventCallback.Factory.Create(this, OnGetTaxRateClicked));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders nothing when the current item has no scope texts. Stored text goes through
    /// ScopeMarkup.ToHtml with null becoming an empty string, and edits are written back to the
    /// item captured at render time.
    /// </summary>
    private void RenderScopeEditor(RenderTreeBuilder builder, Func<IJobScope, string?> read, Action<IJobScope, string> write)
    {
        if (VM.CurrentItem is not IJobScope scopeItem) return;
        builder.OpenComponent<DevExpress.Blazor.DxHtmlEditor>(0);
        builder.AddComponentParameter(1, "Markup", ScopeMarkup.ToHtml(read(scopeItem)) ?? "");
        builder.AddComponentParameter(2, "MarkupChanged", EventCallback.Factory.Create<string>(this, value => write(scopeItem, value)));
        builder.AddComponentParameter(3, "Height", "80%");
        builder.AddComponentParameter(4, "CssClass", "dorririo-scope-editor");
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows the current item as an ICalculation, which is null for other item types, and gives the
    /// view its own recalculation callback.
    /// </summary>
    private void RenderSummaryTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SummaryView>(0);
        builder.AddComponentParameter(1, "CurrentItem", CurrentCalculation);
        builder.AddComponentParameter(2, "RatesReadOnly", VM.RatesReadOnly);
        builder.AddComponentParameter(3, "OnRecalc", EventCallback.Factory.Create(this, VM.ReCalcCurrentJobAsync));
        builder.CloseComponent();
    }

    /// <summary>
    /// Row of job-level totals that always shows the job's figures, whatever item is current, plus
    /// a small spinner while the view model reports it is busy.
    /// </summary>
    private void RenderBottomStrip(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(20);
        builder.AddComponentParameter(21, "Row", true);
        builder.AddComponentParameter(22, "Spacing", 6);
        builder.AddComponentParameter(23, "Class", "sov-bottom-strip px-4 py-2");
        builder.AddComponentParameter(24, "ChildContent", (RenderFragment)(strip =>
        {
            // Amounts are formatted with the "C" currency format of the current culture; the
            // delegates are evaluated when the strip renders.
            AddAmount(strip, 0, "SOV Amount", () => Job!.SOVAmount.ToString("C"));
            AddAmount(strip, 1, "Difference", () => Job!.SOVDifference.ToString("C"));
            if (VM.IsBusy)
            {
                strip.OpenComponent<MudProgressCircular>(2);
                strip.AddComponentParameter(3, "Indeterminate", true);
                strip.AddComponentParameter(4, "Size", Size.Small);
                strip.AddComponentParameter(5, "Class", "ml-2");
                strip.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Label in body2 above the value in h6. The value delegate is called each time the item's
    /// content renders.
    /// </summary>
    private static void AddAmount(RenderTreeBuilder builder, int sequence, string label, Func<string> value)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(item =>
        {
            AddText(item, 0, Typo.body2, label);
            AddText(item, 1, Typo.h6, value());
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
