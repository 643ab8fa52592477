// Заменитель фреймворка Rallatro, пространство имен Rallatro.Core: соединение с сервером ЛЭРС УЧЕТ
// (RallatroServer) и его объекты — объекты учета, точки учета, оборудование. Сервер не опрашивает приборы:
// его состояние хранится в памяти и загружается из файла данных (ServerData) при первом соединении.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Rallatro.Administration;
using Rallatro.Common;
using Rallatro.Communal;
using Rallatro.Data;
using Rallatro.Diag;
using Rallatro.Networking;

namespace Rallatro.Core
{
	/// <summary>Соединение с сервером ЛЭРС УЧЕТ.</summary>
	public class RallatroServer
	{
		public RallatroServer()
		{
			Accounts = new AccountManager(this);
			Nodes = new NodeManager(this);
			NodeGroups = new NodeGroupManager(this);
			MeasurePoints = new MeasurePointManager(this);
			Incidents = new IncidentManager(this);
			Rooms = new RoomManager(this);
			Notifications = new NotificationManager(this);
		}

		internal ServerData State { get { return ServerData.Current; } }
		internal Account CurrentAccount { get; private set; }

		public int DefaultRequestTimeout { get; set; }
		public event EventHandler<VersionMismatchEventArgs> VersionMismatch;

		public AccountManager Accounts { get; private set; }
		public NodeManager Nodes { get; private set; }
		public NodeGroupManager NodeGroups { get; private set; }
		public MeasurePointManager MeasurePoints { get; private set; }
		public IncidentManager Incidents { get; private set; }
		public RoomManager Rooms { get; private set; }
		public NotificationManager Notifications { get; private set; }

		public bool IsConnected { get { return CurrentAccount != null; } }
		public RallatroVersion Version { get { return new RallatroVersion(State.Version); } }
		public string Owner { get { return State.Owner; } }
		public LicenseInfo License { get { return State.License; } }

		/// <summary>Соединение с сервером и вход под учетной записью.</summary>
		public void Connect(string address, int port, BasicAuthenticationInfo authenticationInfo)
		{
			ServerData.CheckAddress(address, port);
			var serverVersion = new RallatroVersion(State.Version);
			var clientVersion = new RallatroVersion(typeof(RallatroServer).Assembly.GetName().Version);
			if (serverVersion.ToString() != clientVersion.ToString())
			{
				var args = new VersionMismatchEventArgs();
				if (VersionMismatch != null)
					VersionMismatch(this, args);
				if (!args.Ignore)
					throw new VersionMismatchException(string.Format("Версия сервера ({0}) не совпадает с версией клиента ({1}).", serverVersion, clientVersion), serverVersion, clientVersion);
			}
			string password = SecureStringHelper.ConvertToString(authenticationInfo.Password);
			var account = State.Accounts.FirstOrDefault(a => string.Equals(a.Login, authenticationInfo.UserName, StringComparison.OrdinalIgnoreCase));
			if (account == null || account.Password != password)
				throw new AuthorizationFailedException("Неверное имя входа или пароль.");
			CurrentAccount = account;
		}

		public void Disconnect(int timeout)
		{
			CurrentAccount = null;
		}

		public bool IsPermissionGranted(AccessRight right)
		{
			return CurrentAccount != null && (CurrentAccount.Rights & right) == right;
		}

		public bool IsOperationAllowed(OperationID operation)
		{
			return IsOperationAllowed((int)operation);
		}

		public bool IsOperationAllowed(int operation)
		{
			return CurrentAccount != null && CurrentAccount.Operations.Contains(operation);
		}

		/// <summary>Учетная запись соединения; без соединения — ошибка, как у сервера.</summary>
		internal Account Connected
		{
			get
			{
				if (CurrentAccount == null)
					throw new NoConnectionException("Соединение с сервером ЛЭРС УЧЕТ не установлено.");
				return CurrentAccount;
			}
		}

		/// <summary>Выполнение запроса к серверу по коду операции.</summary>
		public PropertyBag ExecuteRequest(int operation, PropertyBag request, int timeout)
		{
			switch ((Interop.Operation)operation)
			{
				case Interop.Operation.NodeConsumption:
					return Interop.NodeConsumptionRequest.Execute(this, request);
				case Interop.Operation.GetMap:
					return Interop.MapRequest.Execute(this, request);
				default:
					return new PropertyBag { ["Message"] = "Операция не поддерживается сервером: " + operation };
			}
		}

		/// <summary>Подписка на уведомления сервера с кодом операции.</summary>
		public NotificationEntry AddNotification(int operation, int entityType, int entityId, bool enabled, NotificationCallback callback, object userState)
		{
			var entry = new NotificationEntry { Operation = operation, EntityId = entityId, Callback = callback, UserState = userState };
			ServerNotifications.Add(entry);
			return entry;
		}

