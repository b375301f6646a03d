/*
 * User account data: a required email, an optional id, password and phone, and a claims list that
 * starts empty rather than null.
 */
using Calteto.Login;
using System.ComponentModel.DataAnnotations;

namespace Cards.Documents
{
    public class UserModel
    {
        public string? Id { get; set; }
        [Required]
        public string Email { get; set; } = default!;
        public string? Password { get; set; }

        public string? Phone { get; set; }

        public IList<ClaimModel> Claims { get; set; } = new List<ClaimModel>();     
    }

}
