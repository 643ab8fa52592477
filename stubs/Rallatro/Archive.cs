// Заменитель сервера ЛЭРС УЧЕТ: архивы точек учета. Сервер не опрашивает приборы, поэтому часовые значения
// параметров вычисляются по их описанию в файле данных (среднее значение и суточный размах), а текущие (получасовые),
// суточные и месячные записи, показания и последние данные сервер получает из часовых, как из архива прибора:
// суммы для накапливаемых величин, средние — для остальных. Архив начинается с даты archiveFrom файла данных
// и заканчивается текущим часом; пропуски и недостоверные значения тоже заданы в файле данных.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rallatro.Core;

namespace Rallatro.Data
{
	internal class PointArchive
	{
		/// <summary>Сколько суток хранится архив текущих данных (кроме профиля мощности счетчика электроэнергии).</summary>
		private const int CurrentDays = 3;

		private static readonly string[] Derived = { "T_delta", "M_delta", "V_delta", "Q_delta", "P_delta" };

		internal DateTime From;
		/// <summary>Получасовой профиль мощности счетчика электроэнергии: архив текущих данных начинается с начала архива.</summary>
		internal bool PowerProfile;
		/// <summary>Параметры: среднее часовое значение и относительный суточный размах.</summary>
		internal Dictionary<string, Tuple<double, double>> Parameters = new Dictionary<string, Tuple<double, double>>();
		/// <summary>Показания накапливаемых величин на начало архива.</summary>
		internal Dictionary<string, double> StartTotals = new Dictionary<string, double>();
		/// <summary>Коэффициент трансформации: исходные данные прибора = данные / коэффициент.</summary>
		internal double Ratio = 1;
		internal List<Tuple<DateTime, string[]>> BadHours = new List<Tuple<DateTime, string[]>>();
		internal List<DateTime> MissingHours = new List<DateTime>();

		/// <summary>Накапливаемая величина: за период суммируется, у остальных берется среднее.</summary>
		internal static bool IsIntegral(string name)
		{
			return name == "V" || name == "V_std" || name == "WorkTime" || name.StartsWith("M_") || name.StartsWith("V_") || name.StartsWith("Q_")
				|| name.StartsWith("Ap") || name.StartsWith("An") || name.StartsWith("Rp") || name.StartsWith("Rn");
		}

		/// <summary>Значения параметров за час, начинающийся в hour.</summary>
		internal Dictionary<string, double> Hour(int pointId, DateTime hour)
		{
			var values = new Dictionary<string, double>();
			foreach (var parameter in Parameters)
			{
				double phase = 2 * Math.PI * (hour.Hour + 0.5) / 24 - Math.PI / 2;
				double noise = (Hash(pointId, parameter.Key, hour) - 0.5) * 0.04;
				double value = parameter.Value.Item1 * (1 + parameter.Value.Item2 * Math.Sin(phase) + noise);
				if (parameter.Key == "WorkTime")
					value = 60;
				if (parameter.Key.Length == 2 && "ApAnRpRn".Contains(parameter.Key))
				{
					bool day = hour.Hour >= 7 && hour.Hour < 23;
					values[parameter.Key + "1"] = day ? value : 0;
					values[parameter.Key + "2"] = day ? 0 : value;
					values[parameter.Key + "3"] = 0;
					values[parameter.Key + "4"] = 0;
				}
				else
					values[parameter.Key] = Math.Round(value, 3);
			}
			foreach (var name in Derived)
			{
				string source = name.Substring(0, name.Length - "delta".Length);
				if (values.ContainsKey(source + "in") && values.ContainsKey(source + "out"))
					values[name] = Math.Round(values[source + "in"] - values[source + "out"], 3);
			}
			return values;
		}

