/*
 * Renders the takeoff tab of the bids view and turns toolbar clicks, keyboard shortcuts and grid
 * events into calls on the cascaded BidsViewModel. The render tree has a keyboard listener, a
 * toolbar of buttons and menus, a fields editor for the current item, an optional quick-scope
 * markdown editor, and a grid of the current item's children. The selected items live in a HashSet
 * that is bound two-way with the parent through SelectedItems and SelectedItemsChanged. Most
 * commands read that set, and some fall back to VM.CurrentItem. Scope snippets are fetched once
 * when parameters are first set and are then handed to the quick-scope editor on every render.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using DorriRio.Bids;
using Calteto.Blazor;
using Calteto.Repository;
using Dorririo.UI.Components.BidComponents;

namespace DorriRio.Blazor.Bids
{
    /// <summary>
    /// Besides the selection set and the snippet list, every piece of state this component reads or
    /// changes is held by VM. Each handler therefore changes VM and lets the next render pick up
    /// the new values, rather than caching items here.
    /// </summary>
    public class TakeoffTabPanel : ComponentBase
    {
        /// <summary>
        /// The icon constants are SVG markup passed unchanged as the Icon parameter of
        /// MudIconButton or MudMenu. The ones drawn with fill="currentColor" take the button's text
        /// color, while the ones with literal fill values keep their own colors in every theme.
        /// </summary>
        private const string BackIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.559 34.559\"><path fill=\"currentColor\" d=\"M11.068992,0L12.690991,1.2470026 3.3698097,13.366051 31.998999,13.366051 31.998999,15.413051 3.370545,15.413051 12.690991,27.532066 11.068992,28.779069 0,14.389034z\" /></svg>";

        private const string UpIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.559 34.559\"><path fill=\"currentColor\" transform=\"rotate(90 15.999 15.999)\" d=\"M11.068992,0L12.690991,1.2470026 3.3698097,13.366051 31.998999,13.366051 31.998999,15.413051 3.370545,15.413051 12.690991,27.532066 11.068992,28.779069 0,14.389034z\" /></svg>";

        private const string AddIcon = "<g>\r\n  <path id=\"path1\" transform=\"rotate(0,12,12) translate(1.6,1.60032482147217) scale(0.65,0.65)  \" fill=\"#2735F5\" d=\"M12.126984,0L19.872009,0 19.872009,12.128 32,12.128 32,19.872999 19.872009,19.872999 19.872009,31.999 12.126984,31.999 12.126984,19.872999 0,19.872999 0,12.128 12.126984,12.128z\" />\r\n</g>";

        private const string AddOtherIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M17.000014,24.999981L17.000014,28.585979 20.58594,24.999981z M11.001012,7.9999952L13.001011,7.9999952 13.001011,11.999995 17.001012,11.999995 17.001012,13.999995 13.001011,13.999995 13.001011,17.999996 11.001012,17.999996 11.001012,13.999995 7.0010118,13.999995 7.0010118,11.999995 11.001012,11.999995z M2,2L2,30.000001 15.000054,30.000001 15.000054,23.999981C15.000055,23.447002,15.447006,22.999981,16.000034,22.999981L22,22.999981 22,2z M1,0L23,0C23.552999,0,24,0.4470005,24,1L24,24.000001 23.999238,24.015467 23.998709,24.050829 23.995958,24.082072 23.995121,24.099081 23.993503,24.10997 23.99233,24.123286 23.982439,24.184398 23.980656,24.196391 23.975734,24.216023 23.963946,24.26569 23.960705,24.275966 23.956862,24.291288 23.948472,24.314736 23.942062,24.335052 23.933454,24.356706 23.924,24.383126 23.917412,24.397057 23.91513,24.402797 23.897649,24.438851 23.882323,24.47126 23.863636,24.502432 23.846361,24.532264 23.841346,24.539614 23.832093,24.555047 23.816371,24.576214 23.804645,24.593399 23.78948,24.612417 23.773566,24.633842 23.764107,24.644238 23.75812,24.651747 23.71419,24.699097 23.707,24.707 16.800948,31.613052 16.70699,31.707012 16.706486,31.707469 16.633842,31.773567C16.481674,31.898746,16.295686,31.975692,16.09908,31.995122L16.097327,31.995209 16.059946,31.997049 16,32.000001 1,32.000001C0.44699955,32.000001,0,31.553,0,31.000001L0,1C0,0.4470005,0.44699955,0,1,0z\" /></svg>";

        private const string DeleteIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M2.0050016,10.291992L6.2790426,10.291992 6.2790426,28.350006 9.5599821,28.350006 9.5599821,10.291992 14.490027,10.291992 14.490027,28.350006 17.772981,28.350006 17.772981,10.291992 22.04696,10.291992 22.04696,32 2.0050016,32z M0,3.5249939L24.053,3.5249939 24.053,6.6329956 0,6.6329956z M6.5170182,0L17.535981,0 17.535981,2.8399963 6.5170182,2.8399963z\" /></svg>";

        private const string CopyIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"#FFFFFF\" d=\"M10.499459,0.84199134 C9.0701724,2.2346294 7.3978146,3.3773586 5.9020563,4.6861472 4.2924284,6.0945716 3.2554752,8.055304 1.66829,9.54329 0.85005834,10.310382 0.90618966,11.334458 0.70725108,12.478355 0.47168089,13.832884 0.78517316,15.241141 0.78517316,16.634199 0.78517316,18.070567 0.81393675,19.478448 0.91504329,20.893939 0.97917793,21.791824 1.0751236,22.707328 1.2527056,23.595238 1.4876321,24.76987 1.2138578,25.203665 2.655303,25.647186 3.6095868,25.940812 4.6701591,25.595238 5.66829,25.595238 6.4587971,25.595238 6.7686754,25.678033 7.5643939,25.958874 7.9296808,26.087799 8.2916667,25.957234 8.2916667,26.530303 8.2916667,27.121477 8.2831894,27.877256 8.4475108,28.452381 8.6534919,29.173315 8.2674873,29.804825 8.8630952,30.400433 9.647582,31.18492 10.355728,31.179654 11.590368,31.179654 12.716494,31.179654 13.854705,31.313596 14.966991,31.101732 16.585855,30.793377 18.2759,30.146723 19.954004,30.426407 20.796984,30.566904 21.539684,30.695333 22.395563,30.634199 23.018847,30.589679 23.28228,30.633281 23.746212,30.036797 24.324858,29.292823 24.291667,28.811961 24.291667,27.751082 24.291667,26.379081 24.499459,25.021353 24.499459,23.67316 24.499459,21.045321 24.32745,18.440219 24.109848,15.829004 24.025737,14.819668 23.92803,13.773433 23.92803,12.764069 23.92803,12.34555 23.87612,11.959177 23.824134,11.54329 23.718841,10.700947 24.280283,10.849701 22.941017,10.738095 22.475499,10.699302 21.93221,10.536402 21.512446,10.296537 20.741123,9.8557807 20.580547,9.3671558 20.473485,8.2965368 20.274776,6.3094495 20.210737,4.2834175 20.0579,2.2965368 19.963957,1.0752719 20.319497,1.0757576 18.187771,1.0757576 16.904532,1.0757576 15.65227,0.89393939 14.369589,0.89393939 13.085768,0.89393939 11.790121,0.84199134 10.499459,0.84199134 z\"/><path fill=\"#383434\" d=\"M15.844,11.559021 L15.844,15.695984 C15.844,15.695984 15.764998,18.413025 12.761999,18.177002 L9.253997,18.194031 9.253997,29.643982 C9.253997,29.908997 9.4619972,30.117004 9.7219984,30.117004 L22.904995,30.117004 C23.163998,30.117004 23.371998,29.90802 23.371998,29.643982 L23.374996,29.643982 23.374996,12.026978 C23.374996,11.768982 23.166996,11.559021 22.906994,11.559021 z M10.267996,2.28302 L10.267996,7.3029785 C10.267996,7.3029785 10.176001,10.598999 6.5360023,10.315002 L2.2779993,10.333008 2.2779993,24.223022 C2.2779995,24.536987 2.5360028,24.79303 2.8560022,24.79303 L7.368003,24.79303 7.368003,17.700012 13.235998,11.47998 13.251997,11.47998 14.971998,9.6740112 19.405996,9.6740112 19.405996,2.8499756 C19.405996,2.5369873 19.151999,2.28302 18.835997,2.28302 z M9.2209999,0 L18.837996,0 C19.706138,0 20.484083,0.38710905 21.008317,0.99748696 21.436973,1.4965802 21.695997,2.1449507 21.695997,2.8530273 L21.695997,9.677002 22.902996,9.677002 22.905995,9.6749878 C24.202999,9.6749878 25.258999,10.728027 25.258999,12.028015 L25.258999,29.643982 C25.258999,30.945984 24.202999,32 22.905995,32 L9.7229978,32 C8.4230033,32 7.3690025,30.944031 7.3690025,29.643982 L7.3690025,27.078003 2.8570017,27.078003 C1.2770001,27.078003 -1.3611906E-07,25.798035 1.4210855E-14,24.221985 L1.4210855E-14,9.7319946 7.1129981,2.1940308 7.140998,2.1940308 z\"/></svg>";

        private const string CutIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.566 34.566\"><path fill=\"currentColor\" transform=\"rotate(-90 16.003 16.003)\" d=\"M5.7879901,18.096987C3.6999938,18.096987 1.9999967,19.783992 1.9999971,21.855996 1.9999967,23.928 3.6999938,25.615004 5.7879901,25.615004 7.8769867,25.615004 9.575984,23.928 9.575984,21.855996 9.575984,19.783992 7.8769867,18.096987 5.7879901,18.096987z M17.296334,14.993885L16.069185,15.725756 26.918971,22.091994C27.20297,22.137994,27.977969,22.209994,28.759969,21.830994z M27.385228,5.5381358C27.159656,5.5389163,26.977727,5.5612316,26.865964,5.5796111L12.821362,13.820059 14.101275,14.571063 28.753964,5.8316038C28.258359,5.5953517,27.76118,5.5368346,27.385228,5.5381358z M5.7879901,1.9999996C3.6999938,1.9999993 1.9999967,3.6869985 1.9999971,5.758997 1.9999967,7.8309968 3.6999938,9.5179956 5.7879901,9.5179956 7.8769867,9.5179956 9.575984,7.8309968 9.575984,5.758997 9.575984,3.6869985 7.8769867,1.9999993 5.7879901,1.9999996z M5.7879901,0C8.9789848,2.3841858E-07 11.575981,2.582999 11.575981,5.758997 11.575981,8.0417464 10.234368,10.018151 8.2948718,10.949309L8.0878088,11.042591 10.856328,12.667052 26.255979,3.6635349C26.301732,3.6519076 26.739543,3.5447947 27.373244,3.5420647 28.429412,3.537515 30.029721,3.8229183 31.265986,5.3235916L32.005,6.2216301 19.247159,13.830413 32.005967,21.437995 31.265967,22.336995C30.032969,23.833993 28.457969,24.125993 27.41697,24.125993 26.787971,24.125993 26.353971,24.019994 26.307971,24.007993L26.050971,23.900994 10.845504,14.979361 8.1119192,16.583249 8.2948713,16.665669C10.234368,17.596831 11.575981,19.573241 11.575981,21.855996 11.575981,25.032002 8.9789848,27.615008 5.7879901,27.615008 2.5969956,27.615008 0,25.032002 0,21.855996 0,19.07699 1.9883246,16.752 4.623123,16.214174L4.8621569,16.171588 8.8769288,13.824322 4.8002076,11.432353 4.623123,11.400803C1.9883246,10.862979 0,8.5379961 0,5.758997 0,2.582999 2.5969956,2.3841858E-07 5.7879901,0z\" /></svg>";

        private const string PasteIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><defs><mask id=\"scPasteFront\" maskUnits=\"userSpaceOnUse\"><rect x=\"-8\" y=\"-8\" width=\"50\" height=\"50\" fill=\"black\"/><path d=\"M15.844,11.559021 L15.844,15.695984 C15.844,15.695984 15.764998,18.413025 12.761999,18.177002 L9.253997,18.194031 9.253997,29.643982 C9.253997,29.908997 9.4619972,30.117004 9.7219984,30.117004 L22.904995,30.117004 C23.163998,30.117004 23.371998,29.90802 23.371998,29.643982 L23.374996,29.643982 23.374996,12.026978 C23.374996,11.768982 23.166996,11.559021 22.906994,11.559021 z\" fill=\"white\" stroke=\"white\" stroke-width=\"3.8\" stroke-linejoin=\"round\"/><path d=\"M15.6,9.2 L11.6,12.6 L8.4,16.7 L14.2,16.7 L14.8,13.8 Z\" fill=\"white\"/></mask></defs><rect x=\"0\" y=\"0\" width=\"21.7\" height=\"27.08\" rx=\"2.15\" fill=\"#383434\"/><rect x=\"1.9\" y=\"1.9\" width=\"17.9\" height=\"23.28\" rx=\"1.1\" fill=\"#8B5A2B\"/><rect x=\"6.7\" y=\"-1.05\" width=\"8.3\" height=\"4.85\" rx=\"0.75\" fill=\"#383434\"/><rect x=\"7.4\" y=\"-0.4\" width=\"6.9\" height=\"3.55\" rx=\"0.45\" fill=\"#C8C8C8\"/><rect x=\"9.75\" y=\"0.4\" width=\"2.2\" height=\"1.85\" rx=\"0.28\" fill=\"#383434\"/><g mask=\"url(#scPasteFront)\"><path fill=\"#FFFFFF\" d=\"M10.499459,0.84199134 C9.0701724,2.2346294 7.3978146,3.3773586 5.9020563,4.6861472 4.2924284,6.0945716 3.2554752,8.055304 1.66829,9.54329 0.85005834,10.310382 0.90618966,11.334458 0.70725108,12.478355 0.47168089,13.832884 0.78517316,15.241141 0.78517316,16.634199 0.78517316,18.070567 0.81393675,19.478448 0.91504329,20.893939 0.97917793,21.791824 1.0751236,22.707328 1.2527056,23.595238 1.4876321,24.76987 1.2138578,25.203665 2.655303,25.647186 3.6095868,25.940812 4.6701591,25.595238 5.66829,25.595238 6.4587971,25.595238 6.7686754,25.678033 7.5643939,25.958874 7.9296808,26.087799 8.2916667,25.957234 8.2916667,26.530303 8.2916667,27.121477 8.2831894,27.877256 8.4475108,28.452381 8.6534919,29.173315 8.2674873,29.804825 8.8630952,30.400433 9.647582,31.18492 10.355728,31.179654 11.590368,31.179654 12.716494,31.179654 13.854705,31.313596 14.966991,31.101732 16.585855,30.793377 18.2759,30.146723 19.954004,30.426407 20.796984,30.566904 21.539684,30.695333 22.395563,30.634199 23.018847,30.589679 23.28228,30.633281 23.746212,30.036797 24.324858,29.292823 24.291667,28.811961 24.291667,27.751082 24.291667,26.379081 24.499459,25.021353 24.499459,23.67316 24.499459,21.045321 24.32745,18.440219 24.109848,15.829004 24.025737,14.819668 23.92803,13.773433 23.92803,12.764069 23.92803,12.34555 23.87612,11.959177 23.824134,11.54329 23.718841,10.700947 24.280283,10.849701 22.941017,10.738095 22.475499,10.699302 21.93221,10.536402 21.512446,10.296537 20.741123,9.8557807 20.580547,9.3671558 20.473485,8.2965368 20.274776,6.3094495 20.210737,4.2834175 20.0579,2.2965368 19.963957,1.0752719 20.319497,1.0757576 18.187771,1.0757576 16.904532,1.0757576 15.65227,0.89393939 14.369589,0.89393939 13.085768,0.89393939 11.790121,0.84199134 10.499459,0.84199134 z\"/><path fill=\"#383434\" d=\"M15.844,11.559021 L15.844,15.695984 C15.844,15.695984 15.764998,18.413025 12.761999,18.177002 L9.253997,18.194031 9.253997,29.643982 C9.253997,29.908997 9.4619972,30.117004 9.7219984,30.117004 L22.904995,30.117004 C23.163998,30.117004 23.371998,29.90802 23.371998,29.643982 L23.374996,29.643982 23.374996,12.026978 C23.374996,11.768982 23.166996,11.559021 22.906994,11.559021 z M10.267996,2.28302 L10.267996,7.3029785 C10.267996,7.3029785 10.176001,10.598999 6.5360023,10.315002 L2.2779993,10.333008 2.2779993,24.223022 C2.2779995,24.536987 2.5360028,24.79303 2.8560022,24.79303 L7.368003,24.79303 7.368003,17.700012 13.235998,11.47998 13.251997,11.47998 14.971998,9.6740112 19.405996,9.6740112 19.405996,2.8499756 C19.405996,2.5369873 19.151999,2.28302 18.835997,2.28302 z M9.2209999,0 L18.837996,0 C19.706138,0 20.484083,0.38710905 21.008317,0.99748696 21.436973,1.4965802 21.695997,2.1449507 21.695997,2.8530273 L21.695997,9.677002 22.902996,9.677002 22.905995,9.6749878 C24.202999,9.6749878 25.258999,10.728027 25.258999,12.028015 L25.258999,29.643982 C25.258999,30.945984 24.202999,32 22.905995,32 L9.7229978,32 C8.4230033,32 7.3690025,30.944031 7.3690025,29.643982 L7.3690025,27.078003 2.8570017,27.078003 C1.2770001,27.078003 -1.3611906E-07,25.798035 1.4210855E-14,24.221985 L1.4210855E-14,9.7319946 7.1129981,2.1940308 7.140998,2.1940308 z\"/></g></svg>";

        private const string ToolsIcon = "<path fill=\"currentColor\" d=\"M7.275,0 L12.45,1.2 8.325,4.8 12.825,9.825 15.45,7.2 15.375,7.05 C15.225,6.675 15.15,6.225 15.15,5.775 15.15,3.375 17.1,1.425 19.5,1.425 19.95,1.425 20.325,1.5 20.7,1.575 L18,2.925 18.45,6.675 22.125,7.275 23.55,4.575 C23.925,4.875 24,5.25 24,5.7 24,8.1 22.05,10.05 19.65,10.05 18.975,10.05 18.3,9.9 17.775,9.6 L17.7,9.525 15,12.2249 21.3,19.2749 22.95,21.0749 C23.55,21.7499 23.55,22.7999 22.8,23.4749 22.125,24.0749 21.075,24.0749 20.4,23.3249 L19.875,22.7249 19.725,22.5749 18.225,20.9249 C18.15,20.8499 18.15,20.8499 18.15,20.7749 L12.525,14.5499 9.225,17.7749 9.3,17.9249 C9.45,18.3749 9.6,18.8999 9.6,19.4249 9.6,21.8249 7.65,23.7749 5.25,23.7749 4.8,23.7749 4.425,23.6999 4.05,23.6249 L6.75,22.2749 6.3,18.5249 2.475,17.9999 1.05,20.6999 C0.9,20.3249 0.9,19.8749 0.9,19.4249 0.9,17.025 2.85,15.075 5.25,15.075 5.85,15.075 6.45,15.2249 6.975,15.45 L7.05,15.525 10.425,12.2249 5.925,7.125 3,9.675 0,6.45 z\" />";

        private const string MoveUpIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M16.261993,0L16.359985,0.065002445 16.454987,0 16.48999,0.15399169 32,11.294986 32,19.745 16.359985,8.5149861 0,19.745 0,11.294986 16.22699,0.15399169z\" /></svg>";

        private const string MoveDownIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" transform=\"translate(0,19.745) scale(1,-1)\" d=\"M16.261993,0L16.359985,0.065002445 16.454987,0 16.48999,0.15399169 32,11.294986 32,19.745 16.359985,8.5149861 0,19.745 0,11.294986 16.22699,0.15399169z\" /></svg>";

        private const string ClearIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M7.1999998,0L16,8.7999997 24.799999,0 32,7.1999998 23.2,16 32,24.799999 24.799999,32 16,23.2 7.1999998,32 0,24.799999 8.7999997,16 0,7.1999998z\" /></svg>";

        /// <summary>
        /// This is the two-way binding pair with the parent. Each handler that changes the
        /// selection assigns a new or received set here and then invokes SelectedItemsChanged, so
        /// the parent and this component hold the same instance. The default empty set means
        /// commands can test Count without a null check.
        /// </summary>
        [Parameter] public HashSet<IBidItem> SelectedItems { get; set; } = new();
        [Parameter] public EventCallback<HashSet<IBidItem>> SelectedItemsChanged { get; set; }
        /// <summary>
        /// This list is filled once by OnParametersSetAsync and passed to the quick-scope editor as
        /// its Snippets. It stays empty until the load finishes, and also when the load fails.
        /// </summary>
        private List<scopeSnippet> _scopeSnippets = new();
        /// <summary>
        /// This flag makes the snippet load run once per component instance, even though
        /// OnParametersSetAsync runs again every time the parent passes new parameters.
        /// </summary>
        private bool _snippetsLoaded;

        /// <summary>
        /// VM is cascaded from an ancestor and marked required. Every handler and the render tree
        /// read it directly without a null check, so the component only works inside a cascade that
        /// supplies a BidsViewModel.
        /// </summary>
        [CascadingParameter] public required BidsViewModel VM { get; set; }

        /// <summary>
        /// This is recomputed on each access, so the grid always shows the children of whatever
        /// VM.CurrentItem is at render time. It yields an empty sequence when the current item is
        /// not an IBidItemVM or has no children list, and any child that is not an IBidItem is
        /// dropped.
        /// </summary>
        private IEnumerable<IBidItem> TakeoffItems =>
            (VM.CurrentItem as IBidItemVM)?.children?.OfType<IBidItem>() ?? Enumerable.Empty<IBidItem>();

        /// <summary>
        /// The snippet list only has to be loaded once, but it needs VM, which is a cascading
        /// parameter and is only available once parameters are set. That is why the load is placed
        /// in this method behind the _snippetsLoaded flag.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (_snippetsLoaded)
                return;
            // The flag is set before the first await. If the parent re-renders while the service
            // call is still pending, a second invocation returns early instead of starting another
            // load. Because of this, a failed load is not retried for the life of the component.
            _snippetsLoaded = true;
            try
            {
                var snippets = await VM.Locator.Current.Resolve<ScopeSnippetService>().GetScopeSnippets();
                // Only snippets that match for scope text (not exclusions-only) are kept. A null
                // result from the service becomes an empty list, so _scopeSnippets is never null
                // when it reaches the editor.
                _scopeSnippets = snippets?.Where(s => BidScopeMarkdown.MatchesSnippet(s, forScope: true, forExclusions: false)).ToList()
                                 ?? new List<scopeSnippet>();
            }
            catch
            {
                // Any exception from resolving the service or fetching the snippets leaves an
                // empty list. The quick-scope editor still renders, just with no snippets to
                // offer.
                _scopeSnippets = new();
            }
        }

        /// <summary>
        /// The tree is built by hand, so each sequence number is a fixed literal tied to one source
        /// position. Blazor's diff matches frames across renders by these numbers, so when a frame
        /// is added, the numbers after it must keep rising, and they must never be computed at run
        /// time.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The keyboard listener is rendered first, outside the toolbar div, and it routes key
            // presses to OnKeyDown.
            builder.OpenComponent<TKeyboard>(0);
            builder.AddComponentParameter(1, "KeyDown", EventCallback.Factory.Create<TKeyboardArgs>(this, OnKeyDown));
            builder.CloseComponent();

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "bh-toolbar");

            builder.OpenComponent<MudIconButton>(4);
            builder.AddComponentParameter(5, "Icon", BackIcon);
            // Inline lambdas are wrapped in EventCallback.Factory.Create with this as the
            // receiver. After VM changes, Blazor then re-renders this component, so the grid and
            // toolbar reflect the new state.
            builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { VM.GoBack(); }));
            builder.AddComponentParameter(7, "Title", "Back");
            builder.CloseComponent();

            builder.OpenComponent<MudIconButton>(8);
            builder.AddComponentParameter(9, "Icon", UpIcon);
            builder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { VM.GoUp(); }));
            builder.AddComponentParameter(11, "Title", "Up");
            builder.CloseComponent();

            builder.OpenComponent<MudIconButton>(12);
            builder.AddComponentParameter(13, "Icon", AddIcon);
            builder.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { VM.CreateItem(); }));
            // The Add button's title is taken from VM on each render, so its tooltip follows the
            // current item instead of being a fixed label.
            builder.AddComponentParameter(15, "Title", VM.CurrentItemToolTip);
            builder.CloseComponent();

            builder.OpenComponent<MudMenu>(16);
            builder.AddComponentParameter(17, "Icon", AddOtherIcon);
            builder.AddComponentParameter(18, "Title", "Add Other");
            builder.AddComponentParameter(19, "Dense", true);
            // The Add Other menu is disabled whenever VM reports that no ancillary part can be
            // added.
            builder.AddComponentParameter(20, "Disabled", !VM.CanAddAncillary);
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(menu =>
            {
                // A null AncillaryMenus renders an empty menu. Separator entries become dividers,
                // and every other entry becomes an item that creates the part by its name.
                foreach (var menuName in VM.AncillaryMenus ?? Enumerable.Empty<MenuName>())
                {
                    if (menuName.IsSeparator)
                    {
                        menu.OpenComponent<MudDivider>(22);
                        menu.CloseComponent();
                    }
                    else
                    {
                        // The name is copied into a local so that each menu item's click lambda
                        // captures its own entry's name when it later calls CreateAncillaryPart.
                        var name = menuName.Name;
                        menu.OpenComponent<MudMenuItem>(23);
                        menu.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { VM.CreateAncillaryPart(name); }));
                        menu.AddAttribute(25, "ChildContent", (RenderFragment)(content => content.AddContent(26, name)));
                        menu.CloseComponent();
                    }
                }
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudIconButton>(27);
            builder.AddComponentParameter(28, "Icon", DeleteIcon);
            // The remaining toolbar commands are bound to method groups below. Those return Task
            // or void, and the callback awaits them before re-rendering.
            builder.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteSelection));
            builder.AddComponentParameter(30, "Title", "Delete");
            builder.CloseComponent();

            builder.AddMarkupContent(31, "<span class=\"bh-sep\"></span>");

            builder.OpenComponent<MudMenu>(32);
            builder.AddComponentParameter(33, "Icon", CopyIcon);
            builder.AddComponentParameter(34, "Title", "Copy");
            builder.AddComponentParameter(35, "Dense", true);
            builder.AddAttribute(36, "ChildContent", (RenderFragment)(menu =>
            {
                // The copy-current item is shown only when VM reports Visibility.Visible, and its
                // label is whatever VM.CopyText holds. The Copy Selection item after it is always
                // present.
                if (VM.CopyCurrentVisibility == System.Windows.Visibility.Visible)
                {
                    menu.OpenComponent<MudMenuItem>(37);
                    menu.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { VM.CopyCurrent(); }));
                    menu.AddAttribute(39, "ChildContent", (RenderFragment)(content => content.AddContent(40, VM.CopyText)));
                    menu.CloseComponent();
                }
                menu.OpenComponent<MudMenuItem>(41);
                menu.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopySelection));
                menu.AddAttribute(43, "ChildContent", (RenderFragment)(content => content.AddContent(44, "Copy Selection")));
                menu.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudIconButton>(45);
            builder.AddComponentParameter(46, "Icon", CutIcon);
            builder.AddComponentParameter(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CutSelection));
            builder.AddComponentParameter(48, "Title", "Cut");
            builder.CloseComponent();

            builder.OpenComponent<MudIconButton>(49);
            builder.AddComponentParameter(50, "Icon", PasteIcon);
            builder.AddComponentParameter(51, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PasteSelection));
            builder.AddComponentParameter(52, "Title", "Paste");
            builder.CloseComponent();

            builder.OpenComponent<MudMenu>(53);
            builder.AddComponentParameter(54, "Icon", ToolsIcon);
            builder.AddComponentParameter(55, "Title", "Tools");
            builder.AddComponentParameter(56, "Dense", true);
            builder.AddAttribute(57, "ChildContent", (RenderFragment)(menu =>
            {
                menu.OpenComponent<MudMenuItem>(58);
                menu.AddComponentParameter(59, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, MergeSelection));
                menu.AddAttribute(60, "ChildContent", (RenderFragment)(content => content.AddContent(61, "Merge Into Group")));
                menu.CloseComponent();

                menu.OpenComponent<MudMenuItem>(62);
                // Paste Link calls VM directly with no argument, unlike the other Tools entries,
                // which are built from the selection.
                menu.AddComponentParameter(63, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { VM.PasteLink(); }));
                menu.AddAttribute(64, "ChildContent", (RenderFragment)(content => content.AddContent(65, "Paste Link")));
                menu.CloseComponent();

                menu.OpenComponent<MudMenuItem>(66);
                menu.AddComponentParameter(67, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExplodeLink));
                menu.AddAttribute(68, "ChildContent", (RenderFragment)(content => content.AddContent(69, "Explode Link")));
                menu.CloseComponent();

                menu.OpenComponent<MudMenuItem>(70);
                menu.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowInfo));
                menu.AddAttribute(72, "ChildContent", (RenderFragment)(content => content.AddContent(73, "Info")));
                menu.CloseComponent();

                menu.OpenComponent<MudMenuItem>(74);
                menu.AddComponentParameter(75, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshAncillary));
                menu.AddAttribute(76, "ChildContent", (RenderFragment)(content => content.AddContent(77, "Refresh Ancillary")));
                menu.CloseComponent();

                menu.OpenComponent<MudMenuItem>(78);
                menu.AddComponentParameter(79, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { VM.FixBidIds(); }));
                menu.AddAttribute(80, "ChildContent", (RenderFragment)(content => content.AddContent(81, "Fix Bid Id")));
                menu.CloseComponent();
            }));
            builder.CloseComponent();

            // Move Up and Move Down act on one selected item; see MovePrevious and MoveNext.
            builder.OpenComponent<MudIconButton>(82);
            builder.AddComponentParameter(83, "Icon", MoveUpIcon);
            builder.AddComponentParameter(84, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, MovePrevious));
            builder.AddComponentParameter(85, "Title", "Move Up");
            builder.CloseComponent();

            builder.OpenComponent<MudIconButton>(86);
            builder.AddComponentParameter(87, "Icon", MoveDownIcon);
            builder.AddComponentParameter(88, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveNext));
            builder.AddComponentParameter(89, "Title", "Move Down");
            builder.CloseComponent();

            builder.OpenComponent<MudIconButton>(90);
            builder.AddComponentParameter(91, "Icon", ClearIcon);
            builder.AddComponentParameter(92, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSelection));
            builder.AddComponentParameter(93, "Title", "Clear Selection");
            builder.CloseComponent();

            builder.CloseElement();

            // The current-item fields editor and the grid both report edits to OnGridEdited, so an
            // edit in either place triggers the same bid recalculation.
            builder.OpenComponent<BidCurrentItemFields>(94);
            builder.AddComponentParameter(95, "OnEdited", EventCallback.Factory.Create(this, OnGridEdited));
            builder.CloseComponent();

            // The quick-scope editor renders only when BidScopeMarkdown allows it for the current
            // item and that item is an IJobScope. The pattern variable scope is captured by the
            // change lambdas below, so edits are written back to the item that was shown.
            if (BidScopeMarkdown.ShowQuickScope(VM.CurrentItem) && VM.CurrentItem is IJobScope scope)
            {
                builder.OpenElement(96, "div");
                builder.AddAttribute(97, "class", "bh-quickscope");
                builder.OpenComponent<ScopeMarkdownEditor>(98);
                builder.AddComponentParameter(99, "Header", "Scope");
                // A null Scope is shown as an empty string, so the editor always receives non-null
                // markup.
                builder.AddComponentParameter(100, "Markup", ((ITextScope)scope).Scope ?? string.Empty);
                builder.AddComponentParameter(101, "MarkupChanged", EventCallback.Factory.Create<string>(this, v => OnQuickScope(scope, v)));
                // While AutoCombineScope is on, the editor is read-only and shows its search, and
                // the AutoCombine toggle reflects the same flag. Turning the toggle off through
                // OnQuickAuto makes the text editable on the next render.
                builder.AddComponentParameter(102, "IsReadOnly", scope.AutoCombineScope);
                builder.AddComponentParameter(103, "ShowToolbar", false);
                builder.AddComponentParameter(104, "ShowLeftBar", true);
                builder.AddComponentParameter(105, "AutoCombine", scope.AutoCombineScope);
                builder.AddComponentParameter(106, "AutoCombineChanged", EventCallback.Factory.Create<bool>(this, v => OnQuickAuto(scope, v)));
                builder.AddComponentParameter(107, "ShowSearch", scope.AutoCombineScope);
                builder.AddComponentParameter(108, "ForExclusions", false);
                // The list is passed as IEnumerable<scopeSnippet> so that the argument's type
                // matches the editor's Snippets parameter.
                builder.AddComponentParameter(109, "Snippets", (IEnumerable<scopeSnippet>)_scopeSnippets);
                builder.AddComponentParameter(110, "SearchRequested", EventCallback.Factory.Create<ScopeMarkdownSearch>(this, OnSearch));
                // The key follows the scope's id. For example, an item with Id "A12" gets
                // "quick-A12", while an item without IHaveId or with an empty Id gets
                // "quick-scope", so different scopes give the editor different keys.
                builder.AddComponentParameter(111, "EditorKey", "quick-" + scopeKey(scope));
                builder.AddComponentParameter(112, "Style", "min-height: 90px; height: 110px; width: 100%;");
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.AddMarkupContent(113, "<div class=\"bh-splitter\"></div>");

            // The takeoff grid gets its rows from TakeoffItems. It is editable only when
            // VM.MaySave is true, and it receives the shared selection set along with callbacks
            // for selection, opening and editing.
            builder.OpenComponent<BidTakeoffGrid>(114);
            builder.AddComponentParameter(115, "Items", TakeoffItems);
            builder.AddComponentParameter(116, "CanEdit", VM.MaySave);
            // CurrentItem is boxed to object here to match the type of the grid's CurrentItem
            // parameter.
            builder.AddComponentParameter(117, "CurrentItem", (object)VM.CurrentItem);
            builder.AddComponentParameter(118, "SelectedItems", SelectedItems);
            builder.AddComponentParameter(119, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<IBidItem>>(this, OnGridSelectionChanged));
            builder.AddComponentParameter(120, "ItemOpened", EventCallback.Factory.Create<IBidItem>(this, OpenItem));
            builder.AddComponentParameter(121, "ItemEdited", EventCallback.Factory.Create(this, OnGridEdited));
            builder.CloseComponent();
        }

        /// <summary>
        /// The grid's set is stored here first, so the next render of this component passes it back
        /// unchanged. The parent is then notified through the binding callback, whose task is
        /// returned for the event system to await.
        /// </summary>
        private Task OnGridSelectionChanged(HashSet<IBidItem> selected)
        {
            SelectedItems = selected;
            return SelectedItemsChanged.InvokeAsync(selected);
        }

        /// <summary>
        /// Opening a row drills into it. Only items that are also IDocumentVM can become the
        /// current item, and any other item is ignored.
        /// </summary>
        private async Task OpenItem(IBidItem item)
        {
            if (item is not IDocumentVM doc)
                return;
            VM.CurrentItem = doc;
            // A fresh empty set replaces the selection, because the old selection belonged to the
            // previous item's children, which the grid no longer shows. The parent is told about
            // the new instance.
            SelectedItems = new();
            await SelectedItemsChanged.InvokeAsync(SelectedItems);
        }

        /// <summary>
        /// Any edit in the fields editor or the grid triggers a full recalculation of the current
        /// bid. The work is synchronous, so an already-completed task is returned.
        /// </summary>
        private Task OnGridEdited()
        {
            VM.RecalcCurrentBid();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The editor's markup is written through the ITextScope view of the scope, which is the
        /// same property the render reads. Scopes are then recalculated with the fast path.
        /// </summary>
        private Task OnQuickScope(IJobScope scope, string value)
        {
            ((ITextScope)scope).Scope = value;
            VM.FastRecalculateScopes();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Switching auto-combine stores the flag on the scope and recalculates. The read-only,
        /// search and toggle state of the editor follow the flag on the next render.
        /// </summary>
        private Task OnQuickAuto(IJobScope scope, bool value)
        {
            scope.AutoCombineScope = value;
            VM.FastRecalculateScopes();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The search request is passed to VM as its three fields, which are the text, the
        /// exclusions flag and the count.
        /// </summary>
        private void OnSearch(ScopeMarkdownSearch search)
        {
            VM.SearchSelection(search.Text, search.ForExclusions, search.Count);
        }

        /// <summary>
        /// A non-empty Id is used as the key. A null Id, an empty Id, or a scope without IHaveId
        /// all fall back to the literal "scope".
        /// </summary>
        private static string scopeKey(IJobScope scope) =>
            (scope as IHaveId)?.Id is { Length: > 0 } id ? id : "scope";

        /// <summary>
        /// Only Ctrl combinations are handled here; every other key returns at once. Ctrl+N creates
        /// an item. Ctrl+ArrowUp moves the selected item up and is matched on either key or code.
        /// No other Ctrl combination has an effect.
        /// </summary>
        private Task OnKeyDown(TKeyboardArgs args)
        {
            if (!args.ctrlKey)
                return Task.CompletedTask;
            if (string.Equals(args.key, "n", StringComparison.OrdinalIgnoreCase))
                VM.CreateItem();
            else if (string.Equals(args.key, "ArrowUp", StringComparison.OrdinalIgnoreCase)
                     || string.Equals(args.code, "ArrowUp", StringComparison.OrdinalIgnoreCase))
                MovePrevious();
            return Task.CompletedTask;
        }

        /// <summary>
        /// With no selection this does nothing, and the current item is never deleted from here.
        /// Otherwise VM receives a new List&lt;object&gt; built from the set.
        /// </summary>
        private void DeleteSelection()
        {
            if (SelectedItems.Count == 0)
                return;
            VM.DeleteSelection(SelectedItems.Cast<object>().ToList());
        }

        /// <summary>
        /// Copy uses only the selection. With nothing selected it returns without calling VM, and
        /// copying the current item itself is left to the Copy menu's copy-current entry.
        /// </summary>
        private void CopySelection()
        {
            var copied = SelectionOrCurrent();
            if (copied.Count == 0)
                return;
            VM.CopySelection(copied);
        }

        /// <summary>
        /// Cut differs from copy in one step. When nothing is selected, the current item is cut
        /// instead, as long as it is an IBidItem and BidPastePlanner.CanCut allows it. If neither
        /// case applies, VM is not called.
        /// </summary>
        private void CutSelection()
        {
            var cutItems = SelectionOrCurrent();
            if (cutItems.Count == 0 && VM.CurrentItem is IBidItem item && BidPastePlanner.CanCut(item))
                cutItems.Add(item);
            if (cutItems.Count == 0)
                return;
            VM.CutSelection(cutItems);
        }

        /// <summary>
        /// This returns a new list holding the selected items, or an empty list when the selection
        /// is empty. It never adds VM.CurrentItem, and callers that want that fallback add it
        /// themselves, as CutSelection does.
        /// </summary>
        private List<object> SelectionOrCurrent()
        {
            if (SelectedItems.Count > 0)
                return SelectedItems.Cast<object>().ToList();
            return new List<object>();
        }

        /// <summary>
        /// The VM's task is returned as is. The click callback awaits it, so the re-render happens
        /// after the paste finishes.
        /// </summary>
        private Task PasteSelection() => VM.PasteSelection();

        /// <summary>
        /// Only the selected items that are IMaterial are refreshed. When the selection holds none
        /// of them, even if it holds other kinds of items, the current item is used instead if it
        /// is an IMaterial. materialEX.SetIsAncillary runs once on each chosen item.
        /// </summary>
        private void RefreshAncillary()
        {
            var ancillary = SelectedItems.OfType<IMaterial>().ToList();
            if (ancillary.Count == 0 && VM.CurrentItem is IMaterial materialItem)
                ancillary.Add(materialItem);
            foreach (var item in ancillary)
                materialEX.SetIsAncillary(item);
        }

        /// <summary>
        /// Merging needs at least one selected item. With an empty selection nothing is sent to VM.
        /// </summary>
        private void MergeSelection()
        {
            if (SelectedItems.Count == 0)
                return;
            VM.MergeSelection(SelectedItems.Cast<object>().ToList());
        }

        /// <summary>
        /// Unlike delete and merge, this has no empty check. It always passes the selection as a
        /// list, possibly an empty one, and returns VM's task so the callback can await it.
        /// </summary>
        private Task ExplodeLink()
        {
            return VM.ExplodeLink(SelectedItems.Cast<object>().ToList());
        }

        /// <summary>
        /// Info shows one item. It uses whichever selected item the set yields first, or the
        /// current item when the selection is empty and that item is an IBidItem. If neither
        /// exists, nothing is shown.
        /// </summary>
        private void ShowInfo()
        {
            // The as operator binds tighter than ??, so this reads FirstOrDefault() ??
            // (VM.CurrentItem as IBidItem).
            var item = SelectedItems.FirstOrDefault() ?? VM.CurrentItem as IBidItem;
            if (item != null)
                VM.ShowInfo(item);
        }

        /// <summary>
        /// This moves a single item, the first selected IBidItemVM in the set's enumeration order.
        /// Selected items of other types are skipped, and if none qualifies the call does nothing.
        /// It is also the target of the Ctrl+ArrowUp shortcut.
        /// </summary>
        private void MovePrevious()
        {
            var item = SelectedItems.OfType<IBidItemVM>().FirstOrDefault();
            if (item != null)
                VM.MovePartPrevious(item);
        }

        /// <summary>
        /// This mirrors MovePrevious for the opposite direction. It takes the first selected
        /// IBidItemVM, or does nothing if there is none.
        /// </summary>
        private void MoveNext()
        {
            var item = SelectedItems.OfType<IBidItemVM>().FirstOrDefault();
            if (item != null)
                VM.MovePartNext(item);
        }

        /// <summary>
        /// A new empty set is assigned rather than clearing the old one, so any set the grid or
        /// parent still holds is not changed. The parent is then told about the new instance.
        /// </summary>
        private async Task ClearSelection()
        {
            SelectedItems = new();
            await SelectedItemsChanged.InvokeAsync(SelectedItems);
        }
    }
}
