/*
 * Moves documents through the system text clipboard as JSON. Copy and Cut serialize a document
 * into a wrapper holding its JSON and a cut flag, and Paste reads the text back into that wrapper
 * or straight into a typed document. The wrapper's docType key picks the concrete type when a
 * typed document is rebuilt. Failures while reading or parsing are reported to the current error
 * service without waiting, and the paste then returns null.
 */
using Cards.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;

namespace DorriRio.Services
{
	public static class MyClipboard
	{
		public class ClipboardContents
		{
			private JObject data;
			/// <summary>
			/// Only records whether the contents came from Cut; nothing here removes or changes the
			/// source document.
			/// </summary>
			public bool Cut { get; set; }
			public JObject Data { get => data; set => data = value; }

			public void SetData(Calteto.Repository.IDocument doc)
			{
				Data = JObject.FromObject(doc);
			}
			/// <summary>
			/// Returns null when there is no data, no "docType" key or no resolvable type; a resolved
			/// type that is not T makes the cast throw.
			/// </summary>
			public T GetData<T>() where T : class, Calteto.Repository.IDocument
			{
				if (data != null && data.ContainsKey("docType"))
				{
					var t = Calteto.Repository.GenericsService.DocumentType((string)data["docType"]);
					if (t != null)
					{
						var td = (T)data.ToObject(t);
						if (td != null)
							return td;
					}
				}
				return null;
			}
			public string AsJson()
			{
				return JsonConvert.SerializeObject(this);
			}
		}
		private static string cutid;
		public static void Copy(Calteto.Repository.IDocument doc)
		{
			Clipboard.SetText(GetContents(doc).AsJson());
		}
		private static ClipboardContents GetContents(Calteto.Repository.IDocument doc, bool cut = false)
		{
			return new ClipboardContents()
			{
				Data = JObject.FromObject(doc),
				Cut = cut
			};
		}

		public static void Cut(Calteto.Repository.IDocument doc)
		{
			Clipboard.SetText(GetContents(doc, true).AsJson());
		}
		public static ClipboardContents Paste()
		{
			try
			{
				var text = Clipboard.GetText();
				// Text that isn't valid JSON throws into the catch below, so Paste returns null
				// rather than failing.
				if (text != null)
				{
					var r = JsonConvert.DeserializeObject<ClipboardContents>(text);
					if (r != null) return r;
				}
			}
			catch (Exception e)
			{
				cutid = null;
				_ = Calteto.Services.ErrorServiceFactory.Current.SendAsync(e);
			}

			return null;
		}
		public static T Paste<T>() where T : class, Calteto.Repository.IDocument
		{
			try
			{
				var text = Clipboard.GetText();
				if (text != null)
				{
					var r = JsonConvert.DeserializeObject<ClipboardContents>(text);
					if (r != null)
						return r.GetData<T>();
				}
			}
			catch (Exception e)
			{
				cutid = null;
				_ = Calteto.Services.ErrorServiceFactory.Current.SendAsync(e);
			}
			return null;
		}
	}
}
