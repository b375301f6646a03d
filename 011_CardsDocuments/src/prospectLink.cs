/*
 * Links to a prospect by Id while keeping its own copies of the name, nickname and address.
 * Building from a prospect clones the address and reparents it under this link. It then subscribes
 * to the prospect's PropertyChanged, so later edits to name, nickname or Address flow into the
 * link. Setting Name or Nickname raises a change for Display, which is computed from both.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using Calteto.Tools;

namespace Cards.Documents
{
    public record prospectRecord(string Id, string Name, string Nickname, addressRecord address);

    public class prospectLink : DocumentLink, IComparable, IHaveAddress
    {
        string _name;
        string _nickname;
        address _address;

        public prospectLink() 
        {
            _address = new address(this,nameof(address));
        }

        public prospectLink(prospect p) 
        {
            // A null prospect leaves the Id, name and nickname null and gives the link a new
            // address.
            _id = p?.Id;
            _name = p?.name;
            _nickname = p?.nickname;
            // copy the address, attach the new one to this link branch
            _address = p?.Address.Clone() ?? new address();
            _address.SetParentDoc(this, nameof(address));

            if (p != null)
                Watch(p);
        }

        protected virtual void Watch(prospect p)
        {
            // transfer changes
            Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(h => p.PropertyChanged += h, h => p.PropertyChanged -= h)
                    .Select(x => x.EventArgs.PropertyName)
                     .Subscribe(t => 
                     {
                         if (t == nameof(prospect.name))
                             Name = p.name;
                         if (t == nameof(prospect.nickname))
                             Nickname = p.nickname;
                         // An address change assigns the prospect's own address object rather than
                         // a clone, unlike the constructor.
                         if (t == nameof(prospect.Address))
                             address = p.Address;
                     });

        }

        public static implicit operator prospectLink(prospect b) 
        {
            return new prospectLink(b);
        }

        public override bool Equals(object obj)
        {
            if (obj is prospectLink t)
                return t.Id == Id && t.address == address;

            return base.Equals(obj);
        }

        public override int GetHashCode() =>
            Id?.GetHashCode() ?? 0;

        public string Name { get => _name; set => Set(ref _name, value,ChangeDisplay); }

        public string Nickname { get => _nickname; set => Set(ref _nickname, value, ChangeDisplay); }

        private void ChangeDisplay(string arg1, string arg2)
        {
            RaisePropertyChanged(nameof(Display));
        }

        [System.Text.Json.Serialization.JsonIgnore]
        public string Display => _nickname.IfEmpty(_name);

        public address address { get => _address; set => Set(ref _address, value); }

        /// <summary>
        /// ToString uses the nickname unless it is null, so an empty nickname yields an empty
        /// string.
        /// </summary>
        public override string ToString() => _nickname ?? _name;

        public override int CompareTo(object obj)
        {
            if (obj is prospectLink c)
                return _name?.CompareTo(c._name) ?? -1;
            return _name?.CompareTo(obj.ToString()) ?? -1;
        }

    }
}
