/*
 * Sets an order item's received flag and date from the quantities and dates of its receipts.
 */
using System.Linq;
using System.Net.Http.Headers;
using Cards.Services;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

public static partial class materialEX
    {
    
    public static void UpdateReceived(this orderitem item)
    {
        if (item.Receipts.Sum(r=>r.quan) ==item.quan)
        {
            item.AllReceived = true;
            // Zero ordered and no receipts also counts as a match, so the item is marked received
            // with no date.
            item.receivedOn = item.Receipts.Any() ? item.Receipts.Max(r => r.ReceivedOn) : null;
        }
        else
        {
            item.AllReceived = false;
            item.receivedOn = null;
        }
    }
    
    }
