using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Cards.Documents;

public class QueryParameters : Calteto.Documents.PropertyChangedBase
{
    private DateTime? _timeStamp = null;

    /// <summary>
    /// Timestamp goes through Set, so changing it raises the property changed event like any other
    /// parameter.
    /// </summary>
    public DateTime? Timestamp { get=> _timeStamp; set => Set(ref _timeStamp, value); }

    /// <summary>
    /// This property allows queries to automated as data changes.   This is implemented in the queryservice to skip query execution if no parameters that would change the query results are set.   It can be overridden to hust return true to execute regardless it's set.  
    /// </summary>
    [JsonIgnore]
    public virtual bool Execute => true;

    /// <summary>
    /// The base class lists no parameters. Subclasses override this to expose theirs.
    /// </summary>
    public virtual IEnumerable<dynamic> ListParamters()
    {
        return [];
    }
   
}
