/*
 * A document type carrying an integer year and number.
 */
using Cards.Documents;

namespace Cards.Services;

public class NextBidNumber : TDocument {
  public int year { get; set; }
  public int number { get; set; }
}