		/// <summary>Записи архива за период: значения по именам, маски недостоверных и расчетных значений.</summary>
		internal List<ArchiveRecord> Records(int pointId, DeviceDataType dataType, DateTime start, DateTime end, int reportingHour, int reportingDay, bool absent, bool calculated)
		{
			var result = new List<ArchiveRecord>();
			DateTime now = DateTime.Now, last = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
			switch (dataType)
			{
				case DeviceDataType.Current:
					for (DateTime t = Max(start, PowerProfile ? From : last.AddDays(-CurrentDays)); t <= end && t < now; t = t.AddMinutes(30))
					{
						var record = Period(pointId, t.AddMinutes(-t.Minute), t.AddMinutes(-t.Minute).AddHours(1), absent, calculated);
						if (record == null)
							continue;
						foreach (var key in (record.Values ?? new Dictionary<string, double>()).Keys.Where(IsIntegral).ToList())
							record.Values[key] /= 2;
						record.DateTime = t;
						result.Add(record);
					}
					break;
				case DeviceDataType.Hour:
					for (DateTime t = Max(start, From); t <= end && t < last; t = t.AddHours(1))
						Add(result, Period(pointId, t, t.AddHours(1), absent, calculated));
					break;
				case DeviceDataType.Day:
					for (DateTime t = Max(start.Date, From.Date); t <= end; t = t.AddDays(1))
						if (t.AddDays(1).AddHours(reportingHour) <= last)
							Add(result, Period(pointId, t.AddHours(reportingHour), t.AddDays(1).AddHours(reportingHour), true, true), t);
						else if (absent && t.AddHours(reportingHour) < now)
							result.Add(new ArchiveRecord { DateTime = t });
					break;
				case DeviceDataType.Month:
					var first = new DateTime(From.Year, From.Month, 1);
					for (DateTime t = Max(new DateTime(start.Year, start.Month, 1), first); t <= end; t = t.AddMonths(1))
					{
						DateTime from = t.AddDays(Math.Max(reportingDay, 1) - 1).AddHours(reportingHour);
						if (from.AddMonths(1) <= last && from >= From)
							Add(result, Period(pointId, from, from.AddMonths(1), true, true), t);
						else if (absent && from < now)
							result.Add(new ArchiveRecord { DateTime = t });
					}
					break;
			}
			return result;
		}

		/// <summary>Показания на отметки времени периода (начало каждых суток).</summary>
		internal List<ArchiveRecord> Totals(int pointId, DateTime start, DateTime end)
		{
			var marks = new List<DateTime>();
			for (DateTime t = Max(start.Date, From.Date); t <= end && t <= DateTime.Now; t = t.AddDays(1))
				marks.Add(t);
			return TotalsAt(pointId, marks);
		}

		/// <summary>Показания накапливаемых величин на момент time.</summary>
		internal ArchiveRecord TotalsAt(int pointId, DateTime time)
		{
			return TotalsAt(pointId, new List<DateTime> { time })[0];
		}

		/// <summary>Показания на моменты marks (по возрастанию): показания на начало архива плюс потребление до момента.</summary>
		private List<ArchiveRecord> TotalsAt(int pointId, List<DateTime> marks)
		{
			var result = new List<ArchiveRecord>();
			var values = StartTotals.ToDictionary(p => p.Key, p => p.Value);
			DateTime t = From;
			foreach (DateTime mark in marks)
			{
				for (; t.AddHours(1) <= mark; t = t.AddHours(1))
					foreach (var hour in Hour(pointId, t).Where(h => values.ContainsKey(h.Key)))
						values[hour.Key] += hour.Value;
				result.Add(new ArchiveRecord { DateTime = mark, Values = values.ToDictionary(v => v.Key, v => Math.Round(v.Value, 3)) });
			}
			return result;
		}

		/// <summary>Запись за период [from, to): суммы и средние часовых значений.</summary>
		private ArchiveRecord Period(int pointId, DateTime from, DateTime to, bool absent, bool calculated)
		{
			var hours = new List<Dictionary<string, double>>();
			var record = new ArchiveRecord { DateTime = from, Values = new Dictionary<string, double>() };
			for (DateTime t = from; t < to; t = t.AddHours(1))
			{
				if (MissingHours.Contains(t))
				{
					if (!calculated)
					{
						if (!absent || to - from > TimeSpan.FromHours(1))
							continue;
						record.Values = null;
						return record;
					}
					record.CalculatedValues = -1;
				}
				hours.Add(Hour(pointId, t));
				foreach (var bad in BadHours.Where(b => b.Item1 == t))
					record.BadNames.UnionWith(bad.Item2);
			}
			if (hours.Count == 0)
				return (to - from) > TimeSpan.FromHours(1) || !absent ? null : record;
			foreach (var name in hours[0].Keys)
			{
				double sum = hours.Sum(h => h[name]);
				record.Values[name] = Math.Round(IsIntegral(name) ? sum : sum / hours.Count, 3);
			}
			return record;
		}

