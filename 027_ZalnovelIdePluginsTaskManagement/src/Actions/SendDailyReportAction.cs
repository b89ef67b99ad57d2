/*
 * Builds the daily report through the base Run, then sends the written HTML file as the body of a
 * mail message. The message goes through an SMTP client on port 2525 with SSL and explicit
 * credentials. Exceptions from building or sending the mail are logged as errors and not rethrown,
 * while failures inside base.Run are not caught here.
 */
using System;
using System.Net;
using System.Net.Mail;
using Zalnovel.Meta;
using Zalnovel.Ide.Core;
using System.IO;

namespace Zalnovel.Ide.Plugins.TaskManagement.Actions
{
	/// <summary>
	/// Рассылка ежедневного отчета
	/// </summary>
	internal class SendDailyReportAction : GenerateDailyReportAction
	{
		/// <summary>
		/// Инициализация
		/// </summary>
		/// <param name="date">Дата построения отчета.</param>
		/// <param name="list">Дескриптор списка работ.</param>
		/// <param name="controller">Контроллер IDE.</param>
		public SendDailyReportAction(DateTime date, TaskList list, IIdeController controller) : base(date, list, controller)
		{
		}

		/// <summary>
		/// Исполнение действия
		/// </summary>
		protected override void Run()
		{
			// base.Run must finish first, because it writes and closes the file that
			// GetReportFileName points to.
			base.Run();
			//
			MailMessage m = new MailMessage();
			m.From = new MailAddress("i.ivanov@company.example");
			m.To.Add(new MailAddress("a.kuznetsov@company.example"));
			m.To.Add(new MailAddress("i.ivanov@company.example"));
			m.To.Add(new MailAddress("ap@company.example"));
			try
			{
				SmtpClient c = new SmtpClient();
				c.Port = 2525;
				c.DeliveryMethod = SmtpDeliveryMethod.Network;
				c.UseDefaultCredentials = false;
				c.Host = "mail.company.example";
				c.Credentials = new NetworkCredential("<smtp-user>", "<smtp-password>");
				c.EnableSsl = true;
				//
				m.Subject = "Отчет " + FDateTime.ToString("yyyy.MM.dd");
				m.IsBodyHtml = true;
				// The whole report file is read back as the body, and IsBodyHtml makes mail
				// clients render it as HTML.
				m.Body = File.ReadAllText(GetReportFileName());
				//
				c.Send(m);
			}
			catch (Exception e)
			{
				LoggingStream.RegisterMessage(Severity.Error, e.ToString());
			}
		}
	}
}
