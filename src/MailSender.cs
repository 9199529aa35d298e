/*
 * Sends plain-text mail over SMTP in three ways. The first SendMail overload takes the host, port
 * and credentials from the caller. SendMail_gmail fixes the server and port and turns on SSL. The
 * three-argument SendMail passes fixed sender details to the private SendEmail, which builds a
 * System.Web.Mail message configured through CDO fields. The string-returning methods report
 * failure by returning exception text instead of throwing.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Windows.Forms;

public class MailSender
{

    /// <summary>
    /// Returns "Successfully" once Send completes. Any exception from building or sending is
    /// caught, and its Message is returned instead. That covers a malformed address in mailTo or
    /// senderId, or an attachment file that cannot be opened. Callers must compare the returned
    /// string to tell success from failure.
    /// </summary>
    public static string SendMail(string mailTo, string mailSubject, string mailToCC, string mailBody, string attachmentFile, string senderId, string senderPassword, string Host, int Port)
    {
        try
        {
            MailMessage objEmail = new MailMessage();
            objEmail.From = new MailAddress(senderId);
            objEmail.Subject = mailSubject;
            objEmail.To.Add(mailTo);
            // CC.Add throws on an empty or null string, so the copy recipient is added only when given.
            if (!string.IsNullOrEmpty(mailToCC))
                objEmail.CC.Add(mailToCC);
            objEmail.IsBodyHtml = true;
            objEmail.Body = mailBody;
            objEmail.IsBodyHtml = false;

            Attachment objAttachment;

            // attachmentFile must not be null, because Trim is called on it without a null check.
            // A null value lands in the catch below and comes back as the exception message.
            if (attachmentFile.Trim() != "")
            {
                objAttachment = new Attachment(attachmentFile);
                objEmail.Attachments.Add(objAttachment);
            }
            SmtpClient mailClient = new SmtpClient();
            mailClient.Host = Host;
            mailClient.Port = Port;
            mailClient.Credentials = new NetworkCredential(senderId, senderPassword);
            objEmail.Priority = System.Net.Mail.MailPriority.High;
            // Timeout is in milliseconds, so Send gives up after one minute.
            mailClient.Timeout = 60000;

            mailClient.Send(objEmail);
            return "Successfully";
        }
        catch (Exception ex)
        {
            return (ex.Message);
        }
    }

    /// <summary>
    /// Follows the same steps as the first SendMail, except that the server, port and SSL are fixed
    /// here. UseDefaultCredentials is cleared before the explicit credential is set.
    /// </summary>
    public static string SendMail_gmail(string mailTo, string mailSubject, string mailToCC, string mailBody, string attachmentFile, string senderId, string senderPassword)
    {
        try
        {
            MailMessage objEmail = new MailMessage();
            objEmail.From = new MailAddress(senderId);
            objEmail.Subject = mailSubject;
            objEmail.To.Add(mailTo);
            if (!string.IsNullOrEmpty(mailToCC))
                objEmail.CC.Add(mailToCC);
            objEmail.IsBodyHtml = true;
            objEmail.Body = mailBody;
            objEmail.IsBodyHtml = false;

            Attachment objAttachment;

            if (attachmentFile.Trim() != "")
            {
                objAttachment = new Attachment(attachmentFile);
                objEmail.Attachments.Add(objAttachment);
            }
            SmtpClient mailClient = new SmtpClient();
            mailClient.Host = "smtp.gmail.com";
            mailClient.Port = 587;
            mailClient.UseDefaultCredentials = false;
            mailClient.Credentials = new NetworkCredential(senderId, senderPassword);
            mailClient.EnableSsl = true;
            objEmail.Priority = System.Net.Mail.MailPriority.High;
            mailClient.Timeout = 60000;

            mailClient.Send(objEmail);
            return "Successfully";
        }
        catch (Exception ex)
        {
            return (ex.Message);
        }
    }
    /// <summary>
    /// Failures are dropped at two levels. SendEmail already turns errors into returned text, and
    /// this overload neither reads that text nor rethrows. Callers therefore get no sign of whether
    /// the mail went out.
    /// </summary>
    public static void SendMail(string mailTo, string mailSubject, string mailBody)
    {
        try
        {
            SendEmail("mailer@sender.example", "YOUR_MAIL_PASSWORD", mailTo, mailSubject, mailBody, "");
        }
        catch
        { }
    }

    private static string SendEmail(string pGmailEmail, string pGmailPassword, string pTo, string pSubject, string pBody, string pAttachmentPath)
    {

        string SendMail = "Successfully";

        // Replace makes one left-to-right pass, so "a,,b" becomes "a,b", but three commas in a row
        // become two.
        pTo = pTo.Replace(",,", ",");
        try
        {
            System.Web.Mail.MailMessage email = new System.Web.Mail.MailMessage();

            email.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserver", "smtp.gmail.com");
            email.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserverport", "465");
            email.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusing", "2");
            email.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", "1");
            email.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername", pGmailEmail);
            email.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword", pGmailPassword);
            email.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpusessl", "true");

            email.From = pGmailEmail;
            email.To = pTo;
            email.Subject = pSubject;
            email.BodyFormat = System.Web.Mail.MailFormat.Text;
            email.Body = pBody;

            // Priority is raised only when an attachment is added; without one the message keeps
            // its default priority.
            if (pAttachmentPath.Trim() != "")
            {
                System.Web.Mail.MailAttachment ObjAttachment = new System.Web.Mail.MailAttachment(pAttachmentPath);
                email.Attachments.Add(ObjAttachment);

                email.Priority = System.Web.Mail.MailPriority.High;
            }

            // SmtpMail.SmtpServer is static, so this value is shared by every caller in the
            // process.
            System.Web.Mail.SmtpMail.SmtpServer = "smtp.gmail.com:465";

            System.Web.Mail.SmtpMail.Send(email);

        }
        catch (Exception ex)
        {
            // ToString keeps the exception type and stack trace, unlike the Message returned by
            // the public methods.
            SendMail = ex.ToString();
        }
        return SendMail;
    }
}
