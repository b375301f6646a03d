/*
 * Renders the bid takeoff editor in code through BuildRenderTree, with no markup. It shows a tree
 * of the current bid's documents on the left and, on the right, breadcrumbs, six tabs and a
 * bid-price strip. Picking a node in the tree or a breadcrumb sets Takeoff.CurrentItem, and
 * RefreshTakeoffItems then copies that item's children into the list the grid shows. The tree is
 * rebuilt when the bound bid changes, when Takeoff.ItemAdded fires, when Takeoff.SyncRevision
 * moves on a change event, and after a delete. Expanded node ids are stored in VM.TabState, so
 * each rebuilt tree keeps its expansion. The view-model subscriptions made in OnInitialized are
 * removed in Dispose, and every view-model callback is marshalled through InvokeAsync.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components.JobComponents;
using Dorririo.UI.ViewModels;
using Calteto.Repository;
using Cards.Services;

namespace Dorririo.UI.Components.BidComponents;

/// <summary>
/// The bid takeoff editor: a tree of the bid's items beside tabs for the takeoff grid,
/// rates, scope, exclusions, summary and material prices.
/// </summary>
public class BidTakeoff : ComponentBase, IDisposable
{
    /// <summary>
    /// The icon constants are inline SVG markup strings passed to MudBlazor Icon parameters. Most
    /// of them fill with currentColor, so they take the button's text colour.
    /// </summary>
    private const string RecalcIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M16.572624,14.878349 L16.572624,17.88599 C17.458042,17.698502 17.900749,17.237589 17.900749,16.503256 17.900749,15.888708 17.458042,15.347073 16.572624,14.878349 z M1.6819987,14.044979 L9.8970003,17.370966 6.3769975,19.284967 C8.2400036,22.789972 11.896001,25.193962 16.141994,25.193962 20.631998,25.193962 24.487993,22.521967 26.233004,18.687983 L29.466995,18.687983 C27.558001,24.216972 22.313997,28.208 16.141994,28.208 10.761998,28.208 6.0890031,25.17498 3.7130041,20.731012 L0,22.747004 z M15.611688,9.5973997 C15.221062,9.6755209 14.911166,9.8421783 14.682,10.097371 14.452833,10.352566 14.33825,10.662444 14.33825,11.027006 14.33825,11.412401 14.432,11.727488 14.6195,11.972264 14.807,12.217043 15.137729,12.464424 15.611688,12.71441 z M15.611688,6.7459998 L16.572624,6.7459998 16.572624,8.1209221 C17.666374,8.1521702 18.421583,8.2979956 18.838249,8.5583963 L18.838249,10.230176 C18.270542,9.8135338 17.515333,9.5895882 16.572624,9.5583401 L16.572624,13.159697 C17.718458,13.690917 18.502312,14.206512 18.924187,14.706484 19.346062,15.206455 19.556999,15.771527 19.556999,16.401699 19.556999,17.16728 19.293978,17.807869 18.767937,18.323465 18.241896,18.839062 17.510124,19.167168 16.572624,19.307785 L16.572624,21.003 15.611688,21.003 15.611688,19.370281 C14.455438,19.370281 13.515333,19.146334 12.791374,18.698444 L12.791374,16.956356 C13.109083,17.232382 13.540072,17.46414 14.084344,17.651628 14.628614,17.839117 15.137729,17.932863 15.611688,17.932863 L15.611688,14.456498 C14.382521,13.888823 13.586947,13.365415 13.224969,12.886275 12.862989,12.407136 12.682,11.839459 12.682,11.183248 12.682,10.40725 12.958041,9.7367153 13.510125,9.1716433 14.062208,8.6065722 14.762729,8.2667475 15.611688,8.1521702 z M16.141994,0 C21.460993,1.3985937E-07 26.084002,2.9670098 28.485001,7.3259869 L32,5.3049912 30.530991,14.044979 22.236994,10.916013 25.860003,8.8339815 C23.983004,5.3789964 20.351999,3.0140069 16.141994,3.0140066 11.653997,3.0140069 7.7980022,5.6860032 6.0520005,9.5189791 L2.8190002,9.5189791 C4.728003,3.9899893 9.9719973,1.3985937E-07 16.141994,0 z\" /></svg>";

    private const string BackIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.559 34.559\"><path fill=\"currentColor\" d=\"M11.068992,0L12.690991,1.2470026 3.3698097,13.366051 31.998999,13.366051 31.998999,15.413051 3.370545,15.413051 12.690991,27.532066 11.068992,28.779069 0,14.389034z\" /></svg>";

    /// <summary>
    /// Uses the same path data as BackIcon plus a rotate transform, so a change to that shape has
    /// to be made in both strings.
    /// </summary>
    private const string UpIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.559 34.559\"><path fill=\"currentColor\" transform=\"rotate(90 15.999 15.999)\" d=\"M11.068992,0L12.690991,1.2470026 3.3698097,13.366051 31.998999,13.366051 31.998999,15.413051 3.370545,15.413051 12.690991,27.532066 11.068992,28.779069 0,14.389034z\" /></svg>";

    /// <summary>
    /// Unlike the other icons, this is a bare &lt;g&gt; group rather than a full &lt;svg&gt;
    /// element, and it has a fixed fill colour instead of currentColor.
    /// </summary>
    private const string AddIcon = "<g>\r\n  <path id=\"path1\" transform=\"rotate(0,12,12) translate(1.6,1.60032482147217) scale(0.65,0.65)  \" fill=\"#2735F5\" d=\"M12.126984,0L19.872009,0 19.872009,12.128 32,12.128 32,19.872999 19.872009,19.872999 19.872009,31.999 12.126984,31.999 12.126984,19.872999 0,19.872999 0,12.128 12.126984,12.128z\" />\r\n</g>";

    private const string AddOtherIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M17.000014,24.999981L17.000014,28.585979 20.58594,24.999981z M11.001012,7.9999952L13.001011,7.9999952 13.001011,11.999995 17.001012,11.999995 17.001012,13.999995 13.001011,13.999995 13.001011,17.999996 11.001012,17.999996 11.001012,13.999995 7.0010118,13.999995 7.0010118,11.999995 11.001012,11.999995z M2,2L2,30.000001 15.000054,30.000001 15.000054,23.999981C15.000055,23.447002,15.447006,22.999981,16.000034,22.999981L22,22.999981 22,2z M1,0L23,0C23.552999,0,24,0.4470005,24,1L24,24.000001 23.999238,24.015467 23.998709,24.050829 23.995958,24.082072 23.995121,24.099081 23.993503,24.10997 23.99233,24.123286 23.982439,24.184398 23.980656,24.196391 23.975734,24.216023 23.963946,24.26569 23.960705,24.275966 23.956862,24.291288 23.948472,24.314736 23.942062,24.335052 23.933454,24.356706 23.924,24.383126 23.917412,24.397057 23.91513,24.402797 23.897649,24.438851 23.882323,24.47126 23.863636,24.502432 23.846361,24.532264 23.841346,24.539614 23.832093,24.555047 23.816371,24.576214 23.804645,24.593399 23.78948,24.612417 23.773566,24.633842 23.764107,24.644238 23.75812,24.651747 23.71419,24.699097 23.707,24.707 16.800948,31.613052 16.70699,31.707012 16.706486,31.707469 16.633842,31.773567C16.481674,31.898746,16.295686,31.975692,16.09908,31.995122L16.097327,31.995209 16.059946,31.997049 16,32.000001 1,32.000001C0.44699955,32.000001,0,31.553,0,31.000001L0,1C0,0.4470005,0.44699955,0,1,0z\" /></svg>";

    private const string DeleteIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M2.0050016,10.291992L6.2790426,10.291992 6.2790426,28.350006 9.5599821,28.350006 9.5599821,10.291992 14.490027,10.291992 14.490027,28.350006 17.772981,28.350006 17.772981,10.291992 22.04696,10.291992 22.04696,32 2.0050016,32z M0,3.5249939L24.053,3.5249939 24.053,6.6329956 0,6.6329956z M6.5170182,0L17.535981,0 17.535981,2.8399963 6.5170182,2.8399963z\" /></svg>";

    /// <summary>
    /// Uses fixed fill colours, so it does not follow the theme text colour the way the
    /// currentColor icons do.
    /// </summary>
    private const string CopyIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"#FFFFFF\" d=\"M10.499459,0.84199134 C9.0701724,2.2346294 7.3978146,3.3773586 5.9020563,4.6861472 4.2924284,6.0945716 3.2554752,8.055304 1.66829,9.54329 0.85005834,10.310382 0.90618966,11.334458 0.70725108,12.478355 0.47168089,13.832884 0.78517316,15.241141 0.78517316,16.634199 0.78517316,18.070567 0.81393675,19.478448 0.91504329,20.893939 0.97917793,21.791824 1.0751236,22.707328 1.2527056,23.595238 1.4876321,24.76987 1.2138578,25.203665 2.655303,25.647186 3.6095868,25.940812 4.6701591,25.595238 5.66829,25.595238 6.4587971,25.595238 6.7686754,25.678033 7.5643939,25.958874 7.9296808,26.087799 8.2916667,25.957234 8.2916667,26.530303 8.2916667,27.121477 8.2831894,27.877256 8.4475108,28.452381 8.6534919,29.173315 8.2674873,29.804825 8.8630952,30.400433 9.647582,31.18492 10.355728,31.179654 11.590368,31.179654 12.716494,31.179654 13.854705,31.313596 14.966991,31.101732 16.585855,30.793377 18.2759,30.146723 19.954004,30.426407 20.796984,30.566904 21.539684,30.695333 22.395563,30.634199 23.018847,30.589679 23.28228,30.633281 23.746212,30.036797 24.324858,29.292823 24.291667,28.811961 24.291667,27.751082 24.291667,26.379081 24.499459,25.021353 24.499459,23.67316 24.499459,21.045321 24.32745,18.440219 24.109848,15.829004 24.025737,14.819668 23.92803,13.773433 23.92803,12.764069 23.92803,12.34555 23.87612,11.959177 23.824134,11.54329 23.718841,10.700947 24.280283,10.849701 22.941017,10.738095 22.475499,10.699302 21.93221,10.536402 21.512446,10.296537 20.741123,9.8557807 20.580547,9.3671558 20.473485,8.2965368 20.274776,6.3094495 20.210737,4.2834175 20.0579,2.2965368 19.963957,1.0752719 20.319497,1.0757576 18.187771,1.0757576 16.904532,1.0757576 15.65227,0.89393939 14.369589,0.89393939 13.085768,0.89393939 11.790121,0.84199134 10.499459,0.84199134 z\"/><path fill=\"#383434\" d=\"M15.844,11.559021 L15.844,15.695984 C15.844,15.695984 15.764998,18.413025 12.761999,18.177002 L9.253997,18.194031 9.253997,29.643982 C9.253997,29.908997 9.4619972,30.117004 9.7219984,30.117004 L22.904995,30.117004 C23.163998,30.117004 23.371998,29.90802 23.371998,29.643982 L23.374996,29.643982 23.374996,12.026978 C23.374996,11.768982 23.166996,11.559021 22.906994,11.559021 z M10.267996,2.28302 L10.267996,7.3029785 C10.267996,7.3029785 10.176001,10.598999 6.5360023,10.315002 L2.2779993,10.333008 2.2779993,24.223022 C2.2779995,24.536987 2.5360028,24.79303 2.8560022,24.79303 L7.368003,24.79303 7.368003,17.700012 13.235998,11.47998 13.251997,11.47998 14.971998,9.6740112 19.405996,9.6740112 19.405996,2.8499756 C19.405996,2.5369873 19.151999,2.28302 18.835997,2.28302 z M9.2209999,0 L18.837996,0 C19.706138,0 20.484083,0.38710905 21.008317,0.99748696 21.436973,1.4965802 21.695997,2.1449507 21.695997,2.8530273 L21.695997,9.677002 22.902996,9.677002 22.905995,9.6749878 C24.202999,9.6749878 25.258999,10.728027 25.258999,12.028015 L25.258999,29.643982 C25.258999,30.945984 24.202999,32 22.905995,32 L9.7229978,32 C8.4230033,32 7.3690025,30.944031 7.3690025,29.643982 L7.3690025,27.078003 2.8570017,27.078003 C1.2770001,27.078003 -1.3611906E-07,25.798035 1.4210855E-14,24.221985 L1.4210855E-14,9.7319946 7.1129981,2.1940308 7.140998,2.1940308 z\"/></svg>";

    /// <summary>
    /// Holds the same two paths as CopyIcon inside a masked group. The mask is referenced by its
    /// id, so the id and the url(#...) reference must change together.
    /// </summary>
    private const string PasteIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><defs><mask id=\"scPasteFront\" maskUnits=\"userSpaceOnUse\"><rect x=\"-8\" y=\"-8\" width=\"50\" height=\"50\" fill=\"black\"/><path d=\"M15.844,11.559021 L15.844,15.695984 C15.844,15.695984 15.764998,18.413025 12.761999,18.177002 L9.253997,18.194031 9.253997,29.643982 C9.253997,29.908997 9.4619972,30.117004 9.7219984,30.117004 L22.904995,30.117004 C23.163998,30.117004 23.371998,29.90802 23.371998,29.643982 L23.374996,29.643982 23.374996,12.026978 C23.374996,11.768982 23.166996,11.559021 22.906994,11.559021 z\" fill=\"white\" stroke=\"white\" stroke-width=\"3.8\" stroke-linejoin=\"round\"/><path d=\"M15.6,9.2 L11.6,12.6 L8.4,16.7 L14.2,16.7 L14.8,13.8 Z\" fill=\"white\"/></mask></defs><rect x=\"0\" y=\"0\" width=\"21.7\" height=\"27.08\" rx=\"2.15\" fill=\"#383434\"/><rect x=\"1.9\" y=\"1.9\" width=\"17.9\" height=\"23.28\" rx=\"1.1\" fill=\"#8B5A2B\"/><rect x=\"6.7\" y=\"-1.05\" width=\"8.3\" height=\"4.85\" rx=\"0.75\" fill=\"#383434\"/><rect x=\"7.4\" y=\"-0.4\" width=\"6.9\" height=\"3.55\" rx=\"0.45\" fill=\"#C8C8C8\"/><rect x=\"9.75\" y=\"0.4\" width=\"2.2\" height=\"1.85\" rx=\"0.28\" fill=\"#383434\"/><g mask=\"url(#scPasteFront)\"><path fill=\"#FFFFFF\" d=\"M10.499459,0.84199134 C9.0701724,2.2346294 7.3978146,3.3773586 5.9020563,4.6861472 4.2924284,6.0945716 3.2554752,8.055304 1.66829,9.54329 0.85005834,10.310382 0.90618966,11.334458 0.70725108,12.478355 0.47168089,13.832884 0.78517316,15.241141 0.78517316,16.634199 0.78517316,18.070567 0.81393675,19.478448 0.91504329,20.893939 0.97917793,21.791824 1.0751236,22.707328 1.2527056,23.595238 1.4876321,24.76987 1.2138578,25.203665 2.655303,25.647186 3.6095868,25.940812 4.6701591,25.595238 5.66829,25.595238 6.4587971,25.595238 6.7686754,25.678033 7.5643939,25.958874 7.9296808,26.087799 8.2916667,25.957234 8.2916667,26.530303 8.2916667,27.121477 8.2831894,27.877256 8.4475108,28.452381 8.6534919,29.173315 8.2674873,29.804825 8.8630952,30.400433 9.647582,31.18492 10.355728,31.179654 11.590368,31.179654 12.716494,31.179654 13.854705,31.313596 14.966991,31.101732 16.585855,30.793377 18.2759,30.146723 19.954004,30.426407 20.796984,30.566904 21.539684,30.695333 22.395563,30.634199 23.018847,30.589679 23.28228,30.633281 23.746212,30.036797 24.324858,29.292823 24.291667,28.811961 24.291667,27.751082 24.291667,26.379081 24.499459,25.021353 24.499459,23.67316 24.499459,21.045321 24.32745,18.440219 24.109848,15.829004 24.025737,14.819668 23.92803,13.773433 23.92803,12.764069 23.92803,12.34555 23.87612,11.959177 23.824134,11.54329 23.718841,10.700947 24.280283,10.849701 22.941017,10.738095 22.475499,10.699302 21.93221,10.536402 21.512446,10.296537 20.741123,9.8557807 20.580547,9.3671558 20.473485,8.2965368 20.274776,6.3094495 20.210737,4.2834175 20.0579,2.2965368 19.963957,1.0752719 20.319497,1.0757576 18.187771,1.0757576 16.904532,1.0757576 15.65227,0.89393939 14.369589,0.89393939 13.085768,0.89393939 11.790121,0.84199134 10.499459,0.84199134 z\"/><path fill=\"#383434\" d=\"M15.844,11.559021 L15.844,15.695984 C15.844,15.695984 15.764998,18.413025 12.761999,18.177002 L9.253997,18.194031 9.253997,29.643982 C9.253997,29.908997 9.4619972,30.117004 9.7219984,30.117004 L22.904995,30.117004 C23.163998,30.117004 23.371998,29.90802 23.371998,29.643982 L23.374996,29.643982 23.374996,12.026978 C23.374996,11.768982 23.166996,11.559021 22.906994,11.559021 z M10.267996,2.28302 L10.267996,7.3029785 C10.267996,7.3029785 10.176001,10.598999 6.5360023,10.315002 L2.2779993,10.333008 2.2779993,24.223022 C2.2779995,24.536987 2.5360028,24.79303 2.8560022,24.79303 L7.368003,24.79303 7.368003,17.700012 13.235998,11.47998 13.251997,11.47998 14.971998,9.6740112 19.405996,9.6740112 19.405996,2.8499756 C19.405996,2.5369873 19.151999,2.28302 18.835997,2.28302 z M9.2209999,0 L18.837996,0 C19.706138,0 20.484083,0.38710905 21.008317,0.99748696 21.436973,1.4965802 21.695997,2.1449507 21.695997,2.8530273 L21.695997,9.677002 22.902996,9.677002 22.905995,9.6749878 C24.202999,9.6749878 25.258999,10.728027 25.258999,12.028015 L25.258999,29.643982 C25.258999,30.945984 24.202999,32 22.905995,32 L9.7229978,32 C8.4230033,32 7.3690025,30.944031 7.3690025,29.643982 L7.3690025,27.078003 2.8570017,27.078003 C1.2770001,27.078003 -1.3611906E-07,25.798035 1.4210855E-14,24.221985 L1.4210855E-14,9.7319946 7.1129981,2.1940308 7.140998,2.1940308 z\"/></g></svg>";

    private const string MoveUpIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M16.261993,0L16.359985,0.065002445 16.454987,0 16.48999,0.15399169 32,11.294986 32,19.745 16.359985,8.5149861 0,19.745 0,11.294986 16.22699,0.15399169z\" /></svg>";

    /// <summary>
    /// Uses MoveUpIcon's path, flipped vertically by the translate and scale transform.
    /// </summary>
    private const string MoveDownIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" transform=\"translate(0,19.745) scale(1,-1)\" d=\"M16.261993,0L16.359985,0.065002445 16.454987,0 16.48999,0.15399169 32,11.294986 32,19.745 16.359985,8.5149861 0,19.745 0,11.294986 16.22699,0.15399169z\" /></svg>";

    private const string ClearIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M7.1999998,0L16,8.7999997 24.799999,0 32,7.1999998 23.2,16 32,24.799999 24.799999,32 16,23.2 7.1999998,32 0,24.799999 8.7999997,16 0,7.1999998z\" /></svg>";

    /// <summary>
    /// Every Takeoff access goes through VM, so VM must be set before OnInitialized subscribes to
    /// its events.
    /// </summary>
    [CascadingParameter] public required BidsViewModel VM { get; set; }
    /// <summary>
    /// Used only by OnGetTaxRateClicked, to check and look up the bid address.
    /// </summary>
    [Inject] public IOnlineTaxRateService TaxRateService { get; set; } = null!;
    [Inject] public ISnackbar Snackbar { get; set; } = null!;

    /// <summary>
    /// Reads VM.Takeoff on every access instead of caching it. OnInitialized and Dispose each
    /// attach to or detach from whatever instance it returns at that moment.
    /// </summary>
    private BidTakeoffViewModel Takeoff => VM.Takeoff;

    /// <summary>
    /// Replaced as a whole by BuildTree and never changed in place. It holds either no items or the
    /// single root node of the current bid.
    /// </summary>
    public IReadOnlyCollection<TreeItemData<IDocument>> TreeItems { get; private set; } = [];

    /// <summary>
    /// Snapshot of Takeoff.CurrentChildren taken by RefreshTakeoffItems. Because it is a copied
    /// list, the grid sees changes to the children only after the next refresh.
    /// </summary>
    public IReadOnlyList<IBidItem> TakeoffItems { get; private set; } = [];

    /// <summary>
    /// The bid the tree was last built for. OnParametersSet compares it to VM.CurrentBid by
    /// reference to tell when a different bid is loaded.
    /// </summary>
    private bid? _boundBid;
    /// <summary>
    /// Handle for the ItemAdded subscription; disposing it in Dispose stops the tree rebuilds.
    /// </summary>
    private IDisposable? _itemAddedSub;
    /// <summary>
    /// The Takeoff.SyncRevision the tree was last built against. For example, if it is 3 and
    /// Takeoff reports 4, OnTakeoffChanged rebuilds the tree and stores 4; a later change event
    /// still at 4 refreshes only the grid items.
    /// </summary>
    private int _seenSyncRevision;

    /// <summary>
    /// False by default, which lists material parts for the whole bid. Only OnFilterMaterialPrices
    /// changes it.
    /// </summary>
    private bool _filterMaterialPrices;

    /// <summary>
    /// Fed to the tree's SelectedValue, so the tree's highlight follows Takeoff.CurrentItem rather
    /// than its own state.
    /// </summary>
    private IDocument? SelectedTreeValue => Takeoff.CurrentItem;

    /// <summary>
    /// Matches by reference or by Id, so a node holding a different object with the same Id still
    /// shows as selected. Returns false when the current item or the node value is null.
    /// </summary>
    private bool IsItemSelected(ITreeItemData<IDocument> context)
        => Takeoff.CurrentItem is not null && context.Value is not null
           && (ReferenceEquals(Takeoff.CurrentItem, context.Value)
               || Takeoff.CurrentItem.Id == context.Value.Id);

    private void OnSelectedValueChanged(IDocument value)
    {
        // A null value is ignored, which leaves the current item and the grid items unchanged.
        if (value is null)
        {
            return;
        }

        // The current item is set first because RefreshTakeoffItems reads the children of the item
        // selected at that moment.
        Takeoff.CurrentItem = value;
        RefreshTakeoffItems();
    }

    private void BreadcrumbClicked(BreadcrumbItem item)
    {
        // The crumb's Href is the key Takeoff.Item resolves. Its result becomes the current item,
        // and the grid snapshot is then refreshed from it.
        Takeoff.CurrentItem = Takeoff.Item(item.Href);
        RefreshTakeoffItems();
    }

    /// <summary>
    /// Null when the current item is not an ICalculation. RatesView then receives no rates, and
    /// OnGetTaxRateClicked skips writing a tax rate.
    /// </summary>
    private BidRates? CurrentRates
        => Takeoff.CurrentItem is ICalculation calc ? calc.Rates : null;

    private ICalculation? CurrentCalculation => Takeoff.CurrentItem as ICalculation;

    /// <summary>
    /// The first matching interface wins, so an item that implements more than one of them gets the
    /// title of the earliest check.
    /// </summary>
    private string RatesTitle
        => Takeoff.CurrentItem is IBidPrice ? "Price Rates"
           : Takeoff.CurrentItem is IBidGroup ? "Group Rates"
           : Takeoff.CurrentItem is IBidPart ? "Part Rates"
           : Takeoff.CurrentItem is IBid ? "Bid Rates"
           : "Rates";

    /// <summary>
    /// Subscribes to three sources, and Dispose undoes all three. The ItemAdded handler runs on the
    /// renderer through InvokeAsync and rebuilds only the tree; it does not refresh TakeoffItems.
    /// </summary>
    protected override void OnInitialized()
    {
        VM.OnChange += OnVMChanged;
        Takeoff.OnChange += OnTakeoffChanged;
        _itemAddedSub = Takeoff.ItemAdded.Subscribe(_ => InvokeAsync(() =>
        {
            BuildTree();
            StateHasChanged();
        }));
    }

    /// <summary>
    /// Runs on every parameter update, but work happens only when VM.CurrentBid is a different
    /// object. The revision is recorded before BuildTree so a following OnChange at the same
    /// revision does not rebuild the tree again. If both _boundBid and VM.CurrentBid are null,
    /// ReferenceEquals is true and nothing is built, so TreeItems stays empty.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (!ReferenceEquals(_boundBid, VM.CurrentBid))
        {
            _boundBid = VM.CurrentBid;
            _seenSyncRevision = Takeoff.SyncRevision;
            BuildTree();
            RefreshTakeoffItems();
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals so the diff can match frames between renders. Within one
    /// builder they increase in source order, and each RenderFragment lambda gets its own builder.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Without a bid, a status text is shown. A non-empty LoadMessage wins; otherwise IsBusy
        // chooses "Loading bid...", else "Bid not loaded.".
        if (VM.CurrentBid is null)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.body2);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(text =>
                text.AddContent(3, string.IsNullOrEmpty(VM.LoadMessage)
                    ? VM.IsBusy ? "Loading bid..." : "Bid not loaded."
                    : VM.LoadMessage)));
            builder.CloseComponent();
            return;
        }

        // A row stack: the tree pane sits on the left and the detail pane takes the remaining
        // width.
        builder.OpenComponent<MudStack>(4);
        builder.AddComponentParameter(5, "Row", true);
        builder.AddComponentParameter(6, "Style", "height: 100%;");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(layout =>
        {
            RenderTreePane(layout);
            RenderDetailPane(layout);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The left column, limited to 200–350px wide, with a one-button toolbar for recalculating the
    /// bid above the tree.
    /// </summary>
    private void RenderTreePane(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(8);
        builder.AddComponentParameter(9, "Style", "min-width: 200px; max-width: 350px;");
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(pane =>
        {
            pane.OpenComponent<MudToolBar>(11);
            pane.AddComponentParameter(12, "Dense", true);
            pane.AddAttribute(13, "ChildContent", (RenderFragment)(toolbar =>
                AddIconButton(toolbar, 14, RecalcIcon,
                    EventCallback.Factory.Create<MouseEventArgs>(this, OnRecalcClicked), "Recalculate Bid")));
            pane.CloseComponent();

            // The tree is controlled by this component: SelectedValue comes from
            // Takeoff.CurrentItem, and selection changes go back through OnSelectedValueChanged.
            // Items is the TreeItems root.
            pane.OpenComponent<MudTreeView<IDocument>>(19);
            pane.AddComponentParameter(20, "Items", TreeItems);
            pane.AddComponentParameter(21, "Hover", true);
            pane.AddComponentParameter(22, "SelectedValue", SelectedTreeValue);
            pane.AddComponentParameter(23, "SelectedValueChanged",
                EventCallback.Factory.Create<IDocument>(this, OnSelectedValueChanged));
            pane.AddComponentParameter(24, "SelectionMode", SelectionMode.SingleSelection);
            pane.AddComponentParameter(25, "AutoExpand", true);
            // Each node is rendered explicitly so that Expanded comes from the BidTreeItem and
            // Selected from IsItemSelected, instead of the tree's own tracking.
            pane.AddAttribute(26, "ItemTemplate", (RenderFragment<ITreeItemData<IDocument>>)(context => item =>
            {
                item.OpenComponent<MudTreeViewItem<IDocument>>(27);
                item.AddComponentParameter(28, "Value", context.Value);
                item.AddComponentParameter(29, "Items", context.Children);
                item.AddComponentParameter(30, "Expanded", context.Expanded);
                // The cast relies on the template context being a BidTreeItem, which is the type
                // BuildTree creates for the root and PopulateChildrenRecursive walks.
                item.AddComponentParameter(31, "ExpandedChanged",
                    EventCallback.Factory.Create<bool>(this, expanded => OnExpandedChanged((BidTreeItem)context, expanded)));
                item.AddComponentParameter(32, "CanExpand", context.Expandable);
                item.AddComponentParameter(33, "Text", context.Text);
                item.AddComponentParameter(34, "Icon", context.Icon);
                item.AddComponentParameter(35, "Selected", IsItemSelected(context));
                item.AddComponentParameter(36, "LoadingIconColor", Color.Info);
                item.CloseComponent();
            }));
            pane.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The right column: breadcrumbs when an item is current, then the tabs, then a bottom strip
    /// showing the bid price and a busy spinner.
    /// </summary>
    private void RenderDetailPane(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(38);
        builder.AddComponentParameter(39, "Class", "sov-right-column");
        builder.AddComponentParameter(40, "Style", "flex: 1;");
        builder.AddAttribute(41, "ChildContent", (RenderFragment)(pane =>
        {
            if (Takeoff.CurrentItem is not null)
            {
                pane.OpenComponent<MudBreadcrumbs>(42);
                pane.AddComponentParameter(43, "Items", Takeoff.Breadcrumbs);
                // Each crumb is a button that calls BreadcrumbClicked, rather than a link, and is
                // disabled by its own Disabled flag.
                pane.AddAttribute(44, "ItemTemplate", (RenderFragment<BreadcrumbItem>)(context => crumb =>
                {
                    crumb.OpenComponent<MudButton>(45);
                    crumb.AddComponentParameter(46, "StartIcon", context.Icon);
                    crumb.AddComponentParameter(47, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => BreadcrumbClicked(context)));
                    crumb.AddComponentParameter(48, "Disabled", context.Disabled);
                    crumb.AddAttribute(49, "ChildContent", (RenderFragment)(text => text.AddContent(50, context.Text)));
                    crumb.CloseComponent();
                }));
                pane.CloseComponent();
            }

            pane.OpenComponent<MudTabs>(51);
            pane.AddComponentParameter(52, "Class", "sov-tabs");
            pane.AddComponentParameter(53, "Outlined", true);
            pane.AddComponentParameter(54, "Border", true);
            pane.AddComponentParameter(55, "Rounded", true);
            pane.AddAttribute(56, "ChildContent", (RenderFragment)RenderTabPanels);
            pane.CloseComponent();

            // Continues at 187 because numbers 57–185 are used inside RenderTabPanels' own
            // builder; numbers in this pane only need to increase.
            pane.OpenComponent<MudStack>(187);
            pane.AddComponentParameter(188, "Row", true);
            pane.AddComponentParameter(189, "Spacing", 6);
            pane.AddComponentParameter(190, "Class", "sov-bottom-strip px-4 py-2");
            pane.AddAttribute(191, "ChildContent", (RenderFragment)(strip =>
            {
                strip.OpenComponent<MudItem>(192);
                strip.AddAttribute(193, "ChildContent", (RenderFragment)(price =>
                {
                    price.OpenComponent<MudText>(194);
                    price.AddComponentParameter(195, "Typo", Typo.body2);
                    price.AddAttribute(196, "ChildContent", (RenderFragment)(text => text.AddContent(197, "Bid Price")));
                    price.CloseComponent();

                    price.OpenComponent<MudText>(199);
                    price.AddComponentParameter(200, "Typo", Typo.h6);
                    // VM.CurrentBid is not null here because BuildRenderTree returned early
                    // otherwise. "C" formats the price as currency in the current culture.
                    price.AddAttribute(201, "ChildContent", (RenderFragment)(text =>
                        text.AddContent(202, VM.CurrentBid.DisplayPrice.ToString("C"))));
                    price.CloseComponent();
                }));
                strip.CloseComponent();

                // The spinner appears only while Takeoff.IsBusy. OnTakeoffChanged triggers the
                // re-render that shows or hides it.
                if (Takeoff.IsBusy)
                {
                    strip.OpenComponent<MudProgressCircular>(203);
                    strip.AddComponentParameter(204, "Indeterminate", true);
                    strip.AddComponentParameter(205, "Size", Size.Small);
                    strip.CloseComponent();
                }
            }));
            pane.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each tab reads Takeoff.CurrentItem at render time, so selecting another node changes what
    /// all six tabs show on the next render.
    /// </summary>
    private void RenderTabPanels(RenderTreeBuilder tabs)
    {
        tabs.OpenComponent<MudTabPanel>(57);
        tabs.AddComponentParameter(58, "Text", "Takeoff");
        tabs.AddAttribute(59, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<MudToolBar>(60);
            panel.AddComponentParameter(61, "Dense", true);
            panel.AddAttribute(62, "ChildContent", (RenderFragment)RenderTakeoffToolbar);
            panel.CloseComponent();

            // IsFixed tells Blazor the value will not change, so descendants read Takeoff once and
            // are not notified if a different instance is supplied later.
            panel.OpenComponent<CascadingValue<BidTakeoffViewModel>>(133);
            panel.AddComponentParameter(134, "Value", Takeoff);
            panel.AddComponentParameter(135, "IsFixed", true);
            panel.AddAttribute(136, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<BidTakeoffDataGrid>(137);
                grid.AddComponentParameter(138, "Items", TakeoffItems);
                grid.AddComponentParameter(139, "CurrentItem", Takeoff.CurrentItem);
                // Grid editing follows VM.MaySave.
                grid.AddComponentParameter(140, "CanEdit", VM.MaySave);
                grid.CloseComponent();
            }));
            panel.CloseComponent();
        }));
        tabs.CloseComponent();

        tabs.OpenComponent<MudTabPanel>(142);
        tabs.AddComponentParameter(143, "Text", "Rates");
        tabs.AddAttribute(144, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<RatesView>(145);
            panel.AddComponentParameter(146, "Rates", CurrentRates);
            panel.AddComponentParameter(147, "Title", RatesTitle);
            panel.AddComponentParameter(148, "ReadOnly", Takeoff.RatesReadOnly);
            // The method group is bound at render time, so the callback targets the Takeoff
            // instance current at that render.
            panel.AddComponentParameter(149, "OnRecalc", EventCallback.Factory.Create(this, Takeoff.RecalcCurrentBidAsync));
            panel.AddComponentParameter(150, "OnGetTaxRate", EventCallback.Factory.Create(this, OnGetTaxRateClicked));
            panel.CloseComponent();
        }));
        tabs.CloseComponent();

        tabs.OpenComponent<MudTabPanel>(152);
        tabs.AddComponentParameter(153, "Text", "Scope");
        tabs.AddAttribute(154, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<ScopeMarkdownTabs>(155);
            // The as cast gives null when the current item is not an IJobScope. The Exclusions tab
            // below uses the same cast, and both tabs recalculate the bid through OnScopeEdited.
            panel.AddComponentParameter(156, "Item", Takeoff.CurrentItem as IJobScope);
            panel.AddComponentParameter(157, "ForExclusions", false);
            panel.AddComponentParameter(158, "Locator", Takeoff.Locator);
            panel.AddComponentParameter(159, "Edited", EventCallback.Factory.Create(this, OnScopeEdited));
            panel.CloseComponent();
        }));
        tabs.CloseComponent();

        tabs.OpenComponent<MudTabPanel>(161);
        tabs.AddComponentParameter(162, "Text", "Exclusions");
        tabs.AddAttribute(163, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<ScopeMarkdownTabs>(164);
            panel.AddComponentParameter(165, "Item", Takeoff.CurrentItem as IJobScope);
            panel.AddComponentParameter(166, "ForExclusions", true);
            panel.AddComponentParameter(167, "Locator", Takeoff.Locator);
            panel.AddComponentParameter(168, "Edited", EventCallback.Factory.Create(this, OnScopeEdited));
            panel.CloseComponent();
        }));
        tabs.CloseComponent();

        tabs.OpenComponent<MudTabPanel>(170);
        tabs.AddComponentParameter(171, "Text", "Summary");
        tabs.AddAttribute(172, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<SummaryView>(173);
            // Null when the current item is not an ICalculation.
            panel.AddComponentParameter(174, "CurrentItem", CurrentCalculation);
            panel.AddComponentParameter(175, "RatesReadOnly", Takeoff.RatesReadOnly);
            panel.AddComponentParameter(176, "OnRecalc", EventCallback.Factory.Create(this, Takeoff.RecalcCurrentBidAsync));
            panel.CloseComponent();
        }));
        tabs.CloseComponent();

        tabs.OpenComponent<MudTabPanel>(178);
        tabs.AddComponentParameter(179, "Text", "Material Prices");
        tabs.AddAttribute(180, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<BidMaterialPrices>(181);
            // MaterialParts is evaluated on each render, so the list follows both the filter flag
            // and the current item.
            panel.AddComponentParameter(182, "Parts", MaterialParts);
            panel.AddComponentParameter(183, "FilterOnSelection", _filterMaterialPrices);
            panel.AddComponentParameter(184, "FilterOnSelectionChanged",
                EventCallback.Factory.Create<bool>(this, OnFilterMaterialPrices));
            // A posted material price triggers a recalculation of the bid.
            panel.AddComponentParameter(185, "Posted", EventCallback.Factory.Create(this, Takeoff.RecalcCurrentBidAsync));
            panel.CloseComponent();
        }));
        tabs.CloseComponent();
    }

    /// <summary>
    /// Icon buttons are placed at sequences spaced by five. Each sits in its own region, so only
    /// the outer number has to be unique here.
    /// </summary>
    private void RenderTakeoffToolbar(RenderTreeBuilder toolbar)
    {
        AddIconButton(toolbar, 63, BackIcon,
            EventCallback.Factory.Create<MouseEventArgs>(this, Takeoff.GoBack), "Back");
        AddIconButton(toolbar, 68, UpIcon,
            EventCallback.Factory.Create<MouseEventArgs>(this, Takeoff.GoUp), "Up");
        // The tooltip comes from Takeoff.CurrentItemToolTip and changes with the current item.
        AddIconButton(toolbar, 73, AddIcon,
            EventCallback.Factory.Create<MouseEventArgs>(this, Takeoff.CreateItem), Takeoff.CurrentItemToolTip);

        toolbar.OpenComponent<MudMenu>(78);
        toolbar.AddComponentParameter(79, "Icon", AddOtherIcon);
        toolbar.AddComponentParameter(80, "Title", "Add Other");
        // The menu is disabled unless Takeoff.CanAddAncillary is true.
        toolbar.AddComponentParameter(81, "Disabled", !Takeoff.CanAddAncillary);
        toolbar.AddAttribute(82, "ChildContent", (RenderFragment)(menu =>
        {
            // Sequences 83 and 84 repeat on every pass of the loop. With no keys, the diff matches
            // the menu entries by position.
            foreach (MenuName menuName in Takeoff.AncillaryMenus)
            {
                if (menuName.IsSeparator)
                {
                    menu.OpenComponent<MudDivider>(83);
                    menu.CloseComponent();
                }
                else
                {
                    // The name is read into a local once, so the label and the click handler use
                    // the same string read at render time.
                    string name = menuName.Name;
                    menu.OpenComponent<MudMenuItem>(84);
                    menu.AddComponentParameter(85, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => Takeoff.CreateAncillaryPart(name)));
                    menu.AddAttribute(86, "ChildContent", (RenderFragment)(text => text.AddContent(87, name)));
                    menu.CloseComponent();
                }
            }
        }));
        toolbar.CloseComponent();

        // Delete goes through OnDeleteSelectionClicked, which rebuilds the tree afterwards.
        AddIconButton(toolbar, 89, DeleteIcon,
            EventCallback.Factory.Create<MouseEventArgs>(this, OnDeleteSelectionClicked), "Delete");

        toolbar.OpenComponent<MudDivider>(94);
        toolbar.AddComponentParameter(95, "Vertical", true);
        toolbar.AddComponentParameter(96, "FlexItem", true);
        toolbar.CloseComponent();

        toolbar.OpenComponent<MudMenu>(98);
        toolbar.AddComponentParameter(99, "Icon", CopyIcon);
        toolbar.AddComponentParameter(100, "Title", "Copy");
        toolbar.AddAttribute(101, "ChildContent", (RenderFragment)(menu =>
        {
            menu.OpenComponent<MudMenuItem>(102);
            menu.AddComponentParameter(103, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, Takeoff.CopyCurrent));
            // This entry's label comes from Takeoff.CopyText, and it is disabled unless
            // Takeoff.CopyCurrentVisible is true.
            menu.AddComponentParameter(104, "Disabled", !Takeoff.CopyCurrentVisible);
            menu.AddAttribute(105, "ChildContent", (RenderFragment)(text => text.AddContent(106, Takeoff.CopyText)));
            menu.CloseComponent();

            // Always enabled; the handler returns without doing anything when nothing is selected.
            menu.OpenComponent<MudMenuItem>(108);
            menu.AddComponentParameter(109, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, OnCopySelectionClicked));
            menu.AddAttribute(110, "ChildContent", (RenderFragment)(text => text.AddContent(111, "Copy Selection")));
            menu.CloseComponent();
        }));
        toolbar.CloseComponent();

        // Unlike Delete, Paste does not call BuildTree here. The tree updates only through the
        // ItemAdded or OnChange paths.
        AddIconButton(toolbar, 113, PasteIcon,
            EventCallback.Factory.Create<MouseEventArgs>(this, Takeoff.PasteSelection), "Paste");
        AddIconButton(toolbar, 118, MoveUpIcon,
            EventCallback.Factory.Create<MouseEventArgs>(this, OnMovePartPreviousClicked), "Move Up");
        AddIconButton(toolbar, 123, MoveDownIcon,
            EventCallback.Factory.Create<MouseEventArgs>(this, OnMovePartNextClicked), "Move Down");
        AddIconButton(toolbar, 128, ClearIcon,
            EventCallback.Factory.Create<MouseEventArgs>(this, OnClearSelectionClicked), "Clear Selection");
    }

    /// <summary>
    /// OpenRegion starts a new sequence space, so the inner numbers 0–3 can repeat for every button
    /// while the caller supplies one outer number.
    /// </summary>
    private static void AddIconButton(RenderTreeBuilder builder, int sequence, string icon,
        EventCallback<MouseEventArgs> onClick, string title)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", icon);
        builder.AddComponentParameter(2, "OnClick", onClick);
        builder.AddComponentParameter(3, "Title", title);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds a new root each time and drops the old nodes. Expansion survives only because
    /// PopulateChildrenRecursive restores it from VM.TabState.
    /// </summary>
    private void BuildTree()
    {
        if (VM.CurrentBid is null)
        {
            TreeItems = [];
            return;
        }

        BidTreeItem root = new BidTreeItem(VM.CurrentBid, VM);
        PopulateChildrenRecursive(root);
        TreeItems = [root];
    }

    private void PopulateChildrenRecursive(BidTreeItem node)
    {
        // Expansion is set from the stored ids before the children load. Children are loaded
        // eagerly down the whole tree, not only under expanded nodes.
        node.Expanded = VM.TabState.BidExpandedNodeIds.Contains(node.Id);
        node.EnsureChildrenLoaded();
        // A node with null Children is a leaf, and recursion stops there.
        if (node.Children is null)
        {
            return;
        }

        // Only children that are BidTreeItem instances are visited; any other kind is skipped.
        foreach (BidTreeItem child in node.Children.OfType<BidTreeItem>())
        {
            PopulateChildrenRecursive(child);
        }
    }

    /// <summary>
    /// Keeps the node flag and the persisted id set in step, so the next BuildTree restores this
    /// state. It returns a completed task to fit EventCallback&lt;bool&gt;.
    /// </summary>
    private Task OnExpandedChanged(BidTreeItem node, bool expanded)
    {
        node.Expanded = expanded;
        if (expanded)
        {
            VM.TabState.BidExpandedNodeIds.Add(node.Id);
        }
        else
        {
            VM.TabState.BidExpandedNodeIds.Remove(node.Id);
        }

        return Task.CompletedTask;
    }

    private void RefreshTakeoffItems()
    {
        // A null CurrentChildren gives an empty list. Called after each selection change and on
        // every Takeoff change event.
        TakeoffItems = Takeoff.CurrentChildren?.ToList() ?? [];
    }

    private async Task OnGetTaxRateClicked()
    {
        // Uses the bid's address, not the current item's. Lookup is attempted only when the
        // service accepts that address; otherwise a warning is shown.
        address? whereWork = VM.CurrentBid?.address;
        if (whereWork is null || !TaxRateService.CanLookup(whereWork))
        {
            Snackbar.Add("Bid address is not eligible for automatic tax rate lookup.", Severity.Warning);
            return;
        }

        try
        {
            // An exception from the lookup or from the recalculation that follows lands in the
            // catch and is shown as an error message.
            TaxRate? result = await TaxRateService.TaxRates(whereWork);
            if (result is null)
            {
                Snackbar.Add("No tax rate returned for the bid address.", Severity.Info);
                return;
            }

            // Rates are read after the await, so they belong to whatever item is current when the
            // lookup finishes. If that item is not an ICalculation, the returned rate is not
            // stored.
            BidRates? rates = CurrentRates;
            if (rates is not null)
            {
                // The rate is written onto the rates object first, so the recalculation that
                // follows includes it in the totals.
                rates.taxRate = result.Rate;
                await Takeoff.RecalcCurrentBidAsync();
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error looking up tax rate: {ex.Message}", Severity.Error);
        }
    }

    /// <summary>
    /// The toolbar, scope edits, the Rates and Summary tabs and posted material prices all lead to
    /// the same recalculation.
    /// </summary>
    private Task OnRecalcClicked() => Takeoff.RecalcCurrentBidAsync();

    private Task OnScopeEdited() => Takeoff.RecalcCurrentBidAsync();

    private void OnDeleteSelectionClicked()
    {
        // With nothing selected, neither the delete nor the tree rebuild happens.
        if (!Takeoff.HasTakeoffSelection)
        {
            return;
        }

        // The selection is copied into a new list of object before the call. BuildTree then
        // removes the deleted nodes from the tree. The grid snapshot is refreshed here only if
        // Takeoff raises OnChange.
        Takeoff.DeleteSelection(Takeoff.SelectedTakeoffItems.Cast<object>().ToList());
        BuildTree();
    }

    private void OnCopySelectionClicked()
    {
        if (!Takeoff.HasTakeoffSelection)
        {
            return;
        }

        // No tree rebuild here, because this handler only passes the selection to
        // Takeoff.CopySelection.
        Takeoff.CopySelection(Takeoff.SelectedTakeoffItems.Cast<object>().ToList());
    }

    private void OnMovePartPreviousClicked()
    {
        // Only the first selected item moves. With three parts selected, the first in
        // SelectedTakeoffItems order moves and the others stay put; with none selected, nothing
        // happens.
        IBidItem? item = Takeoff.SelectedTakeoffItems.FirstOrDefault();
        if (item is not null)
        {
            Takeoff.MovePartPrevious(item);
        }
    }

    private void OnMovePartNextClicked()
    {
        // Same rule as moving up: only the first selected item moves, and an empty selection does
        // nothing.
        IBidItem? item = Takeoff.SelectedTakeoffItems.FirstOrDefault();
        if (item is not null)
        {
            Takeoff.MovePartNext(item);
        }
    }

    /// <summary>
    /// Material prices in scope: the parts under the selected price or group when the
    /// filter is on, else the whole bid.
    /// </summary>
    private IEnumerable<bidPart> MaterialParts
    {
        get
        {
            // With no bid loaded the list is empty, whatever the filter says.
            if (VM.CurrentBid is null)
            {
                return [];
            }

            // When the filter is on, a current bidPrice or bidGroup limits the parts to that item.
            // Any other current item, such as the bid or a part, falls back to the whole bid, so
            // the filter has no effect there. These checks use the concrete classes, not the
            // interfaces used elsewhere.
            return _filterMaterialPrices
                ? Takeoff.CurrentItem is bidPrice price ? price.AllParts(VM.Locator)
                  : Takeoff.CurrentItem is bidGroup group ? group.AllParts(VM.Locator)
                  : VM.CurrentBid.AllParts(VM.Locator)
                : VM.CurrentBid.AllParts(VM.Locator);
        }
    }

    /// <summary>
    /// Only stores the flag. Because the EventCallback is created with this component as receiver,
    /// Blazor re-renders it after the call, and MaterialParts is evaluated again.
    /// </summary>
    private Task OnFilterMaterialPrices(bool value)
    {
        _filterMaterialPrices = value;
        return Task.CompletedTask;
    }

    private void OnClearSelectionClicked()
    {
        // Delegates to Takeoff; any visible update comes through its change event.
        Takeoff.ClearTakeoffSelection();
    }

    /// <summary>
    /// Only re-renders. The tree is rebuilt for a new bid only in OnParametersSet, not here.
    /// </summary>
    private void OnVMChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Every change refreshes the grid snapshot. The tree is rebuilt only when SyncRevision differs
    /// from the last one seen, which avoids a full rebuild on every edit.
    /// </summary>
    private void OnTakeoffChanged() => InvokeAsync(() =>
    {
        RefreshTakeoffItems();
        if (Takeoff.SyncRevision != _seenSyncRevision)
        {
            _seenSyncRevision = Takeoff.SyncRevision;
            BuildTree();
        }

        StateHasChanged();
    });

    /// <summary>
    /// Detaches the same handlers OnInitialized attached, reading Takeoff from VM again. The
    /// null-conditional guards the case where no ItemAdded subscription exists.
    /// </summary>
    public void Dispose()
    {
        VM.OnChange -= OnVMChanged;
        Takeoff.OnChange -= OnTakeoffChanged;
        _itemAddedSub?.Dispose();
    }
}
