/*
 * Keeps two shared, in-memory caches whose entries live for 30 minutes: one holds FileItem lists
 * looked up by name ignoring case, the other holds KeyIndexValue lists looked up by a key built
 * from a cabinet id and an index. The Add methods write entries and the Try methods read them
 * back. An expired entry is dropped only when a read finds it. Both lists are static, so every
 * caller in the process sees the same entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanteRex.Core.Models;
using LanteRex.MobileService.Shared.Response;

namespace LanteRex.Core.Helpers
{
    public class TemporaryCache
    {
        /// <summary>
        /// AddToCache removes any entry with the same name before adding, so adding alone never
        /// leaves two entries under one name.
        /// </summary>
        private static readonly IList<CachedCollections<FileItem>> Collection = new List<CachedCollections<FileItem>>();
        private static readonly IList<CachedKeyIndexValues> IndexValuesCollection = new List<CachedKeyIndexValues>();

        private static IList<FileItem> GetFromCache(string collectionName)
        {
            var collection = Collection.FirstOrDefault(c => c.Name.Equals(collectionName, StringComparison.InvariantCultureIgnoreCase));

            if (collection == null)
                return new List<FileItem>();

            // The check is inclusive, so an entry whose expiry equals the current time is still
            // returned. A stale entry is removed here, which is the only place file entries
            // expire.
            if (collection.CacheExpirationTime >= DateTime.Now)
                return collection.Collection;

            Collection.Remove(collection);

            return new List<FileItem>();
        }

        public static void AddToCache(string collectionName, List<FileItem> items)
        {
            // Null or blank names are ignored, so nothing is stored under them.
            if(string.IsNullOrWhiteSpace(collectionName))
                return;

            var existingItem = Collection.FirstOrDefault(c => c.Name.Equals(collectionName, StringComparison.InvariantCultureIgnoreCase));

            if (existingItem != null)
                Collection.Remove(existingItem);

            // The caller's list object is stored, so later changes to it show in the cache. For
            // example, an entry added at 10:00 is served until 10:30.
            Collection.Add(new CachedCollections<FileItem> { Name = collectionName, Collection = items, CacheExpirationTime = DateTime.Now.AddMinutes(30) });
        }

        public static bool TryGetFrom(string collectionName, out List<FileItem> items)
        {
            // ToList hands back a new list. A cached but empty list reads as a miss because the
            // result is false.
            items = GetFromCache(collectionName).ToList();

            return items.Any();
        }

        public static void RenameCache(string collectionName,string newName)
        {
            var collection = Collection.FirstOrDefault(c => c.Name.Equals(collectionName, StringComparison.InvariantCultureIgnoreCase));

            if (collection != null)
            {
                // The entry keeps its expiry time, and nothing checks whether newName is already
                // in use.
                collection.Name = newName;
            }
        }

        public static void ClearCache()
        {
            Collection?.Clear();
        }

        public static void RemoveFromCache(string cacheName,FileItem file)
        {
            var collection = Collection.FirstOrDefault(c => c.Name.Equals(cacheName, StringComparison.InvariantCultureIgnoreCase));

            if (collection != null)
            {
                // Removing and re-adding moves the entry to the end of the list without changing
                // its expiry. Files are matched only by FileId.
                Collection.Remove(collection);

                var fileInCollection = collection.Collection.FirstOrDefault(f => f.FileId ==  file.FileId);

                if (fileInCollection != null)
                {
                    collection.Collection.Remove(fileInCollection);
                }

                Collection.Add(collection);
            }
        }

        public static bool TryGetIndexValues(PreferredIndexes keyIndex, out List<KeyIndexValue> indexValues)
        {
            // The key joins the cabinet id and index with a dot, so CabinetId 7 and Index 2 give
            // "7.2". Lookups compare keys case-sensitively.
            indexValues = GetIndexValueFromCache($"{keyIndex.CabinetId}.{keyIndex.Index}").ToList();
            return indexValues.Any();
        }

        private static List<KeyIndexValue> GetIndexValueFromCache(string key)
        {
            var indexValue = IndexValuesCollection.FirstOrDefault(c => c.Key == key);

            if (indexValue == null)
                return new List<KeyIndexValue>();

            if (indexValue.CacheExpirationTime >= DateTime.Now)
                return indexValue.KeyIndexValues;

            IndexValuesCollection.Remove(indexValue);

            return new List<KeyIndexValue>();
        }

        public static void AddIndexValuesToCache(PreferredIndexes keyIndex,List<KeyIndexValue> items)
        {
            // Empty lists are skipped because reading one back would count as a miss anyway.
            if(!items.Any())
                return;

            var existingItem = IndexValuesCollection.FirstOrDefault(c => c.Key == $"{keyIndex.CabinetId}.{keyIndex.Index}");

            if (existingItem != null)
                IndexValuesCollection.Remove(existingItem);

            IndexValuesCollection.Add(new CachedKeyIndexValues { Key = $"{keyIndex.CabinetId}.{keyIndex.Index}", KeyIndexValues = items, CacheExpirationTime = DateTime.Now.AddMinutes(30) });
        }

        public static void RemoveIndexValuesFromCache(PreferredIndexes keyIndex)
        {
            // The key is built the same way as when adding, so this removes the entry stored for
            // the same cabinet and index.
            var existingItem = IndexValuesCollection.FirstOrDefault(i => i.Key == $"{keyIndex.CabinetId}.{keyIndex.Index}");

            if (existingItem != null)
                IndexValuesCollection.Remove(existingItem);

        }
    }

    public class CachedKeyIndexValues
    {
        public string Key { get; set; }
        public List<KeyIndexValue> KeyIndexValues { get; set; }
        public DateTime CacheExpirationTime { get; set; }
    }

    public class CachedCollections<T>
    {
        public string Name { get; set; }
        public IList<T> Collection { get; set; }
        public DateTime CacheExpirationTime { get; set; }
    }
    
}
