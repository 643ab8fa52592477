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

		private DateTime archiveFrom;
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
		internal List<Interop.MapData> Maps = new List<Interop.MapData>();
		/// <summary>Рисунки мнемосхем по контрольной сумме.</summary>
		internal Dictionary<uint, byte[]> MapImages = new Dictionary<uint, byte[]>();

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

		internal static ServerData Load(string path)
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
			data.NodeGroups.AddRange(root.Elements("NodeGroup").Select(e => new NodeGroup
			{
				Id = (int)e.Attribute("id"),
				Title = (string)e.Attribute("title"),
				NodeIds = Split((string)e.Attribute("nodes")).Select(int.Parse).ToArray()
			}));
			data.archiveFrom = ParseDate((string)root.Attribute("archiveFrom") ?? "-0d");
			foreach (XElement e in root.Elements().Where(e => e.Name == "Node" || e.Name == "House"))
				data.LoadNode(e);
			foreach (XElement e in root.Elements("Incident"))
				data.LoadIncident(e);
			data.ReportTemplates.AddRange(root.Elements("ReportTemplate").Select(e => new Reports.ReportTemplate
			{
				Id = (int)e.Attribute("id"),
				Title = (string)e.Attribute("title"),
				Type = ParseEnum<Reports.ReportType>((string)e.Attribute("type")),
				Entity = ParseEnum<Reports.ReportEntity>((string)e.Attribute("entity"))
			}));
			foreach (XElement e in root.Elements("Map"))
				data.LoadMap(e);
			return data;
		}

		/// <summary>Мнемосхема: объекты (тип, точка учета, положение и размер, текст метки с параметром) с внешним видом;
		/// рисунок — SVG внутри объекта, цвета — #RRGGBB.</summary>
		private void LoadMap(XElement e)
		{
			var map = new Interop.MapData { Id = (int)e.Attribute("id"), Title = (string)e.Attribute("title"), Accounts = Split((string)e.Attribute("accounts")) };
			foreach (XElement o in e.Elements("Object"))
			{
				XElement svg = o.Elements().FirstOrDefault();
				byte[] image = svg == null ? null : System.Text.Encoding.UTF8.GetBytes(svg.ToString(SaveOptions.DisableFormatting));
				if (image != null)
					MapImages[Interop.MapRequest.Checksum(image)] = image;
				map.Objects.Add(new Interop.MapObject
				{
					Id = map.Id * 1000 + map.Objects.Count + 1,
					MapId = map.Id,
					Type = ParseEnum<Interop.MapObjectType>((string)o.Attribute("type")),
					MeasurePointId = (int?)o.Attribute("measurePoint") ?? 0,
					X = (int)o.Attribute("x"),
					Y = (int)o.Attribute("y"),
					dX = (int?)o.Attribute("dX") ?? 0,
					dY = (int?)o.Attribute("dY") ?? 0,
					Text = (string)o.Attribute("text") ?? "",
					Tag = "",
					Image = image == null ? (uint?)null : Interop.MapRequest.Checksum(image),
					Parameter = (string)o.Attribute("parameter"),
					ZOrder = map.Objects.Count,
					Appearances = new[]
					{
						new Interop.MapObjectAppearance
						{
							Type = Interop.MapObjectAppearanceType.Default,
							FillColor = Color((string)o.Attribute("fill")),
							BorderColor = Color((string)o.Attribute("border")),
							BorderWidth = (byte?)(int?)o.Attribute("borderWidth") ?? 0,
							FontColor = Color((string)o.Attribute("fontColor") ?? "#000000"),
							FontSize = (float?)o.Attribute("fontSize") ?? 10,
							FontFamily = "Tahoma",
							TextVAlignment = 1,
							TextHAlignment = (byte?)(int?)o.Attribute("align") ?? 0,
							Visible = true,
							Opacity = 1
						}
					}
				});
			}
			Maps.Add(map);
		}

		/// <summary>Цвет #RRGGBB как число ARGB; нет цвета — прозрачный.</summary>
		private static int Color(string value)
		{
			return value == null ? 0 : unchecked((int)(0xFF000000 | uint.Parse(value.TrimStart('#'), NumberStyles.HexNumber)));
		}

		private void LoadNode(XElement e)
		{
			var house = e.Name == "House" ? new House { Type = NodeType.MultiApartment } : null;
			Node node = house ?? new Node();
			node.Id = (int)e.Attribute("id");
			node.Title = (string)e.Attribute("title");
			node.Address = (string)e.Attribute("address");
			node.Number = (int?)e.Attribute("number");
			node.Comment = (string)e.Attribute("comment") ?? "";
			node.ResponsibleName = (string)e.Attribute("responsibleName") ?? "";
			node.ResponsiblePhone = (string)e.Attribute("responsiblePhone") ?? "";
			node.Customer = Read(e.Element("Customer"), c => new Customer { Id = (int)c.Attribute("id"), Title = (string)c.Attribute("title"), IsNaturalPerson = (bool?)c.Attribute("isNaturalPerson") ?? false, VatId = (string)c.Attribute("vatId") });
			node.Serviceman = Read(e.Element("Serviceman"), c => new Serviceman { Id = (int)c.Attribute("id"), Name = (string)c.Attribute("name") });
			node.ServiceCompany = Read(e.Element("ServiceCompany"), c => new ServiceCompany { Id = (int)c.Attribute("id"), Title = (string)c.Attribute("title") });
			Nodes.Add(node);
			foreach (XElement p in e.Elements("MeasurePoint"))
				node.MeasurePoints.Add(LoadMeasurePoint(p, new RegularMeasurePoint { Type = MeasurePointType.Regular, Node = node }, node.Title, node.Address));
			if (house == null)
				return;
			foreach (XElement r in e.Elements("Room"))
			{
				var room = new Room
				{
					Id = (int)r.Attribute("id"),
					Title = (string)r.Attribute("title"),
					PersonalAccountNumber = (string)r.Attribute("personalAccountNumber"),
					ResidentCount = (int?)r.Attribute("residentCount") ?? 0,
					Area = (double?)r.Attribute("area") ?? 0,
					Type = ParseEnum<RoomType>((string)r.Attribute("type")),
					House = house
				};
				room.Counters = r.Elements("Counter").Select(LoadEquipment).ToArray();
				room.MeasurePoints = r.Elements("MeasurePoint")
					.Select(p => LoadMeasurePoint(p, new CommunalMeasurePoint { Type = MeasurePointType.Individual, Room = room }, house.Title + ", " + room.Title, house.Address))
					.ToArray();
				house.Rooms.Add(room);
				Rooms.Add(room);
			}
		}

		private MeasurePoint LoadMeasurePoint(XElement e, MeasurePoint point, string ownerTitle, string address)
		{
			point.Id = (int)e.Attribute("id");
			point.Title = (string)e.Attribute("title");
			point.FullTitle = ownerTitle + " — " + point.Title;
			point.Address = (string)e.Attribute("address") ?? address;
			point.SystemType = ParseEnum<SystemType>((string)e.Attribute("systemType"));
			point.Number = (int?)e.Attribute("number");
			point.Comment = (string)e.Attribute("comment") ?? "";
			point.State = ParseEnum<MeasurePointState>((string)e.Attribute("state"));
			point.AutoPoll.CommLinkType = ParseEnum<Poll.CommunicationLink>((string)e.Attribute("commLink"));
			point.IsDoublePipeHotWaterSystem = (bool?)e.Attribute("doublePipe") ?? false;
			point.IsTwoChannels = (bool?)e.Attribute("twoChannels") ?? false;
			point.ReportingHour = (int?)e.Attribute("reportingHour") ?? 0;
			point.ReportingDay = (int?)e.Attribute("reportingDay") ?? 1;
			point.ShowBadValues = (bool?)e.Attribute("showBadValues") ?? false;
			point.ShowCalculatedData = (bool?)e.Attribute("showCalculatedData") ?? false;
			point.DataParameters = Split((string)e.Attribute("parameters"));
			point.Device = Read(e.Element("Device"), d => new Device
			{
				SerialNumber = (string)d.Attribute("serialNumber"),
				DeviceType = new DeviceType { Model = (string)d.Attribute("model"), Title = (string)d.Attribute("title") }
			});
			if (point.Device != null)
				point.Device.EventsData.Records.AddRange(e.Element("Device").Elements("Event").Select(v => new DeviceEventRecord
				{
					StartDateTime = ParseDate((string)v.Attribute("start")),
					EndDateTime = v.Attribute("end") == null ? (DateTime?)null : ParseDate((string)v.Attribute("end")),
					Code = (int)v.Attribute("code"),
					ArchiveType = ParseEnum<DeviceEventArchiveType>((string)v.Attribute("archive")),
					HeatLeadInNumber = (int?)v.Attribute("leadIn") ?? 0,
					Description = v.Value
				}));
			if (e.Attribute("values") != null)
				point.Archive = LoadArchive(e, point.SystemType);
			point.Counter = Read(e.Element("Counter"), LoadEquipment);
			MeasurePoints.Add(point);
			return point;
		}

		/// <summary>Архив точки учета: параметры "имя=среднее~размах", показания на начало архива "имя=значение",
		/// недостоверные значения (Bad) и пропущенные часы (Missing).</summary>
		private Data.PointArchive LoadArchive(XElement e, SystemType systemType)
		{
			var archive = new Data.PointArchive { From = archiveFrom, Ratio = (double?)e.Attribute("ratio") ?? 1,
				PowerProfile = systemType == SystemType.Electricity };
			foreach (var value in Split((string)e.Attribute("values")).Select(v => v.Split('=', '~')))
				archive.Parameters[value[0]] = Tuple.Create(double.Parse(value[1], CultureInfo.InvariantCulture), value.Length > 2 ? double.Parse(value[2], CultureInfo.InvariantCulture) : 0);
			foreach (var value in Split((string)e.Attribute("totals")).Select(v => v.Split('=')))
				archive.StartTotals[value[0]] = double.Parse(value[1], CultureInfo.InvariantCulture);
			foreach (XElement bad in e.Elements("Bad"))
				archive.BadHours.Add(Tuple.Create(ParseDate((string)bad.Attribute("date")), Split((string)bad.Attribute("values"))));
			foreach (XElement missing in e.Elements("Missing"))
				archive.MissingHours.AddRange(Enumerable.Range(0, (int?)missing.Attribute("hours") ?? 1).Select(h => ParseDate((string)missing.Attribute("date")).AddHours(h)));
			return archive;
		}

		private void LoadIncident(XElement e)
		{
			var node = Nodes.First(n => n.Id == (int)e.Attribute("node"));
			var point = MeasurePoints.FirstOrDefault(p => p.Id == (int?)e.Attribute("measurePoint"));
			var incident = new Incident
			{
				Id = (int)e.Attribute("id"),
				NodeId = node.Id,
				MeasurePointId = point == null ? (int?)null : point.Id,
				ObjectTitle = point == null ? node.Title : point.FullTitle,
				Address = point == null ? node.Address : point.Address,
				Type = ParseEnum<IncidentType>((string)e.Attribute("type")),
				Importance = ParseEnum<IncidentImportance>((string)e.Attribute("importance")),
				IsClosed = (bool?)e.Attribute("closed") ?? false,
				IsNew = (bool?)e.Attribute("new") ?? false,
				StartDateTime = ParseDate((string)e.Attribute("start")),
				EndDateTime = ParseDate((string)e.Attribute("end")),
				Description = (string)e.Attribute("description"),
				Log = e.Elements("Log").Select(l => new IncidentLogRecord
				{
					DateTime = ParseDate((string)l.Attribute("date")),
					Type = ParseEnum<IncidentType>((string)e.Attribute("type")),
					ShortMessage = l.Value
				}).ToArray()
			};
			Incidents.Add(incident);
			if (point != null)
				point.IncidentLog.AddRange(incident.Log);
		}

		private static NodeEquipment LoadEquipment(XElement e)
		{
			var equipment = new NodeEquipment
			{
				Id = (int)e.Attribute("id"),
				SerialNumber = (string)e.Attribute("serialNumber"),
				Model = new EquipmentModel
				{
					Id = (int?)e.Attribute("modelId") ?? 0,
					Title = (string)e.Attribute("model"),
					SystemTypes = ParseEnum<SystemType>((string)e.Attribute("systemType"))
				}
			};
			equipment.Totals.AddRange(e.Elements("Totals").Select(t => new CounterTotals
			{
				Date = ParseDate((string)t.Attribute("date")),
				Value1 = (double)t.Attribute("value1"),
				Value2 = (double?)t.Attribute("value2") ?? 0
			}));
			return equipment;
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

		/// <summary>Дата файла данных: абсолютная (yyyy-MM-dd HH:mm) или относительно сегодняшнего дня ("-3d 10:00", "-1m 12:00").</summary>
		internal static DateTime ParseDate(string value)
		{
			if (value.StartsWith("-") || value.StartsWith("+"))
			{
				var parts = value.Split(' ');
				var date = parts[0].EndsWith("m")
					? DateTime.Today.AddMonths(int.Parse(parts[0].TrimEnd('m'), CultureInfo.InvariantCulture))
					: DateTime.Today.AddDays(int.Parse(parts[0].TrimEnd('d'), CultureInfo.InvariantCulture));
				return parts.Length > 1 ? date.Add(TimeSpan.Parse(parts[1], CultureInfo.InvariantCulture)) : date;
			}
			return DateTime.Parse(value, CultureInfo.InvariantCulture);
		}
	}
}
