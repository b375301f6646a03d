/*
 * View-model bases that wrap a document and a repository and raise change notifications for text
 * built from the document's glue. The glue set is fetched on first read, and a change-set
 * subscription then raises GlueText whenever that set changes. ManagerVMBase adds a second set for
 * manager glue and routes notifications by glue label. Dispose ends the subscription.
 */
using System;
using System.Linq;
using System.Reflection;
using Cards.Documents;
using DynamicData.Binding;
using Calteto.Documents;
using Calteto.Repository;

namespace DorriRio.Tasks;

public class DataVMBase<T> : PropertyChangedBase, IDataVM<T>, IDocumentWrapper, IDisposable where T : IDocument
{
    protected readonly T _doc;
    public DataVMBase(T doc, IRepository rep)
    {
        _doc = doc;
        Repository = rep;
    }

    public string? Id => _doc?.Id;

    public IRepository Repository { get; init; }
    public IDocument GetDocument()
    {
        return _doc;
    }

    /// <summary>
    /// Orders by document Id when the other object is an IDataVM&lt;IDocument&gt;. Any other
    /// object, including null, compares as equal (0).
    /// </summary>
    public int CompareTo(object? obj)
    {
        if (obj is IDataVM<IDocument> it)
        {
            return _doc.Id.CompareTo(it.GetDocument().Id);
        }
        return 0;
    }

    public T Item => _doc;

    protected void RaiserPropertiesChanged(params string[] properties)
    {
        foreach (string property in properties)
        {
            RaisePropertyChanged(property);
        }
    }

    private DocumentSet<Glue>? _glue = null;
    /// <summary>
    /// The ??= means GetGeneralGlue runs only while _glue is still null, so the set and its
    /// subscription are created once.
    /// </summary>
    public DocumentSet<Glue>? Glue => _glue ??= GetGeneralGlue();
    private IDisposable? gluechangesubscription = null;
    private DocumentSet<Glue>? GetGeneralGlue()
    {
        // Ends any earlier subscription before creating a new one, so at most one subscription
        // raises GlueText.
        gluechangesubscription?.Dispose();
        DocumentSet<Glue>? r = this.GeneralGlue();
        gluechangesubscription = r.ToObservableChangeSet().Subscribe((g) => {
            RaisePropertyChanged(nameof(GlueText));
        });
        return r;
    }

    /// <summary>
    /// Joins the glue descriptions with newlines: glues "a" and "b" give "a\nb".
    /// </summary>
    public string GlueText => string.Join("\n", Glue?.Select(g => g.Description));
    
    public virtual void GlueAdded(Glue glue)
    {
        UpdateGlueText(glue); 
    }

    public void DeleteGlue(Glue g)
    {
        // Removes the glue only if it already exists. If the document is not IGlueable, the
        // removal is skipped but GlueDeleted still runs.
        if (this.GlueExists(g))
        {
            (GetDocument() as IGlueable)?.Glue.Remove(g);
            GlueDeleted(g);
        }
    }

    public virtual void UpdateGlueText(Glue g)
    {
        RaisePropertyChanged(nameof(GlueText));
    }

    protected virtual void GlueDeleted(Glue g)
    {
        UpdateGlueText(g);
    }

    object? IDocumentWrapper.GetDocument()
    {
        return GetDocument();
    }

    /// <summary>
    /// Returns this view model when its runtime type has a public property with that name,
    /// otherwise the wrapped document.
    /// </summary>
    public virtual object GetObjectForProperty(string property)
    {
        if (GetType().GetRuntimeProperty(property) != null)
        {
            return this;
        }
        return _doc;
    }

    public void Dispose()
    {
        gluechangesubscription?.Dispose();
    }
}

public class ManagerVMBase<T> : DataVMBase<T> where T : IDocument
{
    private DocumentSet<Glue>? _managerGlue = null;
    public ManagerVMBase(T doc, IRepository rep) : base(doc, rep)
    {
    }

    public void GlueTo(UserLink ul, ILocator loc)
    {
        // Adds glue only when the document supports glue and has no glue to this link yet, so
        // repeated calls add nothing. The "ManagerGlue" label routes later notifications to
        // ManagerGlueText.
        if (_doc is IGlueable gl && !DocumentGlueEX.GlueExists(gl, ul))
        {
            Glue g = gl.GlueTo(ul, loc, "ManagerGlue");
            GlueAdded(g);
            RaisePropertyChanged(nameof(ManagerGlueText));
        }
    }

    /// <summary>
    /// A null glue refreshes both texts. Otherwise, the label "ManagerGlue" refreshes
    /// ManagerGlueText and any other label refreshes GlueText.
    /// </summary>
    public override void UpdateGlueText(Glue g)
    {
        if (g == null)
        {
            RaisePropertyChanged(nameof(ManagerGlueText));
            RaisePropertyChanged(nameof(GlueText));
        }
        else if (g.Label == "ManagerGlue")
        {
            RaisePropertyChanged(nameof(ManagerGlueText));
        }
        else
        {
            RaisePropertyChanged(nameof(GlueText));
        }
    }

    /// <summary>
    /// Cached on first read like Glue, but without a change subscription, so ManagerGlueText
    /// updates only through the explicit notifications above.
    /// </summary>
    public DocumentSet<Glue>? ManagerGlue => _managerGlue ??= IDataVMExtensions.ManagerGlue(this);

    public string ManagerGlueText => string.Join("\n", ManagerGlue?.Select(g => g.Description));
}
