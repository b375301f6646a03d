/*
 * Links to a customer by copying its id, name, nickname and address, with implicit conversions
 * from customer and to customerRecord.
 */
namespace Cards.Documents;

public class customerLink : prospectLink
{
    public customerLink() : base()
    {
    }

    public customerLink(customer v) : base(v)
    {
    }

    public static implicit operator customerLink(customer c)
    {
        return new customerLink(c);
    }

    /// <summary>
    /// Copies the id through the backing field and copies the address into the new link through
    /// CopyTo.
    /// </summary>
    public customerLink Copy()
    {
        var c = new customerLink();
        c._id = this.Id;
        c.Name = this.Name;
        c.Nickname = this.Nickname;
        this.address.CopyTo(c);
        return c;
    }

    /// <summary>
    /// Fills a new link with tracking turned off inside a mapping bracket. A null customer yields
    /// null fields and an empty address.
    /// </summary>
    public static customerLink Create(customer c)
    {
        var result = new customerLink();
        result.StartMapping();
        result.DisableTracking();
        result.Id = c?.Id;
        result.Name = c?.name;
        result.Nickname = c?.nickname;
        result.address = c?.Address.Clone() ?? new address();
        result.EnableTracking();      
        result.EndMapping();
        return result;
    }

    public static implicit operator customerRecord(customerLink link)
    {
        return new customerRecord(link.Id, link.Name, link.Nickname, link.address);
    }
}
