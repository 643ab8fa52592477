// Заменитель фреймворка Rallatro, пространство имен Rallatro.Communal: многоквартирные дома, квартиры
// (помещения) и квартирные точки учета.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Rallatro.Core;

namespace Rallatro.Communal
{
	[Flags]
	public enum RoomInfoFlags
	{
		None = 0,
		Counters = 1
	}

	public enum RoomType
	{
		[Description("Жилое")] Residential,
		[Description("Нежилое")] NonResidential
	}

	/// <summary>Многоквартирный дом.</summary>
	public class House : Node
	{
		public House()
		{
			Rooms = new List<Room>();
		}

		public List<Room> Rooms { get; private set; }

		/// <summary>Обновление сведений о доме с сервера.</summary>
		public void Refresh(NodeInfoFlags flags)
		{
		}
	}

	/// <summary>Помещение (квартира) дома.</summary>
	public class Room
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public string PersonalAccountNumber { get; set; }
		public int ResidentCount { get; set; }
		public double Area { get; set; }
		public RoomType Type { get; set; }
		public MeasurePoint[] MeasurePoints { get; set; }
		public NodeEquipment[] Counters { get; set; }
		internal House House { get; set; }

		public House GetHouse(NodeInfoFlags flags)
		{
			return House;
		}
	}

	/// <summary>Квартирная точка учета.</summary>
	public class CommunalMeasurePoint : MeasurePoint
	{
		internal Room Room { get; set; }

		public Room GetRoom(RoomInfoFlags flags)
		{
			return Room;
		}
	}

	/// <summary>Помещения сервера.</summary>
	public class RoomManager
	{
		internal RoomManager(RallatroServer server)
		{
			this.server = server;
		}

		private readonly RallatroServer server;

		public Room GetById(int id, RoomInfoFlags flags)
		{
			return server.State.Rooms.FirstOrDefault(r => r.Id == id);
		}
	}
}
