/*
 * Sends one mail through the Graph SDK. The base URL and the sending user come from configuration,
 * and no authentication is added. Success is reported as true; any exception is logged and turned
 * into false.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item.SendMail;
using Microsoft.Kiota.Abstractions.Authentication;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Zaltaria.Prodigi.ProdigiCommon.Service
{
    /// <summary>
    /// Posts the message with the Graph SDK to the mail service at the setting Mail:GraphBaseUrl, sending as the user
    /// Mail:UserId.
    /// </summary>
    public sealed class EmailService : IEmailService
    {
        /// <summary>
        /// The configuration keys are read on each send, so a changed configuration value takes
        /// effect on the next mail.
        /// </summary>
        public const string CONFIG_MAIL_GRAPH_BASE_URL = "Mail:GraphBaseUrl";
        public const string CONFIG_MAIL_USER_ID = "Mail:UserId";

        private readonly IConfiguration _configuration;

        public EmailService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public async Task<bool> SendEmailAsync(string subject, ItemBody body, List<Recipient> toRecipients, List<Attachment> attachments)
        {
            try
            {
                // Each send gets its own HttpClient with a 60-second timeout, and it is disposed
                // when the method returns.
                using var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
                // AnonymousAuthenticationProvider adds no authorization header, so the endpoint at
                // the configured base URL must accept unauthenticated requests.
                var client = new GraphServiceClient(httpClient, new AnonymousAuthenticationProvider(), _configuration[CONFIG_MAIL_GRAPH_BASE_URL]);
                // The message is posted as the user named by Mail:UserId, and SaveToSentItems
                // false keeps no copy in that user's sent items.
                await client.Users[_configuration[CONFIG_MAIL_USER_ID]].SendMail.PostAsync(new SendMailPostRequestBody
                {
                    Message = new Message { Subject = subject, Body = body, ToRecipients = toRecipients, Attachments = attachments },
                    SaveToSentItems = false
                });
                return true;
            }
            catch (Exception ex)
            {
                // Every failure, including a timeout or a missing setting, is logged here and
                // becomes false instead of an exception.
                NLogger.Error($"The mail \"{subject}\" could not be sent", ex, ApplicationLogCategories.Service);
                return false;
            }
        }
    }
}
