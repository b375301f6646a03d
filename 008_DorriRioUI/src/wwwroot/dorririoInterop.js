// Browser files for BlazorBrowserService: open a URL, download or open bytes, pick a file, read a
// file from the clipboard. Bytes travel as base64.
const toBlob = (base64, contentType) => {
    const bytes = Uint8Array.from(atob(base64), c => c.charCodeAt(0));
    return new Blob([bytes], { type: contentType });
};

const toBase64 = blob => new Promise((resolve, reject) => {
    const reader = new FileReader();
    reader.onload = () => resolve(String(reader.result).split(",", 2)[1] ?? "");
    reader.onerror = () => reject(reader.error);
    reader.readAsDataURL(blob);
});

const save = (fileName, blob) => {
    const url = URL.createObjectURL(blob);
    const link = document.createElement("a");
    link.href = url;
    link.download = fileName;
    document.body.appendChild(link);
    link.click();
    link.remove();
    setTimeout(() => URL.revokeObjectURL(url), 60000);
};

export function openUrl(url) {
    window.open(url, "_blank", "noopener");
}

export function downloadBase64(fileName, base64, contentType) {
    save(fileName, toBlob(base64, contentType));
}

export function downloadBytes(fileName, base64, contentType) {
    save(fileName, toBlob(base64, contentType));
}

export function openPdfBytes(base64, fileName) {
    const url = URL.createObjectURL(new File([toBlob(base64, "application/pdf")], fileName, { type: "application/pdf" }));
    if (!window.open(url, "_blank")) save(fileName, toBlob(base64, "application/pdf"));
    setTimeout(() => URL.revokeObjectURL(url), 60000);
}

// The chosen file as { name, type, base64 }, or null when the picker is closed without one.
export function pickFile(accept) {
    return new Promise(resolve => {
        const input = document.createElement("input");
        input.type = "file";
        input.accept = accept;
        input.onchange = async () => {
            const file = input.files && input.files[0];
            resolve(file ? { name: file.name, type: file.type, base64: await toBase64(file) } : null);
        };
        input.oncancel = () => resolve(null);
        input.click();
    });
}

// The first file or image on the clipboard as { name, type, base64 }, or null when there is none.
export async function pasteClipboard() {
    const file = await readClipboardFile();
    return file ? { name: file.name, type: file.contentType, base64: file.base64 } : null;
}

// The first file or image on the clipboard as { name, contentType, base64 }, or null.
export async function readClipboardFile() {
    if (!navigator.clipboard || !navigator.clipboard.read) return null;
    for (const item of await navigator.clipboard.read()) {
        const type = item.types.find(t => !t.startsWith("text/"));
        if (!type) continue;
        const blob = await item.getType(type);
        const extension = type.split("/")[1] || "bin";
        return { name: `clipboard.${extension}`, contentType: type, base64: await toBase64(blob) };
    }
    return null;
}
