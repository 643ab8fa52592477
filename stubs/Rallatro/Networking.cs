// Заменитель фреймворка Rallatro, пространство имен Rallatro.Networking: соединение с сервером ЛЭРС УЧЕТ,
// его исключения, данные входа и восстановление доступа к учетной записи. Исключения соединения
// не наследуют RallatroException: веб-интерфейс перехватывает их после RallatroException.
using System;
using System.IO;
using System.Linq;
using System.Security;

namespace Rallatro.Networking
{
	public class ServerConnectionException : Exception
	{
		public ServerConnectionException(string message) : base(message) { }
	}

	public class NoConnectionException : Exception
	{
		public NoConnectionException(string message) : base(message) { }
	}

	public class AuthorizationFailedException : Exception
	{
		public AuthorizationFailedException(string message) : base(message) { }
	}

	public class RequestTimeoutException : Exception
	{
		public RequestTimeoutException(string message) : base(message) { }
	}

	public class PermissionDeniedException : Exception
	{
		public PermissionDeniedException(string message) : base(message) { }
	}

	public enum RequestProcessingError
	{
		Unknown,
		TooManySubPointsInReport,
		MonthNotClosedChangeNotAllowed
	}

	public class RequestProcessingException : Exception
	{
		public RequestProcessingException(string message, RequestProcessingError errorCode) : base(message)
		{
			ErrorCode = errorCode;
		}

		public RequestProcessingError ErrorCode { get; private set; }
	}

	public class RequestDisconnectException : Exception
	{
		public RequestDisconnectException(string message, Administration.DisconnectionCode disconnectionCode) : base(message)
		{
			DisconnectionCode = disconnectionCode;
		}

		public Administration.DisconnectionCode DisconnectionCode { get; private set; }
	}

	/// <summary>Версия программы: сервера или клиентской библиотеки.</summary>
	public class RallatroVersion
	{
		public RallatroVersion(Version version)
		{
			this.version = version;
		}

		private readonly Version version;

		public int BuildNumber { get { return version.Build; } }

		public override string ToString()
		{
			return version.ToString();
		}
	}

	public class VersionMismatchException : Exception
	{
		public VersionMismatchException(string message, RallatroVersion serverVersion, RallatroVersion clientVersion) : base(message)
		{
			ServerVersion = serverVersion;
			ClientVersion = clientVersion;
		}

		public RallatroVersion ServerVersion { get; private set; }
		public RallatroVersion ClientVersion { get; private set; }
	}

	public class VersionMismatchEventArgs : EventArgs
	{
		public bool Ignore { get; set; }
	}

	/// <summary>Имя входа и пароль учетной записи.</summary>
	public class BasicAuthenticationInfo
	{
		public BasicAuthenticationInfo(string userName, SecureString password)
		{
			UserName = userName;
			Password = password;
		}

		public string UserName { get; private set; }
		public SecureString Password { get; private set; }
	}

	public static class SecureStringHelper
	{
		public static SecureString ConvertToSecureString(string text)
		{
			var result = new SecureString();
			foreach (char c in text)
				result.AppendChar(c);
			result.MakeReadOnly();
			return result;
		}

		internal static string ConvertToString(SecureString text)
		{
			return new System.Net.NetworkCredential(string.Empty, text).Password;
		}
	}

	/// <summary>
	/// Восстановление доступа к учетной записи: письмо со сбросом пароля на ее адрес электронной почты.
	/// Почтовой службы сервера здесь нет: каждое письмо записывается файлом в папку MailFolder.
	/// </summary>
	public class AccountRecovery
	{
		/// <summary>Папка писем: RALLATRO/Mail в общей папке данных программ (рядом с журналами веб-интерфейса).</summary>
		private static string MailFolder
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RALLATRO", "Mail"); }
		}

		/// <summary>Соединение с сервером без входа под учетной записью.</summary>
		public void ConnectServer(string address, int port)
		{
			Core.ServerData.CheckAddress(address, port);
		}

		/// <summary>Отправка письма для сброса пароля на адрес электронной почты учетной записи.</summary>
		public void RecoverAccount(string login)
		{
			var account = Core.ServerData.Current.Accounts.FirstOrDefault(a => string.Equals(a.Login, login, StringComparison.OrdinalIgnoreCase));
			if (account == null)
				throw new RallatroException(string.Format("Учетная запись с именем входа \"{0}\" не найдена.", login));
			if (string.IsNullOrEmpty(account.Email))
				throw new RallatroException("В параметрах учетной записи не указан адрес электронной почты. Обратитесь к администратору.");
			Directory.CreateDirectory(MailFolder);
			var now = DateTime.Now;
			File.WriteAllText(Path.Combine(MailFolder, string.Format("{0:yyyyMMdd-HHmmss-fff}-{1}.eml", now, account.Login)),
				"To: " + account.Email + "\r\n" +
				"Date: " + now.ToUniversalTime().ToString("R") + "\r\n" +
				"Subject: ЛЭРС УЧЕТ: сброс пароля\r\n" +
				"Content-Type: text/plain; charset=utf-8\r\n\r\n" +
				string.Format("Здравствуйте, {0}!\r\n\r\nПолучен запрос на сброс пароля учетной записи \"{1}\" ({2:dd.MM.yyyy HH:mm}).\r\n" +
					"Чтобы задать новый пароль, обратитесь к администратору ЛЭРС УЧЕТ. Если вы не запрашивали сброс пароля, не отвечайте на это письмо.\r\n",
					account.DisplayName, account.Login, now),
				new System.Text.UTF8Encoding(false));
		}
	}
}
