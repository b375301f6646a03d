/*
 * Travel choices: none, travel, or Travel_x2.
 */
namespace DorriRio.Controls
{
    public enum TravelType
    {
        None,
        Travel,
        Travel_x2
    }
}