		private static void Add(List<ArchiveRecord> records, ArchiveRecord record, DateTime? mark = null)
		{
			if (record == null)
				return;
			if (mark != null)
				record.DateTime = mark.Value;
			records.Add(record);
		}

		private static DateTime Max(DateTime a, DateTime b)
		{
			return a > b ? a : b;
		}

		/// <summary>Псевдослучайное число [0, 1), одно и то же для точки, параметра и часа.</summary>
		private static double Hash(int pointId, string name, DateTime hour)
		{
			unchecked
			{
				uint h = 2166136261;
				foreach (char c in name)
					h = (h ^ c) * 16777619;
				ulong x = h ^ ((ulong)pointId << 32) ^ (ulong)(hour.Ticks / TimeSpan.TicksPerHour) * 0x9E3779B97F4A7C15UL;
				x = (x ^ (x >> 30)) * 0xBF58476D1CE4E5B9UL;
				x = (x ^ (x >> 27)) * 0x94D049BB133111EBUL;
				return ((x ^ (x >> 31)) % 10000) / 10000.0;
			}
		}
	}

	/// <summary>Запись архива: значения параметров по именам (null — запись отсутствует, значений нет).</summary>
	internal class ArchiveRecord
	{
		internal DateTime DateTime;
		internal Dictionary<string, double> Values;
		internal HashSet<string> BadNames = new HashSet<string>();
		internal int CalculatedValues;

		/// <summary>Запись потребления нужного системе точки учета вида; электроэнергия — с учетом вида данных.</summary>
		internal MeasurePointConsumptionRecord ToConsumption(SystemType system, double ratio)
		{
			var record = system == SystemType.Electricity ? new MeasurePointConsumptionRecordElectricity { ResourceKind = ResourceKind.Electricity }
				: system == SystemType.Gas ? new MeasurePointConsumptionRecordGas { ResourceKind = ResourceKind.Gas }
				: (MeasurePointConsumptionRecord)new MeasurePointConsumptionRecordWater { ResourceKind = ResourceKind.Water };
			record.DateTime = DateTime;
			record.CalculatedValues = CalculatedValues;
			Fill(record, ratio);
			record.BadValues = Mask(system);
			return record;
		}

		internal MeasurePointTotalsRecord ToTotals(SystemType system, double ratio)
		{
			var record = system == SystemType.Electricity ? new MeasurePointTotalsRecordElectricity { ResourceKind = ResourceKind.Electricity }
				: system == SystemType.Gas ? new MeasurePointTotalsRecordGas { ResourceKind = ResourceKind.Gas }
				: (MeasurePointTotalsRecord)new MeasurePointTotalsRecordWater { ResourceKind = ResourceKind.Water };
			record.DateTime = DateTime;
			Fill(record, ratio);
			return record;
		}

		private void Fill(object record, double ratio)
		{
			if (Values == null)
				return;
			foreach (var value in Values)
			{
				var property = record.GetType().GetProperty(value.Key);
				if (property != null && property.CanWrite)
					property.SetValue(record, (double?)Math.Round(value.Value / ratio, 3), null);
			}
		}

		private int Mask(SystemType system)
		{
			Type type = system == SystemType.Electricity ? typeof(ElectricRecordValues) : system == SystemType.Gas ? typeof(GasRecordValues) : typeof(WaterRecordValues);
			return BadNames.Where(n => Enum.IsDefined(type, n)).Aggregate(0, (mask, n) => mask | (int)Enum.Parse(type, n));
		}
	}
}
