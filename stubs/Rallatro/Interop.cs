// Заменитель фреймворка Rallatro, пространства имен Rallatro.Interop, Rallatro.Common и Rallatro.Serialization:
// запросы к серверу по коду операции, их параметры и ответы, набор свойств запроса и его сериализация.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Rallatro.Data;

namespace Rallatro.Common
{
	/// <summary>Набор именованных значений запроса или ответа сервера.</summary>
	[Serializable]
	public class PropertyBag
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public object this[string name]
		{
			get { return values[name]; }
			set { values[name] = value; }
		}

		public bool Contains(string name)
		{
			return values.ContainsKey(name);
		}
	}
}

namespace Rallatro.Serialization
{
	using Rallatro.Common;

	public static class SerializationHelper
	{
		/// <summary>Объект параметров запроса в виде набора свойств.</summary>
		public static PropertyBag ToPropertyBag(this object parameters)
		{
			var result = new PropertyBag();
			result["Type"] = parameters.GetType().FullName;
			result["Params"] = RallatroSerializer.Serialize(parameters);
			return result;
		}

		/// <summary>Объект параметров из набора свойств.</summary>
		public static object FromPropertyBag(PropertyBag bag)
		{
			return RallatroSerializer.Deserialize((byte[])bag["Params"]);
		}
	}

	public static class RallatroSerializer
	{
		public static byte[] Serialize(object value)
		{
			using (var stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, value);
				return stream.ToArray();
			}
		}

		public static object Deserialize(byte[] data)
		{
			using (var stream = new MemoryStream(data))
				return new BinaryFormatter().Deserialize(stream);
		}
	}
}

namespace Rallatro.Interop
{
	/// <summary>Код операции запроса к серверу.</summary>
	public enum Operation
	{
		NodeConsumption = 8201,
		GetMap = 20120
	}

	[Serializable]
	public class NodeConsumptionRequestParameters
	{
		public int NodeId { get; set; }
		public DeviceDataType DataType { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
	}

	/// <summary>Потребление объекта учета: таблицы по типам данных и описание их столбцов.</summary>
	[Serializable]
	public class NodeConsumptionResponse
	{
		public NodeInfo Node { get; set; }
		public DataTable[] Consumption { get; set; }
		public MeasurePoint[] ParamColumns { get; set; }
		public Column[] Columns { get; set; }

		/// <summary>Объект учета, чье потребление в ответе.</summary>
		[Serializable]
		public class NodeInfo
		{
			public string Title { get; set; }
		}

		[Serializable]
		public class MeasurePoint
		{
			public string Title { get; set; }
			public bool Visible { get; set; }
			public Column[] Columns { get; set; }
		}

		[Serializable]
		public class Column
		{
			public string Title { get; set; }
			public string Field { get; set; }
			public bool Visible { get; set; }
			public MeasuredParameter MeasuredParameter { get; set; }
		}
	}

	public enum GetMapAction
	{
		GetMapInfoList,
		GetMapObjectList,
		CheckImageExists,
		GetImage
	}

	[Serializable]
	public class GetMapRequestParameters
	{
		public GetMapAction Action { get; set; }
		public int MapId { get; set; }
		public uint ImageChecksum { get; set; }
		public int ImageLength { get; set; }
	}

	[Serializable]
	public class GetMapResponseParameters
	{
		public MapListItem[] MapList { get; set; }

		[Serializable]
		public class MapListItem
		{
			public int Id { get; set; }
			public string Title { get; set; }
		}
	}

	public enum MapObjectType : byte
	{
		Image,
		Point,
		SimpleRectangle,
		Ellipse,
		Line_Vertical,
		Line_Horizontal,
		Label_MeasurePointValue
	}

	public enum MapObjectAppearanceType : byte
	{
		Default
	}

	/// <summary>Объект мнемосхемы.</summary>
	public class MapObject
	{
		public int Id { get; set; }
		public int MapId { get; set; }
		public MapObjectType Type { get; set; }
		public int MeasurePointId { get; set; }
		public int X { get; set; }
		public int Y { get; set; }
		public int dX { get; set; }
		public int dY { get; set; }
		public string Text { get; set; }
		public string Tag { get; set; }
		public uint? Image { get; set; }
		public string Parameter { get; set; }
		public bool Locked { get; set; }
		public int ZOrder { get; set; }
		public int? NodeSignalingId { get; set; }
		public MapObjectAppearance[] Appearances { get; set; }
	}

	/// <summary>Внешний вид объекта мнемосхемы.</summary>
	public class MapObjectAppearance
	{
		public MapObjectAppearanceType Type { get; set; }
		public int BorderColor { get; set; }
		public byte BorderWidth { get; set; }
		public int FillColor { get; set; }
		public byte TextVAlignment { get; set; }
		public byte TextHAlignment { get; set; }
		public int FontColor { get; set; }
		public float FontSize { get; set; }
		public string FontFamily { get; set; }
		public byte FontStyle { get; set; }
		public bool Visible { get; set; }
		public float Opacity { get; set; }
	}

	public enum EntityOperationType : byte
	{
		Insert,
		Update,
		Delete
	}

	/// <summary>Уведомление сервера об изменении последних данных точки учета.</summary>
	[Serializable]
	public class LastDataChangedNotifyParams
	{
		public int MeasurePointId { get; set; }
		public LastData Consumption { get; set; }

		[Serializable]
		public class LastData
		{
			public double? T_in, T_out, T_cw, T_outdoor, V_in, V_out, M_in, M_out, Q_in, Q_out, Q_delta, P_in, P_out, T, P, V, V_std;
			public double? Ap1, An1, Rp1, Rn1, Ap2, An2, Rp2, Rn2, Ap3, An3, Rp3, Rn3, Ap4, An4, Rp4, Rn4;
		}
	}
}
