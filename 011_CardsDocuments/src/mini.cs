/*
 * Lightweight document carrying an id, first and last name and department, filled either from an
 * employee or through its properties.
 */
using System.Text.Json.Serialization;
using Calteto.Repository;

namespace Cards.Documents
{
	public class mini : TDocument
	{
		/// <summary>
		/// Copies straight into the fields, bypassing Set, so building from an employee raises no
		/// change notifications.
		/// </summary>
		public mini(employee emp)
		{
			Id = emp.Id;
			_lastName = emp.LastName;
			_firstName = emp.FirstName;
			_department = emp.Department;
		}
		public mini()
		{ }
		string _lastName;
		string _firstName;
		string _department;

		/// <summary>
		/// Name is derived from both parts, so changing either one also raises a change for Name.
		/// </summary>
		public string FirstName { get => _firstName; set { Set(ref _firstName, value); RaisePropertyChanged("Name"); } }

		public string LastName { get => _lastName; set { Set(ref _lastName, value); RaisePropertyChanged("Name"); } }

		/// <summary>
		/// Joins first and last name with one space; a null part counts as empty, leaving a leading
		/// or trailing space.
		/// </summary>
		[JsonIgnore]
		public string Name { get => _firstName + ' ' + _lastName; }

		public string Department { get => _department; set { Set(ref _department, value); } }

	}
}
