// Brings the recap's drill-down list into view when it opens.
export function scrollIntoView(element) {
    element?.scrollIntoView({ behavior: "smooth", block: "nearest" });
}
