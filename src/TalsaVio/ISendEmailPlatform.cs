/*
 * Internal platform hook that sends an email carrying a BugReport.
 */
using MiroVia;


namespace TalsaVio
{
    internal interface ISendEmailPlatform
    {
        void SendEmailWithBugReport( string recipientEmail, string title, string body, BugReport report );
    }
}
