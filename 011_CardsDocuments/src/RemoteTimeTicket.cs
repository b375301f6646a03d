/*
 * Extends TimeTicket with owner user and employee ids, both starting as empty strings and written
 * through the inherited Set helper like other document properties.
 */
namespace Cards.Documents
{
   public class RemoteTimeTicket : TimeTicket
   {
      string _ownerUserId = string.Empty;
      string _ownerEmployeeId = string.Empty;

      public string OwnerUserId
      {
         get => _ownerUserId;
         set => Set(ref _ownerUserId, value);
      }

      public string OwnerEmployeeId
      {
         get => _ownerEmployeeId;
         set => Set(ref _ownerEmployeeId, value);
      }
   }
}
