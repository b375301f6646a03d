/*
 * Checks one job in memory against a JobQueryParameters instance and returns true only when the
 * job meets every criterion that is set. Unset criteria are skipped. The checks run in order, and
 * the first failure returns false. Any exception is reported to the error service and counts as a
 * failure.
 */
using Calteto.Services;
using Calteto.Tools;


namespace Cards.Documents
{
    public static class JobQueryParametersEX
    {
   
        public static bool Passes(this JobQueryParameters p, job j)
        {
            // A missing parameter set or a missing job never passes.
            if (p == null || j == null) { return false; }
            try
            {
                if (p.Active && !j.IsActive) { return false; }

                if (p.UnBilled && !JobUnbilledFilter.IsUnbilled(j)) { return false; }

                /// manager
                if (p.Manager.NotEmpty())
                {
                    // Text criteria use string.Contains, which is an ordinal, case-sensitive
                    // substring match; a missing manager or display name fails.
                    if (j.manager == null || j.manager.DisplayName?.Contains(p.Manager) != true)
                    {
                        return false;
                    }

                }

                /// job number
                if (p.Number.NotEmpty())
                {
                    if (j.number?.Contains(p.Number) != true)
                    {
                        return false;
                    }
                }

                /// name
                if (p.Name.NotEmpty())
                {
                    if (j.name?.Contains(p.Name) != true)
                    {
                        return false;
                    }
                }
                /// job address
                if (p.Address.NotEmpty())
                {
                    if (j.address == null || j.address.SingleLine?.Contains(p.Address) != true)
                    {
                        return false;
                    }
                }
                /// customer
                if (p.Customer.NotEmpty())
                {
                    if (j.customer == null || j.customer.Name?.Contains(p.Customer) != true)
                    {
                        return false;
                    }
                }
                /// date
                if (p.Date.NotEmpty() && !p.Date.InRange(j.date))
                {
                    return false;
                }

                /// status
                if (p.Status != null)
                {
                    // HasFlag requires every bit of the requested status to be set on the job, so
                    // a job whose status combines several flags passes a query for any one of
                    // those flags.
                    if (j.Status == null || !j.Status.Value.HasFlag(p.Status.Value))
                    {
                        return false;
                    }
                }

                /// active year
                if (p.ActiveYear != null)
                {
                    // A job with no DateBilledComlete gives a null year, which never equals the
                    // requested year, so that job is rejected.
                    int? check = j.DateBilledComlete?.Year;
                    if (check != p.ActiveYear.Value) { return false; }
                }


                /// flags
                if (p.Flagged && !j.IsFlagged) { return false; }
                if (p.RetentionFlagged && !j.FlagForRetention) { return false; }
                if (p.FieldMeasureFlagged && !j.FlagForFieldMeasure) { return false; }
                if (p.DetailingFlagged && !j.FlagForDetailing) { return false; }
                if (p.RushFlagged && !j.FlagForRush) { return false; }


            }
            catch (Exception ex)
            {

                // The returned task is not awaited, and the job is rejected right away.
                ErrorServiceFactory.Current.SendAsync(ex);
                return false;
            }
            return true;


        }

    }
}
