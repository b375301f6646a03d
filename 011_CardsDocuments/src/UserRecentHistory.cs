/*
 * Per-user document of recently used item ids, kept newest last and capped at twenty.
 */
using System;
using System.Collections.Generic;

namespace Cards.Documents
{
    [CardsAuthMatchUser("userId")]
    public class UserRecentHistory : TDocument
    {
        private string? _userId;

        public string? userId
        {
            get => _userId;
            set => Set(ref _userId, value);
        }

        public void UpdateItem(string id)
        {
            //move the item to the last of the list.
            while (RemoveItem(id)) ;
            RecentItems.Add(id);
            // Trims from the front, where the oldest ids sit; for example, 21 entries drop the
            // first and leave 20.
            while (RecentItems.Count > 20)
                RecentItems.RemoveAt(0);
        }

        public bool RemoveItem(string id)
        {
            if (RecentItems.Contains(id))
            {
                RecentItems.Remove(id); return true;
            }
            return false;
        }

        public List<string> RecentItems { get; set; } = new List<string>();
    }
}
