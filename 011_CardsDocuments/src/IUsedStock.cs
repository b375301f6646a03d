/*
 * A used-stock nesting entry that lists its NestingItem parts, with a read-only rem count and a
 * Purchase flag.
 */
using System.Collections.Generic;
using Calteto.Repository;
namespace Cards.Documents
{
    public interface IUsedStock : INestingItem, ISize, IJustFob, IDataErrorActions
    {
        public List<NestingItem> Parts { get; }
        public int rem { get; }

        public bool Purchase { get; set; }
    }
}
