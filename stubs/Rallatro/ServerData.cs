// Заменитель сервера ЛЭРС УЧЕТ: состояние сервера в памяти. Загружается из файла данных при первом соединении
// (путь — переменная окружения RALLATRO_SERVER_DATA, иначе ServerData.xml рядом со сборкой) и живет,
// пока работает сайт: изменения, сделанные страницами, сохраняются до его остановки.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using Rallatro.Administration;
using Rallatro.Communal;
using Rallatro.Diag;
using Rallatro.Networking;

namespace Rallatro.Core
{
	internal class ServerData
	{
		private static readonly object syncRoot = new object();
		private static ServerData current;

		internal static ServerData Current
		{
			get
			{
				lock (syncRoot)
				{
					if (current == null)
						current = Load(DataFilePath);
					return current;
				}
			}
		}

		internal static string DataFilePath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("RALLATRO_SERVER_DATA");
				if (!string.IsNullOrEmpty(path))
					return path;
				string assembly = new Uri(typeof(ServerData).Assembly.CodeBase).LocalPath;
				return Path.Combine(Path.GetDirectoryName(assembly), "ServerData.xml");
			}
		}

		internal Version Version;
		internal string Owner;
		internal LicenseInfo License;
		internal List<Account> Accounts = new List<Account>();
		internal List<Notification> Notifications = new List<Notification>();
		internal List<NodeGroup> NodeGroups = new List<NodeGroup>();
		internal List<Node> Nodes = new List<Node>();
		internal List<MeasurePoint> MeasurePoints = new List<MeasurePoint>();
		internal List<Incident> Incidents = new List<Incident>();
		internal List<Room> Rooms = new List<Room>();
		internal List<Reports.ReportTemplate> ReportTemplates = new List<Reports.ReportTemplate>();

		/// <summary>Сервер работает на этой машине: другой адрес дает ошибку соединения.</summary>
		internal static void CheckAddress(string address, int port)
		{
			IPAddress[] addresses;
			try
			{
				addresses = Dns.GetHostAddresses(address);
			}
			catch (Exception)
			{
				addresses = new IPAddress[0];
			}
			var local = NetworkInterface.GetAllNetworkInterfaces().SelectMany(i => i.GetIPProperties().UnicastAddresses).Select(a => a.Address).ToList();
			if (addresses.Length == 0 || !addresses.All(a => IPAddress.IsLoopback(a) || local.Contains(a)))
				throw new ServerConnectionException(string.Format("Не удалось установить соединение с сервером ЛЭРС УЧЕТ {0}:{1}.", address, port));
		}

		private static ServerData Load(string path)
		{
			XElement root = XDocument.Load(path).Root;
			var data = new ServerData
			{
				Version = new Version((string)root.Attribute("version")),
				Owner = (string)root.Attribute("owner"),
				License = Read(root.Element("License"), e => new LicenseInfo
				{
					LicenseNumber = (string)e.Attribute("number"),
					NodeLicenseCount = (int)e.Attribute("nodeCount"),
					NodeLicenseUsed = (int)e.Attribute("nodeUsed"),
					CommunalPollLicenseCount = (int)e.Attribute("communalPollCount"),
					CommunalPollLicenseUsed = (int)e.Attribute("communalPollUsed")
				})
			};
			data.Accounts.AddRange(root.Elements("Account").Select(e => new Account
			{
				Login = (string)e.Attribute("login"),
				Password = (string)e.Attribute("password"),
				DisplayName = (string)e.Attribute("displayName"),
				Description = (string)e.Attribute("description") ?? "",
				Email = (string)e.Attribute("email"),
				Groups = Split((string)e.Attribute("groups")),
				Rights = ParseEnum<AccessRight>((string)e.Attribute("rights")),
				Operations = Split((string)e.Attribute("operations")).Select(o => (int)ParseEnum<OperationID>(o)).ToArray(),
				StartPage = ParseEnum<StartPage>((string)e.Attribute("startPage") ?? "Default"),
				TenantOfficeOnly = (bool?)e.Attribute("tenantOfficeOnly") ?? false
			}));
			data.Notifications.AddRange(root.Elements("Notification").Select((e, i) => new Notification
			{
				Id = i + 1,
				Account = (string)e.Attribute("account"),
				Importance = ParseEnum<Importance>((string)e.Attribute("importance")),
				Date = ParseDate((string)e.Attribute("date")),
				Text = e.Value
			}));
			data.ReportTemplates.AddRange(root.Elements("ReportTemplate").Select(e => new Reports.ReportTemplate
			{
				Id = (int)e.Attribute("id"),
				Title = (string)e.Attribute("title"),
				Type = ParseEnum<Reports.ReportType>((string)e.Attribute("type")),
				Entity = ParseEnum<Reports.ReportEntity>((string)e.Attribute("entity"))
			}));
			return data;
		}

		private static T Read<T>(XElement element, Func<XElement, T> read) where T : class
		{
			return element == null ? null : read(element);
		}

		private static string[] Split(string list)
		{
			return (list ?? "").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>Значение перечисления по именам через запятую (или по числу).</summary>
		private static T ParseEnum<T>(string value)
		{
			return string.IsNullOrWhiteSpace(value) ? default(T) : (T)Enum.Parse(typeof(T), string.Join(",", Split(value)), true);
		}

		/// <summary>Дата файла данных: абсолютная (yyyy-MM-dd HH:mm) или относительно сегодняшнего дня ("-3d 10:00").</summary>
		internal static DateTime ParseDate(string value)
		{
			if (value.StartsWith("-") || value.StartsWith("+"))
			{
				var parts = value.Split(' ');
				var date = DateTime.Today.AddDays(int.Parse(parts[0].TrimEnd('d'), CultureInfo.InvariantCulture));
				return parts.Length > 1 ? date.Add(TimeSpan.Parse(parts[1], CultureInfo.InvariantCulture)) : date;
			}
			return DateTime.Parse(value, CultureInfo.InvariantCulture);
		}
	}
}
