/*
 * Default interface members that report whether any attachments exist and append one, creating the
 * list on first use.
 */
namespace Cards.Documents
{
	public partial interface IHaveAttachments
	{
		bool HasAttachments => Attachments?.Count > 0;

		void AddAttachment(Attachment a)
		{
			if (a is null) return;
			if (Attachments is null) Attachments = new();
			Attachments.Add(a);
			if (this is BaseDocument bd) bd.RaisePropertyChanged(nameof(HasAttachments));
		}
	}
}
