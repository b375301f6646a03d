// Quick Search rows take Enter and Space themselves: the browser's own action for these keys
// (scrolling the page, submitting) is stopped while the home page is shown.
const onKey = e => {
    if ((e.key === "Enter" || e.key === " ") && e.target instanceof Element && e.target.closest(".qs-row")) {
        e.preventDefault();
    }
};

export function install() {
    document.addEventListener("keydown", onKey);
}

export function uninstall() {
    document.removeEventListener("keydown", onKey);
}
