// Заменитель сервера ЛЭРС УЧЕТ: мнемосхемы (операция GetMap) — список схем учетной записи, объекты схемы
// и их внешний вид в виде таблиц, проверка и выдача рисунков схемы по контрольной сумме.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Rallatro.Common;
using Rallatro.Core;
using Rallatro.Serialization;

namespace Rallatro.Interop
{
	/// <summary>Мнемосхема сервера.</summary>
	internal class MapData
	{
		internal int Id;
		internal string Title;
		/// <summary>Учетные записи, которым доступна схема.</summary>
		internal string[] Accounts;
		internal List<MapObject> Objects = new List<MapObject>();
	}

	internal static class MapRequest
	{
		internal static PropertyBag Execute(RallatroServer server, PropertyBag request)
		{
			var parameters = (GetMapRequestParameters)SerializationHelper.FromPropertyBag(request);
			var maps = server.State.Maps.Where(m => m.Accounts.Contains(server.Connected.Login)).ToList();
			var response = new PropertyBag();
			byte[] image;
			switch (parameters.Action)
			{
				case GetMapAction.GetMapInfoList:
					return new GetMapResponseParameters
					{
						MapList = maps.Select(m => new GetMapResponseParameters.MapListItem { Id = m.Id, Title = m.Title }).ToArray()
					}.ToPropertyBag();
				case GetMapAction.GetMapObjectList:
					var map = maps.FirstOrDefault(m => m.Id == parameters.MapId);
					if (map == null)
						response["Message"] = "Мнемосхема не найдена: " + parameters.MapId;
					else
					{
						response["MapObject"] = ObjectTable(map.Objects);
						response["Appearance"] = AppearanceTable(map.Objects);
					}
					return response;
				case GetMapAction.CheckImageExists:
					response["ImageLength"] = server.State.MapImages.TryGetValue(parameters.ImageChecksum, out image) ? image.Length : 0;
					return response;
				default:
					if (server.State.MapImages.TryGetValue(parameters.ImageChecksum, out image)
						&& maps.Any(m => m.Id == parameters.MapId && m.Objects.Any(o => o.Image == parameters.ImageChecksum)))
						response["Image"] = image;
					else
						response["Message"] = "Рисунок мнемосхемы не найден.";
					return response;
			}
		}

		private static DataTable ObjectTable(List<MapObject> objects)
		{
			var table = Table("MapObject", "ID", typeof(int), "MapID", typeof(int), "MapObjectTypeID", typeof(byte), "MeasurePointID", typeof(int),
				"X", typeof(int), "Y", typeof(int), "dX", typeof(int), "dY", typeof(int), "Text", typeof(string), "Tag", typeof(string), "Image", typeof(int),
				"Parameter", typeof(string), "Locked", typeof(bool), "ZOrder", typeof(int), "NodeSignalingId", typeof(int));
			foreach (var o in objects)
				table.Rows.Add(o.Id, o.MapId, (byte)o.Type, o.MeasurePointId > 0 ? (object)o.MeasurePointId : DBNull.Value, o.X, o.Y, o.dX, o.dY, o.Text, o.Tag,
					o.Image.HasValue ? (object)unchecked((int)o.Image.Value) : DBNull.Value, (object)o.Parameter ?? DBNull.Value, o.Locked, o.ZOrder,
					(object)o.NodeSignalingId ?? DBNull.Value);
			return table;
		}

		private static DataTable AppearanceTable(List<MapObject> objects)
		{
			var table = Table("Appearance", "MapObjectId", typeof(int), "AppearanceType", typeof(byte), "BorderColor", typeof(int), "BorderWidth", typeof(byte),
				"FillColor", typeof(int), "TextVAlignment", typeof(byte), "TextHAlignment", typeof(byte), "FontColor", typeof(int), "FontSize", typeof(float),
				"FontFamily", typeof(string), "FontStyle", typeof(byte), "Visible", typeof(bool), "Opacity", typeof(float));
			foreach (var o in objects)
				foreach (var a in o.Appearances)
					table.Rows.Add(o.Id, (byte)a.Type, a.BorderColor, a.BorderWidth, a.FillColor, a.TextVAlignment, a.TextHAlignment, a.FontColor, a.FontSize,
						a.FontFamily, a.FontStyle, a.Visible, a.Opacity);
			return table;
		}

		/// <summary>Таблица со столбцами: имя, тип, имя, тип...</summary>
		private static DataTable Table(string name, params object[] columns)
		{
			var table = new DataTable(name);
			for (int i = 0; i < columns.Length; i += 2)
				table.Columns.Add((string)columns[i], (Type)columns[i + 1]);
			return table;
		}

		/// <summary>Контрольная сумма рисунка (CRC-32).</summary>
		internal static uint Checksum(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
			}
			return ~crc;
		}
	}
}
