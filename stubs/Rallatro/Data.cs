// Заменитель фреймворка Rallatro, пространство имен Rallatro.Data: типы данных приборов, измеряемые
// параметры, единицы измерения и архивы потребления и показаний точек учета.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Rallatro.Core;

namespace Rallatro.Data
{
	/// <summary>Тип данных прибора (архив). Страницы называют один архив по-разному; значения имен различны,
	/// потому что веб-интерфейс передает перечисление на клиент по именам, а сервер приводит их к одному архиву (Normalize).</summary>
	[Flags]
	public enum DeviceDataType
	{
		None = 0,
		[Description("Текущие")] Current = 1 << 0,
		[Description("Часовые")] Hour = 1 << 1,
		[Description("Суточные")] Day = 1 << 2,
		[Description("Месячные")] Month = 1 << 3,
		Halfhour = 1 << 4,
		Hourly = 1 << 5,
		Daily = 1 << 6,
		Monthly = 1 << 7,
		ConsumptionCurrent = 1 << 8,
		ConsumptionInHours = 1 << 9,
		ConsumptionInDays = 1 << 10,
		ConsumptionInMonths = 1 << 11,
		Invalid = 1 << 12,
		ElectricConsumption = 1 << 13,
		GasConsumption = 1 << 14,
		WaterConsumption = 1 << 15,
		HeatEnergyConsumption = 1 << 16
	}

	internal static class DeviceDataTypeExtensions
	{
		/// <summary>Архивы, названные именами типа данных: синонимы приводятся к Current, Hour, Day, Month.</summary>
		internal static DeviceDataType Normalize(this DeviceDataType dataType)
		{
			var result = dataType & (DeviceDataType.Current | DeviceDataType.Hour | DeviceDataType.Day | DeviceDataType.Month);
			if ((dataType & (DeviceDataType.Halfhour | DeviceDataType.ConsumptionCurrent)) != 0) result |= DeviceDataType.Current;
			if ((dataType & (DeviceDataType.Hourly | DeviceDataType.ConsumptionInHours)) != 0) result |= DeviceDataType.Hour;
			if ((dataType & (DeviceDataType.Daily | DeviceDataType.ConsumptionInDays)) != 0) result |= DeviceDataType.Day;
			if ((dataType & (DeviceDataType.Monthly | DeviceDataType.ConsumptionInMonths)) != 0) result |= DeviceDataType.Month;
			return result;
		}
	}

	/// <summary>Измеряемый параметр. Страницы называют одну величину по-разному: такие имена — синонимы с одним значением,
	/// чтобы таблица и график читали одни столбцы одинаково (имена, которые один switch перечисляет вместе, различны).</summary>
	public enum MeasuredParameter
	{
		Default,
		T, T_cw, T_outdoor, T_delta, M, Q, P, P_delta, P_cw, WorkTime, Ap, Rp, V, V_delta, V_std,
		TemperatureCw, TemperatureOutdoor, TimeWork, PressureCw, PressureMgVus, HeatMgVus,
		PrimitiveTimer, WorkingOff, TemperatureArctic1, TemperatureArctic2, PressureArctic1, PressureArctic2,
		Throughput, TemperatureCelsius, TemperatureCelsiusAfterCorrect, TemperatureCelsiusBeforeCorrect, KilogramsMass,
		LitersVolume, Joules, JoulesAccumulated, KilogramsPerSquareCentimeter, KilogramsPerSquareCentimeterAbsolute,
		KilogramsPerSquareCentimeterDifferential, WattsElectricActive, VoltAmperesReactive, CubeMetersDay, CubeMetersHour, Density,
		Humidity, hvs_Vl, ColdWaterSupply, HotWaterSupply, hvs_P1, hvs_P3, SoundSpeed, Active_Plus, Reactive_Plus, WaterColumn, Time,
		Temperature = TemperatureCelsius,
		Mass = KilogramsMass,
		Volume = LitersVolume, VolumeAccounting = LitersVolume,
		Heat = Joules, HeatEnergy = Joules,
		Pressure = KilogramsPerSquareCentimeter,
		ElectricActive = WattsElectricActive, EnergyActive = WattsElectricActive,
		ElectricReactive = VoltAmperesReactive, EnergyReactive = VoltAmperesReactive
	}

