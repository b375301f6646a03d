/*
 * Offers three ways to report an error: an exception, one message, or several messages.
 */
using Cards.Documents;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cards.Services
{
    public interface IMainErrorService
    {
        Task SendAsync(Exception ex);
        Task SendAsync(string error);
        Task SendAsync(IEnumerable<string> errors);
    }
}
