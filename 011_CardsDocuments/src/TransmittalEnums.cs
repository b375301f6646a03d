using System;

namespace Cards.Documents
{
	/// <summary>
	/// Legacy Transmittal field. Not used by jobSubmittal.
	/// </summary>
	[Obsolete("Legacy Transmittal field. Not used by jobSubmittal.", false)]
	public enum TransmittalDirection
	{
		/// <summary>
		/// The Description text is what gets displayed. It may differ from the member name, as the
		/// next members show.
		/// </summary>
		[System.ComponentModel.Description("SEND")]
		SEND,

		[System.ComponentModel.Description("INCOMING RESPONSE")]
		INCOMINGRESPONSE,

		/// <summary>
		/// The member name is kept exactly as written. Renaming it would break anything that
		/// serializes by name.
		/// </summary>
		[System.ComponentModel.Description("INCOMING NEW")]
		INBCOMINGNEW
	}

	/// <summary>
	/// Legacy Transmittal field. New clients use SubmittalType on jobSubmittal.
	/// </summary>
	[Obsolete("Legacy Transmittal field. New clients use SubmittalType on jobSubmittal.", false)]
	public enum TransmittalType
	{
		/// <summary>
		/// The Description gives the display label. The short member names map to the longer labels
		/// here.
		/// </summary>
		[System.ComponentModel.Description("RFI")]
		RFI,

		[System.ComponentModel.Description("SHOP DRAWINGS")]
		SHOP,

		[System.ComponentModel.Description("DESIGN DRAWINGS")]
		DESIGN,

		[System.ComponentModel.Description("SAMPLES")]
		SAMPLE,

		[System.ComponentModel.Description("SCHEDULE")]
		SCHEDULE
	}
}
