/*
 * Defines a link document that joins two documents by id with descriptions for each direction. It
 * converts to a Glue carrying a subset of those fields.
 */
using Calteto.Repository;

namespace Cards.Documents
{
    [CardsAuth("Jobs","Bids")]
    [SyncGroup("DocumentGlue", true)]
    public class DocumentGlue : TDocument
    {
        string linkToId;
        string linkFromId;
        string description;
        string[] filter;
        string descriptionFrom;
        string descriptionTo;

        public string LinkToId
        {
            get => linkToId; 
            set {Set(ref linkToId, value);} 
        }

        public string LinkFromId
        {
            get => linkFromId;
            set { Set(ref linkFromId, value); }
        }

        public string Description
        {
            get => description;
            set { Set(ref description, value); }
        }

        public string DescriptionFrom
        {
            get => descriptionFrom;
            set { Set(ref descriptionFrom, value); }
        }

        public string DescriptionTo
        {
            get => descriptionTo;
            set { Set(ref descriptionTo, value); }
        }

        public string Label { get => label; set { Set<string>(ref label,value);} }

        /// <summary>
        /// Label reads "GeneralGlue" until it is set.
        /// </summary>
        string label = "GeneralGlue";
    }


    public static class GlueEX
    {
        /// <summary>
        /// Copies only Id, LinkToId, Description and Label. LinkFromId, DescriptionFrom and
        /// DescriptionTo do not appear on the Glue.
        /// </summary>
        public static Glue AsGlue(this DocumentGlue dg)
        {
           return new Glue()
            {
                Id = dg.Id,
                LinkToId = dg.LinkToId,
                Description = dg.Description,
                Label = dg.Label
            };
        }
    }
}
