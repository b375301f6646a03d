// Per-tab grid state for DorririoDataGrid: the scroll position of a grid's rows and its focus.
// A grid is found by its element id; its rows scroll in MudBlazor's table container.
const scroller = id => {
    const grid = document.getElementById(id);
    return grid ? grid.querySelector(".mud-table-container") ?? grid : null;
};

export function readGridScroll(id) {
    return scroller(id)?.scrollTop ?? 0;
}

export function writeGridScroll(id, top) {
    const element = scroller(id);
    if (element) element.scrollTop = top;
}

export function focusGrid(id) {
    const grid = document.getElementById(id);
    if (grid && !grid.contains(document.activeElement)) grid.focus({ preventScroll: true });
}
