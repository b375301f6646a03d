/*
 * Copies a bid's prices into a job extra as new, separately stored prices and shows them with a
 * running total. The constructor starts LoadPrices through Busy. RevertStagedPrices undoes that
 * copy by removing and deleting every staged price.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using DorriRio.Bids;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Jobs;

public class CreateJobViewModel: CardsViewModelBase {
				readonly IBid _bid;
				readonly jobExtra _extra;
				private readonly ObservableCollection<JobExtraPriceViewModel> _prices;
				readonly MaterialPartCalculator _partCalculator;
				readonly List<jobExtraPrice> _stagedPrices = [];

				public CreateJobViewModel(IBid b, jobExtra ex, ILocator loc, MaterialPartCalculator calc) : base(loc) {
								_partCalculator = calc;
								_bid = b;
								_extra = ex;
								ScopeName = b.scopeName ?? string.Empty;
								// The collection is created before Busy starts LoadPrices, because
								// LoadPrices adds to it.
								_prices = [];
								Busy(LoadPrices);
				}

				private async Task LoadPrices() {
								List <bidPrice> bidPrices = (await _bid.BidPricesForJobExtra(Locator)).ToList();
								if (bidPrices.Count == 0)
												return;
								Repository.StoreItems(bidPrices);
								// Each bid price becomes an extra price with a fresh id and is
								// tracked in _stagedPrices so that RevertStagedPrices can undo it.
								foreach (var p in bidPrices) {
												var newPrice = p.AsExtraPrice();
												newPrice.SetNewId();
												_extra.Prices.Add(newPrice);
												Repository.StoreNew(newPrice);
												_stagedPrices.Add(newPrice);
												_prices.Add(new JobExtraPriceViewModel(newPrice, Locator, _partCalculator));
								}
								RaisePropertyChanged(nameof(Total));
				}

				public void RevertStagedPrices() {
								foreach (var price in _stagedPrices) {
												_extra.Prices.SafeRemove(price);
												Repository.Delete(price);
								}
								_stagedPrices.Clear();
								_prices.Clear();
				}


				public string ScopeName { get; set; }

				public IEnumerable<JobExtraPriceViewModel> Prices => _prices;

				/// <summary>
				/// Sums DisplayPrice over the loaded prices, giving zero when the bid had none.
				/// </summary>
				public decimal Total => _prices.Sum(p => p.DisplayPrice);
}
