// Global grid helpers the grids and dialogs call as dorririoDataGridEdit.*: commit the focused
// cell, selection keys, the row menu on right-click, reading rendered rows for export, and whether
// Escape belongs to a cell rather than its dialog. The host page loads it with a script tag.
(() => {
    const gridOf = id => document.querySelector(`[data-sc-grid-keys="${id}"]`);
    const keyHandlers = new Map();
    const menuHandlers = new Map();
    const rowKeyPrefix = "sylanex-rk-";

    const rowKey = row => {
        const name = Array.from(row?.classList ?? []).find(c => c.startsWith(rowKeyPrefix));
        return name ? parseInt(name.substring(rowKeyPrefix.length), 10) : null;
    };

    window.dorririoDataGridEdit = {
        // A change event on the focused input makes its binding take the typed value.
        commitFocusedEdit() {
            const el = document.activeElement;
            if (el && el.matches("input, textarea, select")) {
                el.dispatchEvent(new Event("change", { bubbles: true }));
            }
        },

        // Escape ends a cell edit or closes a dropdown before it may close the dialog.
        escapeShouldDeferDialog() {
            if (document.querySelector(".mud-popover-open")) return true;
            const el = document.activeElement;
            return !!(el && el.matches("input, textarea, select") && el.closest(".mud-table"));
        },

        // Escape clears the selection; Ctrl+A selects every shown row of a multi-select grid.
        bindSelectionKeys(id, reference) {
            const grid = gridOf(id);
            if (!grid || keyHandlers.has(id)) return;
            const onKey = e => {
                if (e.target.closest("input, textarea, select, [contenteditable]")) return;
                if (e.key === "Escape") {
                    reference.invokeMethodAsync("ClearSelectionFromKeys");
                } else if ((e.ctrlKey || e.metaKey) && e.key.toLowerCase() === "a" && grid.dataset.scMultiselect === "true") {
                    e.preventDefault();
                    reference.invokeMethodAsync("SelectAllShownFromKeys");
                }
            };
            grid.addEventListener("keydown", onKey);
            keyHandlers.set(id, { grid, onKey });
        },

        unbindSelectionKeys(id) {
            const handler = keyHandlers.get(id);
            if (!handler) return;
            handler.grid.removeEventListener("keydown", handler.onKey);
            keyHandlers.delete(id);
        },

        // A right-click on a keyed row opens the grid's own row menu there.
        bindRowMenu(id, reference) {
            const grid = gridOf(id);
            if (!grid || menuHandlers.has(id)) return;
            const onMenu = e => {
                const key = rowKey(e.target.closest("tr"));
                if (key === null) return;
                e.preventDefault();
                reference.invokeMethodAsync("OpenRowMenu", key, e.clientX, e.clientY);
            };
            grid.addEventListener("contextmenu", onMenu);
            menuHandlers.set(id, { grid, onMenu });
        },

        unbindRowMenu(id) {
            const handler = menuHandlers.get(id);
            if (!handler) return;
            handler.grid.removeEventListener("contextmenu", handler.onMenu);
            menuHandlers.delete(id);
        },

        // For each asked key the DOM holds: [key, text of each cell...].
        readGridRows(id, keys) {
            const grid = gridOf(id);
            if (!grid) return [];
            return keys
                .map(key => grid.querySelector(`tr.${rowKeyPrefix}${key}`))
                .filter(row => row)
                .map(row => [String(rowKey(row)), ...Array.from(row.cells, cell => cell.innerText.trim())]);
        },
    };
})();