	/// <summary>Единица измерения.</summary>
	public enum Unit
	{
		[Description("°C")] Celcium,
		[Description("°C")] C,
		[Description("°C")] CELSIUS,
		[Description("т")] Ton,
		[Description("т")] T,
		[Description("т")] KILOGRAMS,
		[Description("Гкал")] GigaCalorie,
		[Description("Гкал")] GIGA_CALORIE,
		[Description("ккал")] KCal,
		[Description("мбар")] MilliBar,
		[Description("бар")] Bar,
		[Description("кгс/см²")] KILOGRAMS_PER_SQUARE_CENTIMETER,
		[Description("мин")] Minute,
		[Description("ч")] Hour,
		[Description("кВт·ч")] KiloWattHour,
		[Description("кВт·ч")] KWh,
		[Description("кВт·ч")] KILOWATT_HOUR,
		[Description("квар·ч")] KiloVarHour,
		[Description("квар·ч")] KVArh,
		[Description("квар·ч")] KILOAMPERES_HOUR,
		[Description("м³")] CubicMeter,
		[Description("м³")] m3,
		[Description("м³")] CUBE_METERS,
		[Description("м³/ч")] CubicMeterPerHour,
		[Description("м³/ч")] CUBE_METERS_HOUR,
		[Description("м³/сут")] CUBE_METERS_DAY,
		[Description("нм³")] NormalCubicMeter,
		[Description("кг/м³")] KILOGRAMS_PER_CUBE_METER,
		[Description("м/с")] ms,
		[Description("м вод. ст.")] mWaterColumn
	}

	public enum ResourceKind
	{
		Water,
		Gas,
		Electricity
	}

	/// <summary>Вид данных электроэнергии: с учетом коэффициентов трансформации или исходные данные прибора.</summary>
	public enum ElectricDataKind
	{
		Real,
		Consumption = Real,
		Raw
	}

	public enum ElectricPowerAveraging
	{
		NotSet,
		ThirtyMinutes,
		Hour,
		Day
	}

	/// <summary>Значения записи электроэнергии (маска недостоверных и расчетных значений). Имена полей записи — синонимы.</summary>
	[Flags]
	public enum ElectricRecordValues
	{
		Tariff1_A_Positive = 1 << 0, Tariff1_A_Negative = 1 << 1, Tariff1_R_Positive = 1 << 2, Tariff1_R_Negative = 1 << 3,
		Tariff2_A_Positive = 1 << 4, Tariff2_A_Negative = 1 << 5, Tariff2_R_Positive = 1 << 6, Tariff2_R_Negative = 1 << 7,
		Tariff3_A_Positive = 1 << 8, Tariff3_A_Negative = 1 << 9, Tariff3_R_Positive = 1 << 10, Tariff3_R_Negative = 1 << 11,
		Tariff4_A_Positive = 1 << 12, Tariff4_A_Negative = 1 << 13, Tariff4_R_Positive = 1 << 14, Tariff4_R_Negative = 1 << 15,
		Ap1 = Tariff1_A_Positive, An1 = Tariff1_A_Negative, Rp1 = Tariff1_R_Positive, Rn1 = Tariff1_R_Negative,
		Ap2 = Tariff2_A_Positive, An2 = Tariff2_A_Negative, Rp2 = Tariff2_R_Positive, Rn2 = Tariff2_R_Negative,
		Ap3 = Tariff3_A_Positive, An3 = Tariff3_A_Negative, Rp3 = Tariff3_R_Positive, Rn3 = Tariff3_R_Negative,
		Ap4 = Tariff4_A_Positive, An4 = Tariff4_A_Negative, Rp4 = Tariff4_R_Positive, Rn4 = Tariff4_R_Negative,
		All = (1 << 16) - 1
	}

	/// <summary>Значения записи газа. Имена полей записи — синонимы.</summary>
	[Flags]
	public enum GasRecordValues
	{
		Temperature = 1, Pressure = 2, Volume = 4, VolumeStd = 8, WorkTime = 16,
		T = Temperature, P = Pressure, V = Volume, V_std = VolumeStd,
		All = 31
	}

	/// <summary>Значения записи воды и тепла. Имена полей записи — синонимы.</summary>
	[Flags]
	public enum WaterRecordValues
	{
		Temperature_In = 1 << 0, Temperature_Out = 1 << 1, TemperatureCold = 1 << 2, TemperatureOutdoor = 1 << 3,
		Mass_In = 1 << 4, Mass_Out = 1 << 5, Heat_In = 1 << 6, Heat_Out = 1 << 7, Heat_Delta = 1 << 8,
		Pressure_In = 1 << 9, Pressure_Out = 1 << 10, Volume_In = 1 << 11, Volume_Out = 1 << 12, WorkTime = 1 << 13,
		T_in = Temperature_In, T_out = Temperature_Out, T_cw = TemperatureCold, T_outdoor = TemperatureOutdoor,
		M_in = Mass_In, M_out = Mass_Out, Q_in = Heat_In, Q_out = Heat_Out, Q_delta = Heat_Delta,
		P_in = Pressure_In, P_out = Pressure_Out, V_in = Volume_In, V_out = Volume_Out,
		All = (1 << 14) - 1
	}

