using System;
using System.Collections.Generic;
using System.Linq;
using Calteto.Repository;

namespace Cards.Documents;

/// <summary>
/// Class-level marker recording what authorizes a document type: either any
/// authenticated user, or one of the listed roles (administrators and
/// superusers always pass).
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class CardsAuthAttribute : Attribute
{
    List<string> _roles;
    bool _authenticatedonlyneeded;
    /// <summary>
    /// With true, any authenticated user passes. With false and no roles, only administrators and
    /// superusers pass.
    /// </summary>
    public CardsAuthAttribute(bool authenticatedonlyneeded = true)
    {
        _authenticatedonlyneeded = authenticatedonlyneeded;
        _roles = new();
    }

    /// <summary>
    /// This leaves AuthenticatedOnlyNeeded false, so the listed roles are checked.
    /// </summary>
    public CardsAuthAttribute(params string[] roles)
    {
        _roles = roles.ToList();
    }
    public IReadOnlyList<string> Roles => _roles;
    public bool AuthenticatedOnlyNeeded => _authenticatedonlyneeded;

    /// <summary>True for an authenticated user when only authentication is
    /// needed, or for an admin/superuser, or when the user holds one of this
    /// type's roles for editing.</summary>
    public bool IsEditAuthorized(user u)
    {
        // Authentication is tested first, so AuthenticatedOnlyNeeded never admits an
        // unauthenticated user.
        if (!u.IsAuthenticated()) return false;
        if (AuthenticatedOnlyNeeded) return true;
        // The administrator and superuser bypass only matters when roles are required.
        if (u.IsAdministrator() || u.IsSuperUser()) return true;
        // With an empty role list this is false, so only administrators and superusers get past.
        return _roles.Any(r => u.IsInEditRole(r));
    }

    /// <inheritdoc cref="IsEditAuthorized"/> — the VIEW axis.
    public bool IsViewAuthorized(user u)
    {
        // Same order as IsEditAuthorized; only the role test differs.
        if (!u.IsAuthenticated()) return false;
        if (AuthenticatedOnlyNeeded) return true;
        if (u.IsAdministrator() || u.IsSuperUser()) return true;
        return _roles.Any(r => u.IsInViewRole(r));
    }

    /// <inheritdoc cref="IsEditAuthorized"/> — the CREATE axis.
    public bool IsCreateAuthorized(user u)
    {
        if (!u.IsAuthenticated()) return false;
        if (AuthenticatedOnlyNeeded) return true;
        if (u.IsAdministrator() || u.IsSuperUser()) return true;
        return _roles.Any(r => u.IsInCreateRole(r));
    }
}

public static class CardsAuthAttributeEX
{
    /// <summary>
    /// inherit is false, so markers on base classes are ignored. A null type yields no markers, and
    /// the user is therefore denied. Several markers combine as OR.
    /// </summary>
    internal static IEnumerable<CardsAuthAttribute> CardsAuth(this Type t)
        => t?.GetCustomAttributes(typeof(CardsAuthAttribute), false).OfType<CardsAuthAttribute>()
           ?? Array.Empty<CardsAuthAttribute>();

    /// <summary>
    /// inherit is false, so a marker on a base class does not apply.
    /// </summary>
    internal static CardsAuthMatchUserAttribute? CardsAuthMatchUser(this Type t)
        => t == null ? null
            : t.GetCustomAttributes(typeof(CardsAuthMatchUserAttribute), false)
                .OfType<CardsAuthMatchUserAttribute>().FirstOrDefault();

    /// <summary>True when any [CardsAuth] marker on the type grants the user
    /// view rights.</summary>
    public static bool IsViewAuthorized(this user u, Type t)
        => t.CardsAuth().Any(att => att.IsViewAuthorized(u));

    /// <inheritdoc cref="IsViewAuthorized(user, Type)"/> — the CREATE axis.
    public static bool IsCreateAuthorized(this user u, Type t)
        => t.CardsAuth().Any(att => att.IsCreateAuthorized(u));

    /// <summary>
    /// A type with no [CardsAuth] marker denies everyone, administrators included, because the
    /// admin check lives inside the marker.
    /// </summary>
    public static bool IsEditAuthorized(this user u, Type t)
        => t.CardsAuth().Any(att => att.IsEditAuthorized(u));

    // RemoteTimeTicket is checked by ownership through RemoteTimeTicketAccess;
    // other documents use the owner marker when present, else the role markers.
    public static bool IsEditAuthorized(this user u, IMainDocument doc)
    {
        // The ticket check comes first, so any markers on RemoteTimeTicket are never consulted.
        if (doc is RemoteTimeTicket ticket)
            return RemoteTimeTicketAccess.CanWrite(u, ticket.OwnerUserId);
        var t = doc.GetType();
        var match = t.CardsAuthMatchUser();
        // The owner marker replaces the role markers entirely. An administrator passes only by
        // owning the document.
        if (match != null) return match.IsEditAuthorized(u, doc);
        return t.CardsAuth().Any(att => att.IsEditAuthorized(u));
    }

    /// <summary>View-authorization for a single document.</summary>
    public static bool IsViewAuthorized(this user u, IMainDocument doc)
    {
        if (doc is RemoteTimeTicket ticket)
            return RemoteTimeTicketAccess.CanRead(u, ticket.OwnerUserId);
        var t = doc.GetType();
        var match = t.CardsAuthMatchUser();
        if (match != null) return match.IsViewAuthorized(u, doc);
        return t.CardsAuth().Any(att => att.IsViewAuthorized(u));
    }

    /// <summary>CREATE-authorization mirroring the edit/view overloads; a
    /// ticket is created only by a user who may write it.</summary>
    public static bool IsCreateAuthorized(this user u, IMainDocument doc)
    {
        if (doc is RemoteTimeTicket ticket)
            return RemoteTimeTicketAccess.CanWrite(u, ticket.OwnerUserId);
        var t = doc.GetType();
        var match = t.CardsAuthMatchUser();
        if (match != null) return match.IsCreateAuthorized(u, doc);
        return t.CardsAuth().Any(att => att.IsCreateAuthorized(u));
    }
}

/// <summary>
/// Class-level marker that authorizes the document by ownership: the instance's
/// owner property must equal the user's Id.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class CardsAuthMatchUserAttribute : Attribute
{
    string _prop;
    public CardsAuthMatchUserAttribute(string userIdProperty) => _prop = userIdProperty;
    public string UserIdProperty => _prop;

    /// <summary>
    /// A missing or non-string property value becomes null.
    /// </summary>
    string? property(IMainDocument doc) => doc.GetProperty(_prop) as string;

    /// <summary>
    /// Only ownership is tested here, with no authentication or role check.
    /// </summary>
    public bool IsEditAuthorized(user u, IMainDocument doc) => property(doc) == u.Id;
    public bool IsViewAuthorized(user u, IMainDocument doc) => property(doc) == u.Id;
    /// <summary>CREATE axis — same owner-equality rule as edit/view.</summary>
    public bool IsCreateAuthorized(user u, IMainDocument doc) => property(doc) == u.Id;
}
