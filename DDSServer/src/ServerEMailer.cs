using System;
using System.Net.Mail;

using DDSErrorLib;
using WelbeTix;

namespace DDSServer
{
	/// <summary>
	/// Mails the server's notifications (it started, it stopped, the backup-set report) from the server policy's
	/// NotificationFrom to its NotificationTo addresses (';' separated) through its SMTPServer.
	/// With no SMTP server set, nothing is sent.
	/// </summary>
	public class ServerEMailer
	{
		private readonly LBLogger m_log = new LBLogger("ServerEMailer");

		public void SendServerStartEMail()
		{
			Send("ObnoTra Server started", "The ObnoTra backup server on " + Environment.MachineName + " started at " + DateTime.Now.ToString() + ".");
		}

		public void SendServerStopEMail()
		{
			Send("ObnoTra Server stopped", "The ObnoTra backup server on " + Environment.MachineName + " stopped at " + DateTime.Now.ToString() + ".");
		}

		public void SendBackupSetReportEMail(string szSummaryXml)
		{
			Send("ObnoTra Server backup set report", szSummaryXml);
		}

		private void Send(string szSubject, string szBody)
		{
			try
			{
				ServerPolicyManager pm = new ServerPolicyManager(true);
				pm.Load();
				string szServer = pm.GetStringValue("SMTPServer").Trim();
				if (szServer.Length == 0)
				{
					return;
				}
				MailMessage message = new MailMessage();
				message.From = new MailAddress(pm.GetStringValue("NotificationFrom").Trim());
				foreach (string szTo in pm.GetStringValue("NotificationTo").Split(';'))
				{
					if (szTo.Trim().Length > 0)
					{
						message.To.Add(szTo.Trim());
					}
				}
				message.Subject = szSubject;
				message.Body = szBody;
				new SmtpClient(szServer).Send(message);
			}
			catch (Exception ex)
			{
				m_log.LogException(ex);
			}
		}
	}
}
