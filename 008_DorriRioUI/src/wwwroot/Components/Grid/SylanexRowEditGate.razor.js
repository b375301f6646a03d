// Keys of a grid row in edit (SylanexRowEditGate) and the Tab hand-off of the grid's cell editors
// (SylanexGridInterop): Enter saves the row, Escape abandons it, Tab commits a dropdown cell and
// moves on.
const gates = new Map();
const tabs = new Map();
let lastRoot = null;

const focusable = "input:not([disabled]), textarea:not([disabled]), select:not([disabled]), button:not([disabled]), [tabindex]:not([tabindex='-1'])";

export function popoverOpen() {
    return document.querySelector(".mud-popover-open") !== null;
}

export function focusInside(root) {
    return !!root && root.contains(document.activeElement);
}

export function arm(root, reference) {
    if (!root || gates.has(root)) return;
    const onKey = e => {
        // An open dropdown owns Enter and Escape until it closes.
        if (popoverOpen()) return;
        if (e.key === "Enter" && !e.shiftKey && !(e.target instanceof HTMLTextAreaElement)) {
            e.preventDefault();
            reference.invokeMethodAsync("CommitFromRowAsync");
        } else if (e.key === "Escape") {
            e.preventDefault();
            e.stopPropagation();
            reference.invokeMethodAsync("CancelFromRowAsync");
        }
    };
    root.addEventListener("keydown", onKey);
    gates.set(root, onKey);
}

export function disarm(root) {
    const onKey = gates.get(root);
    if (!onKey) return;
    root.removeEventListener("keydown", onKey);
    gates.delete(root);
}

// Focuses the input of a named field of a cell (the element marked data-sylanex-<field>).
export function focusInput(root, field) {
    const host = root?.querySelector(`[data-sylanex-${field}]`);
    (host?.querySelector("input, textarea") ?? host)?.focus();
}

export function focusEditor(root) {
    root?.querySelector("input:not([disabled]), textarea:not([disabled]), select:not([disabled])")?.focus();
}

// Tab is caught on the document while focus is in the cell or in the dropdown it opened last, and
// handed to the cell, which commits and then calls commitDropdownTab.
export function bindSelectTab(root, reference) {
    if (!root || tabs.has(root)) return;
    const onFocus = () => { if (root.contains(document.activeElement)) lastRoot = root; };
    const onKey = e => {
        if (e.key !== "Tab") return;
        const active = document.activeElement;
        const inCell = root.contains(active);
        const inDropdown = lastRoot === root && active?.closest?.(".mud-popover-open");
        if (!inCell && !inDropdown) return;
        e.preventDefault();
        e.stopPropagation();
        reference.invokeMethodAsync("TabFromCaptureAsync", e.shiftKey);
    };
    document.addEventListener("focusin", onFocus, true);
    document.addEventListener("keydown", onKey, true);
    tabs.set(root, { onFocus, onKey });
}

export function unbindSelectTab(root) {
    const handlers = tabs.get(root);
    if (!handlers) return;
    document.removeEventListener("focusin", handlers.onFocus, true);
    document.removeEventListener("keydown", handlers.onKey, true);
    tabs.delete(root);
    if (lastRoot === root) lastRoot = null;
}

// Commits the cell, then moves focus to the next (or previous) focusable element after the cell.
export async function commitDropdownTab(root, backwards, reference) {
    const all = Array.from(document.querySelectorAll(focusable)).filter(el => !root.contains(el) && el.offsetParent !== null);
    const position = el => root.compareDocumentPosition(el);
    const target = backwards
        ? all.filter(el => position(el) & Node.DOCUMENT_POSITION_PRECEDING).pop()
        : all.find(el => position(el) & Node.DOCUMENT_POSITION_FOLLOWING);
    await reference.invokeMethodAsync("CommitTabAsync");
    target?.focus();
}
