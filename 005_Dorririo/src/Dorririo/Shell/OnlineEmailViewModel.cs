/*
 * View model holding only a Url, whose setter goes through the base class's Set; the constructor
 * just forwards the locator.
 */
using CommunityToolkit.Mvvm.Messaging;
using System;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Shell
{
    public class OnlineEmailViewModel : CardsViewModelBase
    {
        public OnlineEmailViewModel(ILocator loc) : base(loc)
        {
        }
        private Uri _url;
        public Uri Url { get { return _url; } set { Set(ref _url, value); } }
    }
}