		public void RemoveNotification(NotificationEntry entry)
		{
			ServerNotifications.Remove(entry);
		}
	}

	public delegate void NotificationCallback(PropertyBag notifyData, object userState);

	/// <summary>Подписка на уведомления сервера.</summary>
	public class NotificationEntry
	{
		internal int Operation;
		internal int EntityId;
		internal NotificationCallback Callback;
		internal object UserState;
	}

	/// <summary>Сведения о лицензии сервера.</summary>
	public class LicenseInfo
	{
		public string LicenseNumber { get; set; }
		public int NodeLicenseCount { get; set; }
		public int NodeLicenseUsed { get; set; }
		public int CommunalPollLicenseCount { get; set; }
		public int CommunalPollLicenseUsed { get; set; }
	}

	[Flags]
	public enum NodeInfoFlags
	{
		None = 0,
		SystemInfo = 1,
		Systems = SystemInfo,
		MeasurePointsInfo = SystemInfo,
		CustomerInfo = 2,
		Customer = CustomerInfo,
		ServicemanInfo = 4,
		ServiceCompanyInfo = 8,
		CommInfo = 16,
		FullRooms = 32
	}

	[Flags]
	public enum MeasurePointInfoFlags
	{
		None = 0,
		SystemInfo = 1,
		Equipment = 2,
		Device = Equipment,
		PollSettings = 4,
		AutoPollInfo = PollSettings
	}

	/// <summary>Тип объекта системы: объект учета или точка учета.</summary>
	public enum ObjectType : byte
	{
		Node = 1,
		MeasurePoint = 2
	}

	public enum NodeType
	{
		[Description("Объект учета")] Regular,
		[Description("Многоквартирный дом")] MultiApartment
	}

	public enum MeasurePointType
	{
		None = 0,
		[Description("Общедомовая")] Regular = 1,
		[Description("Квартирная")] Individual = 2,
		WaterPrivateFlat = Individual
	}

	/// <summary>Состояние точки учета.</summary>
	public enum MeasurePointState
	{
		[Description("Нет данных")] None,
		[Description("Норма")] Normal,
		[Description("Предупреждение")] Warning,
		[Description("Ошибка")] Error
	}

	public class NodeGroup
	{
		public int Id { get; set; }
		public string Title { get; set; }
		internal int[] NodeIds { get; set; }
	}

