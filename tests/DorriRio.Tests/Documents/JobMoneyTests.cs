/*
 * Checks the money a job derives from its extras, bills and change orders. Only accepted extras
 * make up the contract; a completed extra counts as fully done; percent complete is weighted by
 * price and rounded to two places. Each bill gets its share of the contract, and the job keeps
 * either the date of its last bill or, once it is fully billed, a completion date. Change orders
 * are rounded to cents before being added, and an extra's price is its accepted prices less its
 * credits.
 */
using Cards.Documents;

namespace DorriRio.Tests.Documents;

public class JobMoneyTests
{
    static jobExtra Extra(string number, decimal price, bool accepted, decimal percent = 0m, JobStatus? status = null) =>
        new() { Number = number, Price = price, Accepted = accepted, PercentComplete = percent, Status = status };

    static jobBilling Bill(decimal amount, DateTime billed) => new() { Amount = amount, DateBilled = billed };

    [Fact]
    public void Contract_billing_and_percent_complete_come_from_accepted_extras_and_bills()
    {
        var job = new job();
        var extras = new[]
        {
            Extra("BASE", 10000m, accepted: true, percent: 0.5m),
            Extra("CO1", 2000m, accepted: true, status: JobStatus.COMPLETED),
            Extra("ALT", 500m, accepted: false, percent: 1m),
        };
        var bills = new[] { Bill(3000m, new DateTime(2026, 3, 1)), Bill(1500m, new DateTime(2026, 4, 1)) };

        // Worked numbers: the contract is 10000 + 2000 = 12000, because ALT is not accepted and so
        // adds nothing even at 100 percent, and the bills add up to 3000 + 1500 = 4500.
        job.RecalcBillingInfo(extras, bills);

        Assert.Equal(12000m, job.ContractAmount);
        Assert.Equal(4500m, job.TotalAmountBilled);
        Assert.Equal(1m, extras[1].PercentComplete);       // a completed extra counts as done
        Assert.Equal(0.58m, job.PercentComplete);           // (5000 + 2000) / 12000, to two places
        Assert.Equal(7500m, job.UnbilledAmount);
        Assert.Equal(2460m, job.BillableAmount);            // 12000 x 0.58 - 4500
        // Each bill's share is its amount over the contract: 3000 / 12000 = 0.25 and 1500 / 12000
        // = 0.125.
        Assert.Equal(new[] { 0.25m, 0.125m }, bills.Select(b => b.Percent));
        Assert.Equal(new DateTime(2026, 4, 1), job.LastBilled);
        // No completion date is set while money is still unbilled.
        Assert.Null(job.DateBilledComlete);
    }

    [Fact]
    public void A_fully_billed_job_records_the_date_of_the_last_bill_as_complete()
    {
        var job = new job();
        var bills = new[] { Bill(600m, new DateTime(2026, 5, 2)), Bill(400m, new DateTime(2026, 6, 9)) };

        job.RecalcBillingInfo(new[] { Extra("BASE", 1000m, accepted: true) }, bills);

        // 600 + 400 bills the whole 1000, so the later bill's date becomes the completion date and
        // LastBilled is left empty.
        Assert.Equal(new DateTime(2026, 6, 9), job.DateBilledComlete);
        Assert.Null(job.LastBilled);
        Assert.Equal(0m, job.UnbilledAmount);
    }

    [Fact]
    public void Change_orders_add_up_and_are_compared_with_the_extras_they_name()
    {
        var job = new job();
        var extras = new[] { Extra("CO1", 2000m, true), Extra("CO2", 300m, true) };
        var order = new jobChangeOrder { CONumber = "PCO-7", Price = 2400.004m, JobPrices = "co1, Co2, none" };

        // The second order has no number and no JobPrices; its 99.995 rounds to 100.00 before it
        // is added.
        job.RefreshChangeOrderAmount(new[] { order, new jobChangeOrder { Price = 99.995m } }, extras);

        Assert.Equal(2500m, job.ChangeOrderAmount);          // each rounded to cents: 2400.00 + 100.00
        // JobPrices names extras without regard to case, and "none" matches no extra, so the
        // difference is 2400.004 - (2000 + 300) = 100.004, taken from the unrounded price.
        Assert.Equal(100.004m, order.JobPricesDifference);
        // Every extra named by the order takes the order's CONumber as its customer order number.
        Assert.All(extras, e => Assert.Equal("PCO-7", e.CustomerOrderNumber));
    }

    [Fact]
    public void A_credit_is_an_accepted_price_that_takes_money_off_and_is_kept_when_the_bid_changes()
    {
        var ex = new jobExtra();
        var accepted = new jobExtraPrice { PriceType = ExtraPriceType.ACCEPTED, price = 1000m };
        var credit = new jobExtraPrice { PriceType = ExtraPriceType.CREDIT, price = 250m };
        var declined = new jobExtraPrice { PriceType = ExtraPriceType.NOTACCEPTED, price = 400m };
        foreach (var p in new[] { accepted, credit, declined }) ex.Prices.Add(p);

        ex.RecalcPrice();

        // 1000 accepted less the 250 credit gives 750; the declined 400 is ignored.
        Assert.Equal(750m, ex.Price);
        // With an empty second list, the accepted price and the credit are kept and the declined
        // price is dropped.
        Assert.Equal(new[] { accepted, credit }, jobEX.BidChangePrices(ex.Prices, []));
    }

    [Fact]
    public void A_job_discounted_to_nothing_shows_zero_percents_instead_of_throwing()
    {
        var job = new job { ContractAmount = 1000m, Discount = 1000m };

        // The discount takes the contract down to nothing, and both percents come out as 0 rather
        // than as a division by zero.
        Assert.Equal((0m, 0m), (job.UnbilledPercent, job.PercentBilled));
    }
}