	/// <summary>Запись потребления точки учета за интервал архива.</summary>
	public class MeasurePointConsumptionRecord
	{
		public DateTime DateTime { get; set; }
		public ResourceKind ResourceKind { get; set; }
		/// <summary>Маска недостоверных значений записи.</summary>
		public int BadValues { get; set; }
		public int BadValuesInt { get { return BadValues; } }
		/// <summary>Маска расчетных значений записи.</summary>
		public int CalculatedValues { get; set; }
	}

	public class MeasurePointConsumptionRecordElectricity : MeasurePointConsumptionRecord
	{
		/// <summary>Сумма значений по тарифам; пусто, если пусты все.</summary>
		internal static double? Sum(params double?[] values)
		{
			return values.All(v => v == null) ? null : values.Sum();
		}

		public double? Ap1 { get; set; }
		public double? An1 { get; set; }
		public double? Rp1 { get; set; }
		public double? Rn1 { get; set; }
		public double? Ap2 { get; set; }
		public double? An2 { get; set; }
		public double? Rp2 { get; set; }
		public double? Rn2 { get; set; }
		public double? Ap3 { get; set; }
		public double? An3 { get; set; }
		public double? Rp3 { get; set; }
		public double? Rn3 { get; set; }
		public double? Ap4 { get; set; }
		public double? An4 { get; set; }
		public double? Rp4 { get; set; }
		public double? Rn4 { get; set; }
		public double? Ap { get { return Sum(Ap1, Ap2, Ap3, Ap4); } }
		public double? An { get { return Sum(An1, An2, An3, An4); } }
		public double? Rp { get { return Sum(Rp1, Rp2, Rp3, Rp4); } }
		public double? Rn { get { return Sum(Rn1, Rn2, Rn3, Rn4); } }
	}

	public class MeasurePointConsumptionRecordGas : MeasurePointConsumptionRecord
	{
		public double? WorkTime { get; set; }
		public double? T { get; set; }
		public double? T_outdoor { get; set; }
		public double? P { get; set; }
		public double? V { get; set; }
		public double? V_std { get; set; }
	}

	public class MeasurePointConsumptionRecordWater : MeasurePointConsumptionRecord
	{
		public double? WorkTime { get; set; }
		public double? T_in { get; set; }
		public double? T_out { get; set; }
		public double? T_delta { get; set; }
		public double? T_cw { get; set; }
		public double? T_outdoor { get; set; }
		public double? M_in { get; set; }
		public double? M_out { get; set; }
		public double? M_delta { get; set; }
		public double? Q_in { get; set; }
		public double? Q_out { get; set; }
		public double? Q_delta { get; set; }
		public double? P_in { get; set; }
		public double? P_out { get; set; }
		public double? P_delta { get; set; }
		public double? V_in { get; set; }
		public double? V_out { get; set; }
		public double? V_delta { get; set; }
	}

	public class MeasurePointConsumptionRecordCollection : List<MeasurePointConsumptionRecord>
	{
		public MeasurePointConsumptionRecordCollection(IEnumerable<MeasurePointConsumptionRecord> records) : base(records) { }
	}

	/// <summary>Показания точки учета на момент времени.</summary>
	public class MeasurePointTotalsRecord
	{
		public DateTime DateTime { get; set; }
		public ResourceKind ResourceKind { get; set; }
		public int BadValues { get; set; }
		public int CalculatedValues { get; set; }
	}

	public class MeasurePointTotalsRecordElectricity : MeasurePointTotalsRecord
	{
		private static double? Sum(params double?[] values)
		{
			return MeasurePointConsumptionRecordElectricity.Sum(values);
		}

