/*
 * Error service whose overloads all funnel into Send taking an exception. Its async overloads run
 * that call synchronously and hand back an already finished task.
 */
using Calteto.Services;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace DorriRio.Services
{
    public class AppCenterService : IErrorService
    {
        public void Send(Exception ex, string email = null)
		{
		}

		public void Send(string error, string email = null)
		{
			var e = new Exception(error);
			Send(e, email);
		}

		public void Send(IEnumerable<string> errors, string email = null)
		{
			// Errors are joined one per line into a single exception message, so an empty list
			// gives an empty message.
			var m = new StringBuilder();
			foreach (var item in errors)
			{
				m.AppendLine(item);
			}
			var e = new Exception(m.ToString());
			Send(e, email);
		}

		public Task SendAsync(Exception ex)
		{
			Send(ex);
			// The async overloads take no email, so they always send with the default null email.
			return Task.FromResult(0);
		}

		public Task SendAsync(string error)
		{
			Send(error);
			return Task.FromResult(0);
		}

		public Task SendAsync(IEnumerable<string> errors)
		{
			var m = new StringBuilder();
			foreach (var item in errors)
			{
				m.AppendLine(item);
			}
			var e = new Exception(m.ToString());
			return SendAsync(e);
		}

		public void Track(string name, IDictionary<string, string> properties = null)
		{
		}
	}
}
