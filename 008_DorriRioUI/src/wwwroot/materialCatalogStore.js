// The material-type catalogue snapshot kept in IndexedDB (IndexedDbMaterialCatalogStore): one JSON
// string under one key.
const database = "dorririo";
const store = "materialCatalog";
const key = "catalog";

const open = () => new Promise((resolve, reject) => {
    const request = indexedDB.open(database, 1);
    request.onupgradeneeded = () => request.result.createObjectStore(store);
    request.onsuccess = () => resolve(request.result);
    request.onerror = () => reject(request.error);
});

const run = async (mode, action) => {
    const db = await open();
    try {
        return await new Promise((resolve, reject) => {
            const request = action(db.transaction(store, mode).objectStore(store));
            request.onsuccess = () => resolve(request.result);
            request.onerror = () => reject(request.error);
        });
    } finally {
        db.close();
    }
};

// The stored JSON, or null before the first write.
export async function readCatalog() {
    return (await run("readonly", s => s.get(key))) ?? null;
}

export async function writeCatalog(json) {
    await run("readwrite", s => s.put(json, key));
}
