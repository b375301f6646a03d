/*
 * Tracks keyboard state reported by the browser: the constructor registers this object with the
 * interop module without awaiting it, after which the script calls KeyDown and KeyUp. Left and
 * right variants of Shift, Control and Alt are held separately and combined into the public Shift,
 * Control and Alt flags. Key-down events are forwarded to KeyPressed subscribers, and Dispose
 * releases that subject.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Microsoft.JSInterop;

namespace Calteto.Blazor
{
    public class JSKeyboardService : IJSKeyboardWatcher, IDisposable
    {
        private CaltetoJsInterop jsi;
        private Subject<TKeyboardArgs> _keypressed = new Subject<TKeyboardArgs>();

        public JSKeyboardService(CaltetoJsInterop interop)
        {
            this.jsi = interop;

            StartWatcher();
        }

        public IObservable<TKeyboardArgs> KeyPressed
        { 
            get => _keypressed;
        }

        /// <summary>
        /// Matches on the physical key code, so either side's modifier sets only its own flag.
        /// Flags are set before publishing, so a subscriber reading Shift during a ShiftLeft event
        /// already sees true.
        /// </summary>
        [JSInvokable]
        public void KeyDown(TKeyboardArgs args)
        {
            switch (args.code)
            {
                case "ShiftLeft":
                    LeftShift = true;
                    break;
                case "ShiftRight":
                    RightShift = true;
                    break;
                case "ControlLeft":
                    LeftControl = true;
                    break;
                case "ControlRight":
                    RightControl = true;
                    break;
                case "AltLeft":
                    LeftAlt = true;
                    break;
                case "AltRight":
                    RightAlt = true;
                    break;
            }
            _keypressed.OnNext(args);
        }

        public bool Shift
        {
            get => LeftShift || RightShift;
        }
        private bool LeftShift { get; set; }
        private bool RightShift { get; set; }

        private bool LeftControl { get; set; }
        private bool RightControl { get; set; }
        private bool LeftAlt { get; set; }
        private bool RightAlt { get; set; }

        public bool Control => LeftControl || RightControl;
        public bool Alt => LeftAlt || RightAlt;
        /// <summary>
        /// Clears only the matching side and publishes nothing; Shift stays true while the other
        /// shift key is still down.
        /// </summary>
        [JSInvokable]
        public void KeyUp(TKeyboardArgs args)
        {
            switch (args.code)
            {
                case "ShiftLeft":
                    LeftShift = false;
                    break;
                case "ShiftRight":
                    RightShift = false;
                    break;
                case "ControlLeft":
                    LeftControl = false;
                    break;
                case "ControlRight":
                    RightControl = false;
                    break;
                case "AltLeft":
                    LeftAlt = false;
                    break;
                case "AltRight":
                    RightAlt = false;
                    break;
            }
        }

        public async Task StartWatcher() => await jsi.StartWatcher(this);

        public void Dispose()
        {
            _keypressed?.Dispose(); 
        }
    }
}
