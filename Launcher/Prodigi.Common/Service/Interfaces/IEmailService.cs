using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Graph.Models;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces
{
    /// <summary>Sends a mail through the mail service (Microsoft Graph sendMail).</summary>
    public interface IEmailService
    {
        /// <summary>True when the mail service took the message; false on any failure.</summary>
        Task<bool> SendEmailAsync(string subject, ItemBody body, List<Recipient> toRecipients, List<Attachment> attachments);
    }
}