		public double? Ap1 { get; set; }
		public double? An1 { get; set; }
		public double? Rp1 { get; set; }
		public double? Rn1 { get; set; }
		public double? Ap2 { get; set; }
		public double? An2 { get; set; }
		public double? Rp2 { get; set; }
		public double? Rn2 { get; set; }
		public double? Ap3 { get; set; }
		public double? An3 { get; set; }
		public double? Rp3 { get; set; }
		public double? Rn3 { get; set; }
		public double? Ap4 { get; set; }
		public double? An4 { get; set; }
		public double? Rp4 { get; set; }
		public double? Rn4 { get; set; }
		public double? Ap { get { return Sum(Ap1, Ap2, Ap3, Ap4); } }
		public double? An { get { return Sum(An1, An2, An3, An4); } }
		public double? Rp { get { return Sum(Rp1, Rp2, Rp3, Rp4); } }
		public double? Rn { get { return Sum(Rn1, Rn2, Rn3, Rn4); } }
	}

	public class MeasurePointTotalsRecordGas : MeasurePointTotalsRecord
	{
		public double? WorkTime { get; set; }
		public double? V_std { get; set; }
		public double? V { get; set; }
	}

	public class MeasurePointTotalsRecordWater : MeasurePointTotalsRecord
	{
		public double? WorkTime { get; set; }
		public double? M_in { get; set; }
		public double? M_out { get; set; }
		public double? Q_in { get; set; }
		public double? Q_out { get; set; }
		public double? Q_delta { get; set; }
		public double? V_in { get; set; }
		public double? V_out { get; set; }
	}

	public class MeasurePointTotalsRecordCollection : List<MeasurePointTotalsRecord>
	{
		public MeasurePointTotalsRecordCollection(IEnumerable<MeasurePointTotalsRecord> records) : base(records) { }
	}

	/// <summary>Последние данные точки учета: значения параметров по их именам.</summary>
	public class MeasurePointLastConsumptionRecord
	{
		public DateTime DateTime { get; set; }
		internal Dictionary<string, double?> Values = new Dictionary<string, double?>();

		public double? GetValue(string parameter)
		{
			if (!Values.ContainsKey(parameter))
				throw new ArgumentOutOfRangeException("parameter", parameter, "Параметр не поддерживается.");
			return Values[parameter];
		}
	}

	public class MeasurePointLastTotalsRecord : MeasurePointLastConsumptionRecord
	{
	}

	/// <summary>Запись профиля мощности.</summary>
	public class MeasurePointElectricPowerRecord
	{
		public DateTime DateTime { get; set; }
		public double? P { get; set; }
		public double? Q { get; set; }
	}

	public class MeasurePointElectricPowerRecordCollection : List<MeasurePointElectricPowerRecord>
	{
	}

	public class MeasurePointGetConsumptionOptions
	{
		public DeviceDataType DataTypesMask { get; set; }
		public bool IncludeAbsentRecords { get; set; }
		public bool IncludeCalculatedRecords { get; set; }
		public ElectricDataKind ElectricDataKind { get; set; }
	}

	public class MeasurePointGetTotalsOptions
	{
		public ElectricDataKind ElectricDataKind { get; set; }
		public bool IncludeCalculatedRecords { get; set; }
	}

	/// <summary>Потребление точки учета по типам данных.</summary>
	public class MeasurePointConsumption
	{
		internal Dictionary<DeviceDataType, MeasurePointConsumptionRecordCollection> Records = new Dictionary<DeviceDataType, MeasurePointConsumptionRecordCollection>();

		public MeasurePointConsumptionRecordCollection Get(DeviceDataType dataType)
		{
			return Records[dataType.Normalize()];
		}
	}

	/// <summary>Данные точки учета: архивы потребления, показания, последние данные.</summary>
	public class MeasurePointData
	{
		internal MeasurePointData(MeasurePoint measurePoint)
		{
			this.measurePoint = measurePoint;
		}

		private readonly MeasurePoint measurePoint;

		private PointArchive Archive { get { return measurePoint.Archive ?? new PointArchive { From = DateTime.MaxValue }; } }

		/// <summary>Потребление за период по архиву типа данных. Типы данных ресурсов — суточное потребление ресурса,
		/// пустое для точки учета другой системы.</summary>
		public MeasurePointConsumptionRecordCollection GetConsumption(DateTime start, DateTime end, DeviceDataType dataType)
		{
			var archive = dataType.Normalize();
			if (archive != DeviceDataType.None)
				return Consumption(start, end, archive, false, false, 1);
			var system = measurePoint.SystemType;
			bool resource = dataType == DeviceDataType.ElectricConsumption ? system == SystemType.Electricity
				: dataType == DeviceDataType.GasConsumption ? system == SystemType.Gas
				: dataType == DeviceDataType.WaterConsumption ? system == SystemType.HotWater || system == SystemType.ColdWater
				: dataType == DeviceDataType.HeatEnergyConsumption && (system == SystemType.Heat || system == SystemType.Steam);
			return resource ? Consumption(start, end, DeviceDataType.Day, false, false, 1) : new MeasurePointConsumptionRecordCollection(new MeasurePointConsumptionRecord[0]);
		}

