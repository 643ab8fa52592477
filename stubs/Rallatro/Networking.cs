// Заменитель фреймворка Rallatro, пространство имен Rallatro.Networking: соединение с сервером ЛЭРС УЧЕТ,
// его исключения и данные входа. Исключения соединения не наследуют RallatroException: веб-интерфейс
// перехватывает их после RallatroException.
using System;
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

	/// <summary>Восстановление доступа к учетной записи: письмо со сбросом пароля на ее адрес электронной почты.</summary>
	public class AccountRecovery
	{
		public void ConnectServer(string address, int port)
		{
			throw new NotImplementedException();
		}

		public void RecoverAccount(string login)
		{
			throw new NotImplementedException();
		}
	}
}
