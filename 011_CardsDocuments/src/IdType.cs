/*
 * Tags an id as NONE, PART or ASSEMBLY, with values 0 to 2 in declaration order.
 */
using Cards.Documents;
using System.Security.Cryptography;
namespace Cards.Documents
{
    public enum IdType
    {
        NONE, PART, ASSEMBLY
    }
}