	public class Customer
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public bool IsNaturalPerson { get; set; }
		public string VatId { get; set; }
	}

	public class Serviceman
	{
		public int Id { get; set; }
		public string Name { get; set; }
	}

	public class ServiceCompany
	{
		public int Id { get; set; }
		public string Title { get; set; }
	}

	/// <summary>Объект учета.</summary>
	public class Node
	{
		public Node()
		{
			Systems = new NodeSystems(this);
		}

		public int Id { get; set; }
		public string Title { get; set; }
		public string Address { get; set; }
		public NodeType Type { get; set; }
		public int? Number { get; set; }
		public string Comment { get; set; }
		public string ResponsibleName { get; set; }
		public string ResponsiblePhone { get; set; }
		public Customer Customer { get; set; }
		public Serviceman Serviceman { get; set; }
		public ServiceCompany ServiceCompany { get; set; }
		public NodeSystems Systems { get; private set; }
		internal List<MeasurePoint> MeasurePoints = new List<MeasurePoint>();
	}

	/// <summary>Системы учета объекта.</summary>
	public class NodeSystems
	{
		internal NodeSystems(Node node)
		{
			this.node = node;
		}

		private readonly Node node;

		public NodeSystem Heat { get { return Get(SystemType.Heat); } }
		public NodeSystem HotWater { get { return Get(SystemType.HotWater); } }
		public NodeSystem ColdWater { get { return Get(SystemType.ColdWater); } }
		public NodeSystem Steam { get { return Get(SystemType.Steam); } }
		public NodeSystem Gas { get { return Get(SystemType.Gas); } }
		public NodeSystem Electricity { get { return Get(SystemType.Electricity); } }

		public MeasurePoint[] GetAllMeasurePoints()
		{
			return node.MeasurePoints.ToArray();
		}

		private NodeSystem Get(SystemType systemType)
		{
			return new NodeSystem { HasMeasurePoints = node.MeasurePoints.Any(mp => mp.SystemType == systemType) };
		}
	}

	public class NodeSystem
	{
		public bool HasMeasurePoints { get; set; }
	}

	public class AutoPollSettings
	{
		public Poll.CommunicationLink CommLinkType { get; set; }
	}

	/// <summary>Точка учета.</summary>
	public class MeasurePoint
	{
		public MeasurePoint()
		{
			Data = new MeasurePointData(this);
			AutoPoll = new AutoPollSettings();
		}

		public int Id { get; set; }
		public string Title { get; set; }
		public string FullTitle { get; set; }
		public string Address { get; set; }
		public SystemType SystemType { get; set; }
		public MeasurePointType Type { get; set; }
		public int? Number { get; set; }
		public string Comment { get; set; }
		public MeasurePointState State { get; set; }
		public bool IsDoublePipeHotWaterSystem { get; set; }
		public bool IsTwoChannels { get; set; }
		public Device Device { get; set; }
		public NodeEquipment Counter { get; set; }
		public AutoPollSettings AutoPoll { get; private set; }
		public string[] DataParameters { get; set; }
		public bool ShowCalculatedData { get; set; }
		public bool ShowBadValues { get; set; }
		public int ReportingHour { get; set; }
		public int ReportingDay { get; set; }
		public MeasurePointData Data { get; private set; }
		internal Node Node { get; set; }
		/// <summary>Объект учета точки; у квартирной точки учета — дом ее квартиры.</summary>
		internal Node Owner { get { return Node ?? (this as CommunalMeasurePoint)?.Room?.House; } }
		internal List<IncidentLogRecord> IncidentLog = new List<IncidentLogRecord>();
		internal PointArchive Archive;

		public IncidentLogRecord[] GetIncidentLog(DateTime start, DateTime end)
		{
			return IncidentLog.Where(r => r.DateTime >= start && r.DateTime <= end).ToArray();
		}
	}

	/// <summary>Общедомовая точка учета объекта.</summary>
	public class RegularMeasurePoint : MeasurePoint
	{
		public Node GetNode(NodeInfoFlags flags)
		{
			return Node;
		}
	}

	/// <summary>Тип прибора учета.</summary>
	public class DeviceType
	{
		public string Model { get; set; }
		public string Title { get; set; }
	}

	/// <summary>Прибор учета (вычислитель).</summary>
	public class Device
	{
		public Device()
		{
			EventsData = new DeviceEventsData();
		}

		public string SerialNumber { get; set; }
		public DeviceType DeviceType { get; set; }
		public DeviceEventsData EventsData { get; private set; }
	}

	/// <summary>Архив событий прибора.</summary>
	public class DeviceEventsData
	{
		internal List<DeviceEventRecord> Records = new List<DeviceEventRecord>();

		public DeviceEventRecord[] GetEvents(DateTime start, DateTime end)
		{
			return Records.Where(r => r.StartDateTime <= end && (r.EndDateTime ?? r.StartDateTime) >= start).ToArray();
		}
	}

	public enum DeviceEventArchiveType
	{
		[Description("Нештатные ситуации")] Incidents,
		[Description("Изменения настроек")] Settings,
		[Description("Питание")] Power
	}

	/// <summary>Событие из архива прибора.</summary>
	public class DeviceEventRecord
	{
		public DateTime? StartDateTime { get; set; }
		public DateTime? EndDateTime { get; set; }
		public int Code { get; set; }
		public string Description { get; set; }
		public DeviceEventArchiveType ArchiveType { get; set; }
		public int HeatLeadInNumber { get; set; }
	}

	public class EquipmentModel
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public SystemType SystemTypes { get; set; }
	}

	/// <summary>Показания счетчика на дату.</summary>
	public class CounterTotals
	{
		public DateTime Date { get; set; }
		public double Value1 { get; set; }
		public double Value2 { get; set; }
	}

	/// <summary>Показания счетчика на начало и конец отчетного месяца.</summary>
	public class CounterReportingMonthTotals
	{
		public CounterTotals StartTotals { get; set; }
		public CounterTotals EndTotals { get; set; }
	}

	/// <summary>Оборудование объекта учета (счетчик).</summary>
	public class NodeEquipment
	{
		public int Id { get; set; }
		public string SerialNumber { get; set; }
		public EquipmentModel Model { get; set; }
		internal List<CounterTotals> Totals = new List<CounterTotals>();

		public void SetTotals(float value1)
		{
			SetTotals(value1, 0);
		}

		/// <summary>Ввод показаний на текущий момент; показание меньше предыдущего сервер не принимает.</summary>
		public void SetTotals(float value1, float value2)
		{
			lock (Totals)
			{
				var last = Totals.OrderBy(t => t.Date).LastOrDefault();
				if (last != null && value1 < last.Value1)
					throw new RallatroException(string.Format("Показание {0} меньше предыдущего показания {1:0.###}, введенного {2:dd.MM.yyyy HH:mm}.", value1, last.Value1, last.Date));
				if (last != null && value2 < last.Value2)
					throw new RallatroException(string.Format("Показание тарифа 2 {0} меньше предыдущего показания {1:0.###}, введенного {2:dd.MM.yyyy HH:mm}.", value2, last.Value2, last.Date));
				Totals.Add(new CounterTotals { Date = DateTime.Now, Value1 = value1, Value2 = value2 });
			}
		}

		/// <summary>Показания на начало отчетного месяца (последние до его начала) и на конец (последние в этом месяце).</summary>
		public CounterReportingMonthTotals GetTotalsForReportingMonth(int year, int month)
		{
			var start = new DateTime(year, month, 1);
			lock (Totals)
				return new CounterReportingMonthTotals
				{
					StartTotals = Totals.Where(t => t.Date < start).OrderBy(t => t.Date).LastOrDefault(),
					EndTotals = Totals.Where(t => t.Date >= start && t.Date < start.AddMonths(1)).OrderBy(t => t.Date).LastOrDefault()
				};
		}

		public override string ToString()
		{
			return Model == null ? SerialNumber : Model.Title + " № " + SerialNumber;
		}
	}

	/// <summary>Объекты учета сервера.</summary>
	public class NodeManager
	{
		internal NodeManager(RallatroServer server)
		{
			this.server = server;
		}

		private readonly RallatroServer server;

		public Node[] GetList()
		{
			return server.State.Nodes.ToArray();
		}

		public Node[] GetList(NodeInfoFlags flags)
		{
			return GetList();
		}

		public Node[] GetList(int? nodeGroupId, NodeInfoFlags flags)
		{
			if (nodeGroupId == null)
				return GetList();
			var group = server.State.NodeGroups.FirstOrDefault(g => g.Id == nodeGroupId);
			return group == null ? new Node[0] : server.State.Nodes.Where(n => group.NodeIds.Contains(n.Id)).ToArray();
		}

		public Node GetById(int id, NodeInfoFlags flags)
		{
			return server.State.Nodes.FirstOrDefault(n => n.Id == id);
		}

		public Node GetByNumber(int number, NodeInfoFlags flags)
		{
			return server.State.Nodes.FirstOrDefault(n => n.Number == number);
		}
	}

	/// <summary>Группы объектов учета.</summary>
	public class NodeGroupManager
	{
		internal NodeGroupManager(RallatroServer server)
		{
			this.server = server;
		}

		private readonly RallatroServer server;

		public NodeGroup[] GetList()
		{
			return server.State.NodeGroups.ToArray();
		}
	}

	/// <summary>Точки учета сервера.</summary>
	public class MeasurePointManager
	{
		internal MeasurePointManager(RallatroServer server)
		{
			this.server = server;
		}

		private readonly RallatroServer server;

		public MeasurePoint[] GetList()
		{
			return server.State.MeasurePoints.ToArray();
		}

		public MeasurePoint[] GetList(MeasurePointType type, MeasurePointInfoFlags flags)
		{
			return server.State.MeasurePoints.Where(mp => type == MeasurePointType.None || mp.Type == type).ToArray();
		}

		public MeasurePoint[] GetListByNodeGroup(int nodeGroupId, MeasurePointType type, MeasurePointInfoFlags flags)
		{
			var nodes = server.Nodes.GetList(nodeGroupId, NodeInfoFlags.None);
			return GetList(type, flags).Where(mp => nodes.Contains(mp.Owner)).ToArray();
		}

		public MeasurePoint[] GetListByNode(int nodeId, MeasurePointInfoFlags flags)
		{
			return server.State.MeasurePoints.Where(mp => mp.Node != null && mp.Node.Id == nodeId).ToArray();
		}

		public MeasurePoint GetById(int id)
		{
			return server.State.MeasurePoints.FirstOrDefault(mp => mp.Id == id);
		}

		public MeasurePoint GetById(int id, MeasurePointInfoFlags flags)
		{
			return GetById(id);
		}

		public MeasurePoint GetByNumber(int number, MeasurePointInfoFlags flags)
		{
			return server.State.MeasurePoints.FirstOrDefault(mp => mp.Number == number);
		}
	}

	/// <summary>Уведомления учетной записи.</summary>
	public class NotificationManager
	{
		internal NotificationManager(RallatroServer server)
		{
			this.server = server;
		}

		private readonly RallatroServer server;

		public Notification[] GetList()
		{
			var login = server.Connected.Login;
			return server.State.Notifications.Where(n => n.Account == login).OrderByDescending(n => n.Date).ToArray();
		}
	}
}
