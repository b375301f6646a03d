/*
 * Copies property values from a sender to a receiver whenever the sender raises PropertyChanged
 * for a linked name. The constructor subscribes at once through Rx, and the link table is read on
 * every event, so links added later with Link or LinkAll take effect without resubscribing. Break
 * disposes the subscription, which stops the copying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.ComponentModel;
using Calteto.Tools;
using Calteto.Repository;
namespace Cards.Services
{
  public class MiniLink<T,K> where T : INotifyPropertyChanged
  {
    private readonly T sender;
    private readonly K receiver;
    private IDisposable subscription;
    Dictionary<string, string> links;

    public MiniLink(T sender, K receiver)
    {
      this.sender = sender;
      this.receiver = receiver;
      this.links = new Dictionary<string, string>();
      WatchSender();
    }
    public void Break() => this.subscription.Dispose();

    private void WatchSender()
    {
      subscription = Observable.FromEventPattern<PropertyChangedEventArgs>(sender, "PropertyChanged")
        .Subscribe(ep =>
        {
          string? from = ep.EventArgs.PropertyName;
          // A changed name with no link yields no target and is ignored.
          string? to = links.SafeGet(from);
          if (to != null) 
          {

            // The value is read from the sender when the event arrives, so the receiver gets the
            // current value.
            object? v = sender.GetProperty(from);
            this.receiver.TrySetProperty(to, v);
          }
        });
    }

    public MiniLink<T,K> Link(string propertyFrom, string propertyTo) 
    {
      links.SafeAdd(propertyFrom, propertyTo);
      return this;
    }

    public MiniLink<T,K> Link(params string[] properties)
    {
      foreach(string property in properties) 
      {
        Link(property, property); 
      }
      return this;
    }
    /// <summary>
    /// Links every property name found on both T and K to the same name on the other side.
    /// </summary>
    public MiniLink<T, K> LinkAll()
    {
      IEnumerable<string> receiverprop = typeof(K).GetPropertyNames();
      IEnumerable<string> sendprop = typeof(T).GetPropertyNames();
      string[] both = receiverprop.Intersect(sendprop).ToArray();

      Link(both);
      return this;
    }
  }
}
