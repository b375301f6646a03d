/*
 * One query tree node, holding child node lists on each side, the operation joining them, and the
 * property conditions held at this node.
 */
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Cards.Documents.QueryBuilder {
    public class BinaryQueryPart {
        public IList<BinaryQueryPart> Left { get; set; }

        public OperationType BinaryOperation { get; set; }

        public IList<BinaryQueryPart> Right { get; set; }

        public IList<QueryPropertyValue> Properties { get; set; }
    }
}
