/*
 * Material kinds from NONE to ONORDER, valued 0 to 4 in declaration order.
 */
using Calteto.Tools;
namespace Cards.Documents
{
    public enum MaterialType
    {
        NONE, PART, STOCK, BUY, ONORDER
    }
}
