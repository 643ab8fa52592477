// Заменитель фреймворка Rallatro, пространство имен Rallatro.Diag: нештатные ситуации и их журнал.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Rallatro.Core;

namespace Rallatro.Diag
{
	public enum IncidentImportance
	{
		[Description("Нет")] None,
		[Description("Информация")] Info,
		[Description("Предупреждение")] Warning,
		[Description("Ошибка")] Error
	}

	public enum IncidentType
	{
		[Description("Нет связи с прибором")] NoConnection,
		[Description("Нет данных")] NoData,
		[Description("Выход параметра за границы")] ParameterOutOfRange,
		[Description("Нештатная ситуация прибора")] DeviceIncident
	}

	[Flags]
	public enum IncidentInfoFlags
	{
		None = 0,
		ObtainLog = 1
	}

	/// <summary>Запись журнала нештатной ситуации.</summary>
	public class IncidentLogRecord
	{
		public DateTime DateTime { get; set; }
		public string ShortMessage { get; set; }
		public IncidentType Type { get; set; }
	}

	/// <summary>Нештатная ситуация.</summary>
	public class Incident
	{
		public int Id { get; set; }
		public int? MeasurePointId { get; set; }
		public int NodeId { get; set; }
		public string ObjectTitle { get; set; }
		public string Address { get; set; }
		public string Description { get; set; }
		public IncidentType Type { get; set; }
		public IncidentImportance Importance { get; set; }
		public bool IsClosed { get; set; }
		public bool IsNew { get; set; }
		public DateTime StartDateTime { get; set; }
		public DateTime EndDateTime { get; set; }
		public IncidentLogRecord[] Log { get; set; }
	}

	/// <summary>Нештатные ситуации сервера.</summary>
	public class IncidentManager
	{
		internal IncidentManager(RallatroServer server)
		{
			this.server = server;
		}

		private readonly RallatroServer server;

		public Incident[] GetListNew()
		{
			return Incidents().Where(i => i.IsNew).ToArray();
		}

		public Incident[] GetListNewByNodeGroup(int nodeGroupId)
		{
			return InNodeGroup(GetListNew(), nodeGroupId);
		}

		public Incident[] GetList(DateTime start, DateTime end)
		{
			return Incidents().Where(i => i.StartDateTime <= end && i.EndDateTime >= start).ToArray();
		}

		public Incident[] GetListByNodeGroup(DateTime start, DateTime end, int nodeGroupId)
		{
			return InNodeGroup(GetList(start, end), nodeGroupId);
		}

		public Incident GetById(int id, IncidentInfoFlags flags)
		{
			return Incidents().FirstOrDefault(i => i.Id == id);
		}

		/// <summary>Нештатные ситуации сервера; без разрешения на их просмотр сервер отказывает.</summary>
		private IEnumerable<Incident> Incidents()
		{
			if (!server.IsOperationAllowed(OperationID.DataBrowserView))
				throw new Networking.PermissionDeniedException("Нет разрешения на просмотр нештатных ситуаций.");
			return server.State.Incidents;
		}

		private Incident[] InNodeGroup(IEnumerable<Incident> incidents, int nodeGroupId)
		{
			var nodeIds = server.Nodes.GetList(nodeGroupId, NodeInfoFlags.None).Select(n => n.Id).ToList();
			return incidents.Where(i => nodeIds.Contains(i.NodeId)).ToArray();
		}
	}
}
