/*
 * Checks how a multi-line billing description collapses to one line. A "due & payable" line wins;
 * otherwise it takes the last line that is not just dots; if every line is dots or blank, it gives
 * an empty string. Lines split on CR, LF or CRLF, and CanExpand is false when there is only one
 * line.
 */
using Dorririo.ViewModels.Jobs;

namespace DorriRio.Tests.ViewModels;

public class BillingDescriptionDisplayTests
{
    [Fact]
    public void Collapsed_billing_line_prefers_due_and_payable_then_the_last_real_line()
    {
        var text = "Progress billing 3\r\ndue & payable on receipt\n...\nRetention 10%";
        Assert.Equal("due & payable on receipt", BillingDescriptionDisplay.CollapsedLine(text));
        Assert.True(BillingDescriptionDisplay.CanExpand(text));

        Assert.Equal("Retention 10%", BillingDescriptionDisplay.CollapsedLine("Invoice 4\rRetention 10%\n.."));
        // Every line here is only dots or spaces, so nothing remains to show.
        Assert.Equal("", BillingDescriptionDisplay.CollapsedLine(" ...\n."));
        // A single line is already all there is to show.
        Assert.False(BillingDescriptionDisplay.CanExpand("  Invoice 4  "));
        Assert.False(BillingDescriptionDisplay.CanExpand("..."));
    }
}
