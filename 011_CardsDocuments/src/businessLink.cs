using System.Diagnostics.CodeAnalysis;

namespace Cards.Documents
{


    #region businessLink

    /// <summary>
    /// create customer subdocument to use in other documents
    /// -- Implements cached + detached copy pattern (livePayload <-> cachedId + cachedPayload)
    /// </summary>
    /// <remarks>
    /// This is a baked-in subdocument type.
    /// has all properties needed by TDoc for easy book keeping
    /// </remarks>
    public class businessLink : prospectLink
    {
        public businessLink()
        {
        }

        public businessLink(business v) : base(v)
        {
        }

        public static implicit operator businessLink(business c) => new(c);
        
		/// <summary>
		/// The link's address goes through the address-to-addressRecord conversion, so the record
		/// holds a snapshot of its values.
		/// </summary>
		public static implicit operator businessRecord(businessLink c) => new(c.Id, c.Name, c.Nickname, c.address);

		public businessLink Copy()
		{
            var existing = new businessLink();
			existing._id = Id;
			existing.Name = Name;
            existing.Nickname = Nickname;
			this.address.CopyTo(existing);
			return existing;
		}
		/// <summary>
		/// Creates a link with the following properties from a customer document <see cref="Id"/>, <see cref="address"/>, Name and nickname
		/// </summary>
		/// <remarks>
		///   Once a link is created, its properties can be edited without editing the source document.
		/// </remarks>
		/// <param name="c"></param>
		/// <returns></returns>
		public static businessLink Create(business c)
        {
            // The link is filled while mapping with tracking off. The address is cloned so that
            // edits to the link never reach the source. A null business gives null Id, Name and
            // Nickname and a new empty address.
            var existing = new businessLink();
            existing.StartMapping();
            existing.DisableTracking();

            existing.Id = c?.Id;
            existing.Name = c?.name;
            existing.Nickname = c?.nickname;
			existing.address = c?.Address.Clone() ?? new address();
			existing.EnableTracking();
            existing.EndMapping();
            return existing;
        }
    }

	#endregion

}
