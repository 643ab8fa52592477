/*
 * Consumption and totals records for measure points, one class per resource family. The base
 * record holds only the resource kind and timestamp. The electric and water subclasses add
 * nullable double fields, where null marks a value the record does not carry. The gas totals class
 * adds three such fields on top of MeasurePointTotalsRecord.
 */
using System;
using Rallatro.Data;

namespace Rallatro.Web.Api
{
    /// <summary>
    /// Запись потребления точки учета.
    /// </summary>
    public class MeasurePointConsumptionRecord
    {
        public ResourceKind ResourceKind { get; set; }
        public DateTime DateTime { get; set; }
    }

    /// <summary>
    /// Запись потребления точки учета электроэнергии.
    /// </summary>
    public class ElectricConsumptionRecord : MeasurePointConsumptionRecord
    {
        /// <summary>
        /// These values are public fields, not properties as in the base class, so code that looks
        /// only at properties sees just ResourceKind and DateTime. The Ap, An, Rp and Rn groups,
        /// numbered 1 to 4, give sixteen values.
        /// </summary>
        public double? Ap1;
        public double? An1;
        public double? Rp1;
        public double? Rn1;
        public double? Ap2;
        public double? An2;
        public double? Rp2;
        public double? Rn2;
        public double? Ap3;
        public double? An3;
        public double? Rp3;
        public double? Rn3;
        public double? Ap4;
        public double? An4;
        public double? Rp4;
        public double? Rn4;
    }

    /// <summary>
    /// Запись потребления точки учета воды и тепла.
    /// </summary>
    public class WaterConsumptionRecord : MeasurePointConsumptionRecord
    {
        public double? WorkTime;
        public double? T_in;
        public double? T_out;
        public double? T_delta;
        public double? T_cw;
        public double? T_outdoor;
        public double? M_in;
        public double? M_out;
        public double? M_delta;
        public double? Q_in;
        public double? Q_out;
        public double? Q_delta;
        public double? P_in;
        public double? P_out;
        public double? P_delta;
        public double? V_in;
        public double? V_out;
        public double? V_delta;
    }

    /// <summary>
    /// Показания точки учета газа.
    /// </summary>
    public class GasTotalsRecord : MeasurePointTotalsRecord
    {
        public double? WorkTime;
        public double? V_std;
        public double? V;
    }
}
