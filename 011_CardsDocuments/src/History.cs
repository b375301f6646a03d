/*
 * Defines one history entry, a dated quantity and status with the user who made it. Extensions
 * attach a HistoryCollection of such entries to a document.
 */
using Calteto.Documents;
using Calteto.Repository;
using System;
using System.Text.Json.Serialization;

#nullable disable
namespace Cards.Documents {
    public class History<T>: SubDocument {
        
        DateTime _date;
        [JsonConverter(typeof(DocumentDateConverter))]
        public DateTime date { get { return _date; } set { Set(ref _date, value); } }
        
        int _quan;
        public int quan { get { return _quan; } set { Set(ref _quan, value); } }
        
        T _status;
        public T status { get { return _status; } set { Set(ref _status, value); } }
        
        string _user;
        public string user { get { return _user; } set { Set(ref _user, value); } }
        
        string _userId;
        public string userId { get { return _userId; } set { Set(ref _userId, value); } }

        bool _ignore;
        public bool ignore { get { return _ignore; } set { Set(ref _ignore, value); } }
    }

    public static class HistoryEX {
        public static HistoryCollection<T> NewHistory<T>(
                        this IDocument doc, string watchProperty) {
            // The collection property name defaults to the watched name plus "History", so
            // "status" gives "statusHistory".
            return NewHistory<T>(doc, watchProperty, $"{watchProperty}History");
        }

        public static HistoryCollection<T> NewHistory<T>(
            this IDocument doc,
            string watchProperty,
            string collectionProperty) {

            // The constructor takes the collection property before the watched property, the
            // reverse of this method's parameter order.
            return new HistoryCollection<T>(doc, collectionProperty, watchProperty);
        }
    }

}
