// DOM helpers that CaltetoJsInterop calls through the object getCaltetoFunctions returns.
const functions = {
    // The width a cell's content wants: the widest child (or the element itself) plus padding and border.
    desiredElementWidth(e) {
        if (!e) return 0;
        let w = e.children.length ? 0 : e.scrollWidth;
        for (const c of e.children) w = Math.max(w, c.scrollWidth);
        const s = getComputedStyle(e);
        const extra = ["paddingLeft", "paddingRight", "borderLeftWidth", "borderRightWidth"]
            .reduce((t, p) => t + (parseFloat(s[p]) || 0), 0);
        return Math.ceil(w + extra);
    },
    // Stretches the panel from its top edge to the bottom of the window.
    setFillPanelHeight(e) {
        if (!e) return;
        const top = e.getBoundingClientRect().top;
        e.style.height = Math.max(0, window.innerHeight - top) + "px";
    },
    makeBold(e) {
        if (e) e.style.fontWeight = "bold";
    },
    innerHTML(e) {
        return e ? e.innerHTML : "";
    },
    focusWithin(e) {
        return !!e && e.contains(document.activeElement);
    },
    focusWithinById(id) {
        const e = document.getElementById(id);
        return !!e && e.contains(document.activeElement);
    },
    focusWithinById2(id, id2) {
        return functions.focusWithinById(id) || functions.focusWithinById(id2);
    },
    select(e) {
        if (!e) return;
        e.focus();
        if (typeof e.select === "function") e.select();
    },
    focusChild(e) {
        if (!e) return;
        const c = e.querySelector("input, select, textarea, button, [tabindex]");
        (c || e).focus();
    },
    focusChildInput(e) {
        if (!e) return;
        const c = e.querySelector("input, select, textarea");
        (c || e).focus();
    },
    blur(e) {
        if (e) e.blur();
    }
};

export function getCaltetoFunctions() {
    return functions;
}
