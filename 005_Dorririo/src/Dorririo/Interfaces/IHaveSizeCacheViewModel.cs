/*
 * Contract for a view model that exposes an IMTypeMSizeCache.
 */
namespace DorriRio.Interfaces
{
    using Cards.Services;

    interface IHaveSizeCacheViewModel
    {
        IMTypeMSizeCache SizeCache { get; }
    }
}
