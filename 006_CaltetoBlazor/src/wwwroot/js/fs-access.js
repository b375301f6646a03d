// File System Access helpers for the FileSystemAccess page; folder handles are kept in IndexedDB.
function openStore(mode) {
    return new Promise((resolve, reject) => {
        const req = indexedDB.open("calteto-fs-access", 1);
        req.onupgradeneeded = () => req.result.createObjectStore("handles");
        req.onsuccess = () => resolve(req.result.transaction("handles", mode).objectStore("handles"));
        req.onerror = () => reject(req.error);
    });
}

function request(req) {
    return new Promise((resolve, reject) => {
        req.onsuccess = () => resolve(req.result);
        req.onerror = () => reject(req.error);
    });
}

export async function getDirectoryHandle(key) {
    return (await request((await openStore("readonly")).get(key))) ?? null;
}

export async function saveDirectoryHandle(key, handle) {
    await request((await openStore("readwrite")).put(handle, key));
}

export async function verifyPermission(handle) {
    const options = { mode: "read" };
    if (await handle.queryPermission(options) === "granted") return true;
    try {
        return await handle.requestPermission(options) === "granted";
    } catch {
        return false; // asking needs a user gesture
    }
}

export function pickDirectory() {
    return window.showDirectoryPicker();
}

export async function listFiles(handle) {
    const entries = [];
    for await (const entry of handle.values()) {
        entries.push({ name: entry.name, kind: entry.kind, handle: DotNet.createJSObjectReference(entry) });
    }
    return entries;
}
