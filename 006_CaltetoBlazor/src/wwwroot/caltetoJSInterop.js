// Window watchers that call back into .NET (CaltetoJsInterop.WindowResize, IJSKeyboardWatcher.KeyDown/KeyUp).
const keyArgs = e => ({ code: e.code, key: e.key, ctrlKey: e.ctrlKey, altKey: e.altKey, shiftKey: e.shiftKey });

const interop = {
    watchWindowResize(dotnet) {
        window.addEventListener("resize", () => dotnet.invokeMethodAsync("WindowResize"));
    },
    watchWindowKeyboard(dotnet) {
        window.addEventListener("keydown", e => dotnet.invokeMethodAsync("KeyDown", keyArgs(e)));
        window.addEventListener("keyup", e => dotnet.invokeMethodAsync("KeyUp", keyArgs(e)));
    }
};

export function getCaltetoInterop() {
    return interop;
}
