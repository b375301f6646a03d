/*
 * Links to a vender by copying its id, name, nickname and address, with an implicit conversion
 * from vender.
 */
namespace Cards.Documents;

public class venderLink : prospectLink
{
    public venderLink() : base()
    {
    }

    public venderLink(vender v) : base(v)
    {
    }

    public static implicit operator venderLink(vender v)
    {
        return new venderLink(v);
    }

    public venderLink Copy()
    {
        var c = new venderLink();
        c.Id = this.Id;
        c.Name = this.Name;
        c.Nickname = this.Nickname;
        this.address.CopyTo(c);
        return c;
    }

    /// <summary>
    /// Fills a new link with tracking disabled and leaves it disabled on return. A null vender gets
    /// a new address built with null.
    /// </summary>
    public static venderLink Create(vender c)
    {
        var result = new venderLink();
        result.DisableTracking();
        result.Id = c?.Id;
        result.Name = c?.name;
        result.Nickname = c?.nickname;
        result.address = c?.Address.Clone() ?? new address(c, "address");
        return result;
    }
}
