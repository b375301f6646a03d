/*
 * Role sets for access groups: a Group keeps a list of role names, and a ReadonlyGroup adds one
 * main role that is checked alongside that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cards.Documents
{
    public class Group
    {
        public Group(){}
        public Group(params string[] roles) {
            Roles = roles.ToList();
        }

        public List<string> Roles { get; set; }
        public string StringRoles() {
            // Roles ("a", "b") give "a,b". The main role of a ReadonlyGroup is not part of this
            // list.
            return String.Join(",", Roles.ToArray());
        }
    }

    public class ReadonlyGroup : Group {
        string _mainrole;
        public ReadonlyGroup(string mainrole, params string[] readonlyroles) : base(readonlyroles) {
            _mainrole = mainrole;
        } 

        public string MainRole {
            get { return _mainrole; }
        }

        public bool CanRead(string role) {
            return (role == _mainrole || Roles.Contains(role));
        }
    }
}