		public MeasurePointConsumption GetConsumption(DateTime start, DateTime end, MeasurePointGetConsumptionOptions options)
		{
			var result = new MeasurePointConsumption();
			double ratio = options.ElectricDataKind == ElectricDataKind.Raw ? Archive.Ratio : 1;
			foreach (DeviceDataType dataType in new[] { DeviceDataType.Current, DeviceDataType.Hour, DeviceDataType.Day, DeviceDataType.Month })
				if ((options.DataTypesMask.Normalize() & dataType) != 0)
					result.Records[dataType] = Consumption(start, end, dataType, options.IncludeAbsentRecords, options.IncludeCalculatedRecords, ratio);
			return result;
		}

		private MeasurePointConsumptionRecordCollection Consumption(DateTime start, DateTime end, DeviceDataType dataType, bool absent, bool calculated, double ratio)
		{
			return new MeasurePointConsumptionRecordCollection(Archive.Records(measurePoint.Id, dataType, start, end, measurePoint.ReportingHour, measurePoint.ReportingDay, absent, calculated)
				.Select(r => r.ToConsumption(measurePoint.SystemType, ratio)));
		}

		public MeasurePointTotalsRecordCollection GetTotals(DateTime start, DateTime end)
		{
			return GetTotals(start, end, new MeasurePointGetTotalsOptions());
		}

		/// <summary>Показания на начало каждых суток периода.</summary>
		public MeasurePointTotalsRecordCollection GetTotals(DateTime start, DateTime end, MeasurePointGetTotalsOptions options)
		{
			double ratio = options.ElectricDataKind == ElectricDataKind.Raw ? Archive.Ratio : 1;
			return new MeasurePointTotalsRecordCollection(Archive.Totals(measurePoint.Id, start, end).Select(r => r.ToTotals(measurePoint.SystemType, ratio)));
		}

		/// <summary>Последняя часовая запись архива; null, если архива нет.</summary>
		public MeasurePointLastConsumptionRecord GetLastConsumption()
		{
			var now = DateTime.Now;
			var hour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
			var last = Archive.Records(measurePoint.Id, DeviceDataType.Hour, hour.AddHours(-2), hour, 0, 1, false, false).LastOrDefault();
			if (last == null)
				return null;
			var record = new MeasurePointLastConsumptionRecord { DateTime = last.DateTime };
			Fill(record, last.Values);
			// мощность за последний час: энергия за час, кВт·ч / 1 ч
			foreach (var power in new[] { "Pp:Ap", "Pn:An", "Qp:Rp", "Qn:Rn" }.Select(p => p.Split(':')))
				if (record.Values.ContainsKey(power[1]))
					record.Values[power[0]] = record.Values[power[1]];
			return record;
		}

		/// <summary>Показания на текущий час; null, если архива нет.</summary>
		public MeasurePointLastTotalsRecord GetLastTotals()
		{
			if (Archive.From > DateTime.Now)
				return null;
			var now = DateTime.Now;
			var totals = Archive.TotalsAt(measurePoint.Id, new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0));
			var record = new MeasurePointLastTotalsRecord { DateTime = totals.DateTime };
			Fill(record, totals.Values);
			return record;
		}

		/// <summary>Значения последних данных: параметры архива и суммы электроэнергии по тарифам (Ap, An, Rp, Rn).</summary>
		private static void Fill(MeasurePointLastConsumptionRecord record, Dictionary<string, double> values)
		{
			foreach (var value in values)
				record.Values[value.Key] = value.Value;
			foreach (var name in new[] { "Ap", "An", "Rp", "Rn" })
				if (values.ContainsKey(name + "1"))
					record.Values[name] = Math.Round(Enumerable.Range(1, 4).Sum(i => values[name + i]), 3);
		}

		/// <summary>Профиль мощности за период: средняя мощность интервала (энергия за интервал / его длительность), кВт и квар.</summary>
		public MeasurePointElectricPowerRecordCollection GetElectricPower(DateTime start, DateTime end, ElectricDataKind kind, ElectricPowerAveraging averaging)
		{
			var result = new MeasurePointElectricPowerRecordCollection();
			foreach (var interval in Energy(start, end, kind, averaging))
				result.Add(new MeasurePointElectricPowerRecord
				{
					DateTime = interval.Item1,
					P = Math.Round(interval.Item3["Ap"] / interval.Item2.TotalHours, 3),
					Q = Math.Round(interval.Item3["Rp"] / interval.Item2.TotalHours, 3)
				});
			return result;
		}

