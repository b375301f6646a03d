/*
 * Document model for an account: identity fields, an active flag, a user type, and an observable
 * claims collection owned by the user. IsReal and the shared None placeholder (Id "none") separate
 * a real account from an empty one. An implicit conversion narrows a user to a UserLink.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.Json.Serialization;
using Calteto.Repository;

namespace Cards.Documents
{
    public partial class user : TDocument, IUser
    {
        private ObservableDocumentCollection<Claim> _claims;
        private static user? _none;

        public bool IsActive
        {
            get{return _isActive;}
            set
            {   
                this.Set(ref _isActive, value);
            }
        }

        /// <summary>
        /// The claims collection is created here with this user as its owner and the Claims
        /// property name, so a newly constructed user never has a null collection.
        /// </summary>
        public user() { _claims = new ObservableDocumentCollection<Claim>(this, nameof(Claims)); }

        public UserType UserType
        {
            get { return _userType; }
            set
            {
                this.Set(ref _userType, value);
            }
        }

        /// <summary>
        /// Built on first read and cached; userEX.None() keeps its own cache, so the two
        /// placeholders are separate objects with the same values.
        /// </summary>
        public static user? None
        {
            get
            {
                if(_none ==null)
                {
                    _none = new user() { Id = "none", DisplayName = "NO USER" };
                }
                return _none;
            }
        }

        /// <summary>
        /// A user counts as real only when it is non-null and its Id is neither blank nor "none";
        /// IsActive is not checked here.
        /// </summary>
        public static bool IsReal(user? u)
        {
            if(u!=null && !String.IsNullOrWhiteSpace(u.Id) && u.Id != "none")
            {
                return true;
            }
            return false;
        }

        string _username;
        bool _isActive;
        UserType _userType;
        string? _displayName;


        private string? _auth0Id;
        private string? _email;

        public string? DisplayName
        {
            get {return _displayName;}
            set
            {
                this.Set(ref _displayName, value);
            }
        }

        public string? Email
        {
            get
            {
                return _email;
            }
            set
            {
                this.Set(ref _email, value);
            }
        }

        /// <summary>
        /// Unlike the other properties, EmployeeId is a plain auto-property and does not go through
        /// Set.
        /// </summary>
        public string? EmployeeId {get;set;}

        /// <summary>
        /// Password and pwd carry JsonIgnore, so System.Text.Json leaves them out when serializing
        /// and does not fill them when reading.
        /// </summary>
        [JsonIgnore()]
        public string? Password { get; set; }

        [JsonIgnore()]
        public string? pwd { get; set; }

        public ObservableDocumentCollection<Claim> Claims
        {
            get
            {
                return _claims;
            }
            set { this.SetCollection(ref _claims, value); }
        }

        /// <summary>
        /// When called on a user, these instance methods take precedence over userEX's AddClaim and
        /// RemoveClaim extensions with the same signature.
        /// </summary>
        public void AddClaim(Claim c)
        {
            _claims.Add(c);
        }

        public void RemoveClaim(Claim c)
        {
            if(_claims.Contains(c))
            {
                _claims.Remove(c);
            }
        }

        public string? Auth0Id
        {
            get
            {
                return _auth0Id;
            }
            set
            {
                this.Set(ref _auth0Id, value);
            }
        }

        public string username 
        {
            get
            {
                return _username;
            }
            set
            {
                this.Set(ref _username, value);
            }
        }

        /// <summary>
        /// By default this checks to see if the account is real and not 'none'.
        /// </summary>
        [JsonIgnore()]
        public bool IsAuthenticated
        {
            // Only IsReal is checked. u.IsAuthenticated reads this property, whereas the
            // userEX.IsAuthenticated method also requires IsActive.
            get
            {
                if(user.IsReal(this))
                {
                    return true;
                }
                return false;
            }
        }

        public static implicit operator UserLink(user u)
        {
            return new UserLink() { Id = u.Id, DisplayName = u.DisplayName, Email = u.Email };
        }
    }

    

    public class UserTypes : Calteto.Tools.EnumList<UserType>
    {
        public UserTypes() : base() { }

    }

    public class ClaimTypes : Calteto.Tools.EnumList<ClaimType>
    {
        public ClaimTypes() : base() { }
    }
}
