using System;
using System.Linq;
using System.Net.Mail;

namespace Daldevik.Utility
{
    public static class MailTo
    {
        /// <summary>
        /// A mailto: link with the message's recipients, subject and body, for the default mail
        /// client (Process.Start).
        /// </summary>
        public static string ToUrl(MailMessage message)
        {
            string to = string.Join(",", message.To.Select(o => o.Address));
            return $"mailto:{to}?subject={Uri.EscapeDataString(message.Subject ?? "")}&body={Uri.EscapeDataString(message.Body ?? "")}";
        }
    }
}