		/// <summary>
		/// Документ XML 80020 (макет обмена данными коммерческого учета): энергия интервалов периода по каналам
		/// 01 — A+, 02 — A-, 03 — R+, 04 — R- (кВт·ч, квар·ч, целые); ИНН — потребителя объекта учета. Null, если данных нет.
		/// </summary>
		public byte[] ExportElectricPowerToXml80020(DateTime start, DateTime end, ElectricDataKind kind, ElectricPowerAveraging averaging)
		{
			var intervals = Energy(start, end, kind, averaging);
			if (intervals.Count == 0)
				return null;
			Node node = measurePoint.Owner;
			var customer = node?.Customer ?? new Customer();
			Func<DateTime, string> time = t => t.ToString("HHmm", System.Globalization.CultureInfo.InvariantCulture);
			var channels = new[] { "01:Ap:Активная энергия, прием", "02:An:Активная энергия, отдача", "03:Rp:Реактивная энергия, прием", "04:Rn:Реактивная энергия, отдача" }
				.Select(c => c.Split(':'))
				.Select(c => new XElement("measuringchannel", new XAttribute("code", c[0]), new XAttribute("desc", c[2]),
					intervals.Select(i => new XElement("period", new XAttribute("start", time(i.Item1)), new XAttribute("end", time(i.Item1 + i.Item2)),
						new XElement("value", Math.Round(i.Item3[c[1]], MidpointRounding.AwayFromZero))))));
			var message = new XElement("message", new XAttribute("class", "80020"), new XAttribute("version", "2"), new XAttribute("number", "1"),
				new XElement("datetime",
					new XElement("timestamp", DateTime.Now.ToString("yyyyMMddHHmmss")),
					new XElement("daylightsavingtime", "0"),
					new XElement("day", start.ToString("yyyyMMdd"))),
				new XElement("sender", new XElement("inn", customer.VatId), new XElement("name", customer.Title)),
				new XElement("area", new XElement("inn", customer.VatId), new XElement("name", node?.Title),
					new XElement("measuringpoint", new XAttribute("code", measurePoint.Id), new XAttribute("name", measurePoint.FullTitle), channels)));
			using (var stream = new System.IO.MemoryStream())
			{
				using (var writer = System.Xml.XmlWriter.Create(stream, new System.Xml.XmlWriterSettings { Encoding = new System.Text.UTF8Encoding(false), Indent = true }))
					new XDocument(message).Save(writer);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Энергия A+, A-, R+, R- (суммы по тарифам) за прошедшие интервалы периода: получасовые записи архива текущих данных,
		/// часовые записи или сутки из часовых записей (длительность — число часов с данными). Исходные данные — деленные на коэффициент.
		/// </summary>
		private List<Tuple<DateTime, TimeSpan, Dictionary<string, double>>> Energy(DateTime start, DateTime end, ElectricDataKind kind, ElectricPowerAveraging averaging)
		{
			double ratio = kind == ElectricDataKind.Raw ? Archive.Ratio : 1;
			bool halfHour = averaging == ElectricPowerAveraging.NotSet || averaging == ElectricPowerAveraging.ThirtyMinutes;
			var length = TimeSpan.FromHours(halfHour ? 0.5 : 1);
			var intervals = Archive.Records(measurePoint.Id, halfHour ? DeviceDataType.Current : DeviceDataType.Hour, start, end, 0, 1, false, false)
				.Where(r => r.DateTime + length <= DateTime.Now)
				.Select(r => Tuple.Create(r.DateTime, length, new[] { "Ap", "An", "Rp", "Rn" }.ToDictionary(name => name,
					name => Enumerable.Range(1, 4).Sum(i => r.Values.ContainsKey(name + i) ? r.Values[name + i] : 0) / ratio)));
			if (averaging == ElectricPowerAveraging.Day)
				intervals = intervals.GroupBy(i => i.Item1.Date).Select(day => Tuple.Create(day.Key, TimeSpan.FromHours(day.Count()),
					day.First().Item3.Keys.ToDictionary(name => name, name => day.Sum(i => i.Item3[name]))));
			return intervals.ToList();
		}
	}
}
