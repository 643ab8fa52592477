// Заменитель сервера ЛЭРС УЧЕТ: запрос потребления объекта учета (операция NodeConsumption).
// Сервер собирает архивы точек учета объекта в таблицы по типам данных: строка — отметка времени,
// столбец — параметр точки учета; столбцы объекта — небаланс масс точек учета с подачей и обраткой.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Rallatro.Common;
using Rallatro.Core;
using Rallatro.Data;
using Rallatro.Serialization;

namespace Rallatro.Interop
{
	internal static class NodeConsumptionRequest
	{
		/// <summary>Параметры, которые сервер отдает в потреблении объекта: измеряемый параметр и заголовок.</summary>
		private static readonly Dictionary<string, Tuple<MeasuredParameter, string>> Parameters = new Dictionary<string, Tuple<MeasuredParameter, string>>
		{
			{ "T_in", P(MeasuredParameter.TemperatureCelsius, "T1") }, { "T_out", P(MeasuredParameter.TemperatureCelsius, "T2") },
			{ "T_delta", P(MeasuredParameter.TemperatureCelsius, "ΔT") }, { "T_cw", P(MeasuredParameter.TemperatureCelsius, "Tхв") },
			{ "T_outdoor", P(MeasuredParameter.TemperatureCelsius, "Tнв") }, { "T", P(MeasuredParameter.TemperatureCelsius, "T") },
			{ "M_in", P(MeasuredParameter.KilogramsMass, "M1") }, { "M_out", P(MeasuredParameter.KilogramsMass, "M2") },
			{ "M_delta", P(MeasuredParameter.KilogramsMass, "ΔM") },
			{ "V_in", P(MeasuredParameter.LitersVolume, "V1") }, { "V_out", P(MeasuredParameter.LitersVolume, "V2") },
			{ "V_delta", P(MeasuredParameter.LitersVolume, "ΔV") }, { "V", P(MeasuredParameter.LitersVolume, "Vраб") },
			{ "V_std", P(MeasuredParameter.LitersVolume, "Vнорм") },
			{ "Q_in", P(MeasuredParameter.Joules, "Q1") }, { "Q_out", P(MeasuredParameter.Joules, "Q2") }, { "Q_delta", P(MeasuredParameter.Joules, "ΔQ") },
			{ "P_in", P(MeasuredParameter.KilogramsPerSquareCentimeter, "P1") }, { "P_out", P(MeasuredParameter.KilogramsPerSquareCentimeter, "P2") },
			{ "P_delta", P(MeasuredParameter.KilogramsPerSquareCentimeter, "ΔP") }, { "P", P(MeasuredParameter.KilogramsPerSquareCentimeter, "P") },
			{ "Ap", P(MeasuredParameter.WattsElectricActive, "∑A+") }, { "An", P(MeasuredParameter.WattsElectricActive, "∑A-") },
			{ "Rp", P(MeasuredParameter.VoltAmperesReactive, "∑R+") }, { "Rn", P(MeasuredParameter.VoltAmperesReactive, "∑R-") }
		};

		private static readonly DeviceDataType[] DataTypes = { DeviceDataType.Current, DeviceDataType.Hour, DeviceDataType.Day, DeviceDataType.Month };

		private static Tuple<MeasuredParameter, string> P(MeasuredParameter parameter, string title)
		{
			return Tuple.Create(parameter, title);
		}

		internal static PropertyBag Execute(RallatroServer server, PropertyBag request)
		{
			var parameters = (NodeConsumptionRequestParameters)SerializationHelper.FromPropertyBag(request);
			var node = server.Nodes.GetById(parameters.NodeId, NodeInfoFlags.Systems);
			if (node == null)
				return new PropertyBag { ["ErrorMessage"] = "Объект учета не найден (ID " + parameters.NodeId + ")." };

			var points = node.Systems.GetAllMeasurePoints()
				.Select(mp => new { Point = mp, Columns = mp.DataParameters.Where(Parameters.ContainsKey).Select(name => Column(mp, name)).ToArray() })
				.ToList();
			// небаланс масс, %: (M1 - M2) / M1 у точек учета с подачей и обраткой
			var balanced = points.Where(p => p.Point.DataParameters.Contains("M_in") && p.Point.DataParameters.Contains("M_out")).Select(p => p.Point).ToList();
			var response = new NodeConsumptionResponse
			{
				Node = new NodeConsumptionResponse.NodeInfo { Title = node.Title },
				ParamColumns = points.Select(p => new NodeConsumptionResponse.MeasurePoint { Title = p.Point.Title, Visible = true, Columns = p.Columns.Select(c => c.Item1).ToArray() }).ToArray(),
				Columns = balanced.Select(mp => new NodeConsumptionResponse.Column { Title = mp.Title, Field = "MP" + mp.Id + "_dM", Visible = true, MeasuredParameter = MeasuredParameter.Throughput }).ToArray()
			};

			var tables = new List<DataTable>();
			foreach (var dataType in DataTypes.Where(t => (parameters.DataType.Normalize() & t) != 0))
			{
				var table = new DataTable(dataType.ToString());
				table.Columns.Add("DataDate", typeof(DateTime));
				table.PrimaryKey = new[] { table.Columns[0] };
				foreach (var column in points.SelectMany(p => p.Columns).Select(c => c.Item1).Concat(response.Columns))
					table.Columns.Add(column.Field, typeof(float));
				foreach (var point in points.Where(p => p.Columns.Length > 0))
					foreach (var record in point.Point.Data.GetConsumption(parameters.StartDate, parameters.EndDate, dataType))
					{
						var row = Row(table, record.DateTime);
						foreach (var column in point.Columns)
							row[column.Item1.Field] = Value(record, column.Item2);
					}
				foreach (var mp in balanced)
					foreach (DataRow row in table.Rows)
					{
						object mass1 = row["MP" + mp.Id + "_M_in"], mass2 = row["MP" + mp.Id + "_M_out"];
						if (mass1 is float && mass2 is float && (float)mass1 != 0)
							row["MP" + mp.Id + "_dM"] = (float)Math.Round(((float)mass1 - (float)mass2) / (float)mass1 * 100, 2);
					}
				tables.Add(table);
			}
			response.Consumption = tables.ToArray();
			return new PropertyBag { ["Params"] = RallatroSerializer.Serialize(response) };
		}

		/// <summary>Столбец параметра точки учета и имя свойства записи архива, откуда берется значение.</summary>
		private static Tuple<NodeConsumptionResponse.Column, string> Column(MeasurePoint point, string name)
		{
			var parameter = Parameters[name];
			return Tuple.Create(new NodeConsumptionResponse.Column { Title = parameter.Item2, Field = "MP" + point.Id + "_" + name, Visible = true, MeasuredParameter = parameter.Item1 }, name);
		}

		private static DataRow Row(DataTable table, DateTime date)
		{
			var row = table.Rows.Find(date);
			if (row != null)
				return row;
			row = table.NewRow();
			row["DataDate"] = date;
			table.Rows.Add(row);
			return row;
		}

		/// <summary>Значение параметра записи; пусто, если записи нет значения.</summary>
		private static object Value(MeasurePointConsumptionRecord record, string name)
		{
			var property = record.GetType().GetProperty(name);
			var value = property == null ? null : (double?)property.GetValue(record, null);
			return value.HasValue ? (object)(float)value.Value : DBNull.Value;
		}
	}
}
