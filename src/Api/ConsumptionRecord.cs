using Rallatro.Data.DataValueOperations;
using Rallatro.Data;

namespace Rallatro.Web.Api
{
    /// <summary>
    /// Класс, описывающий запись потребления точки учета газа.
    /// </summary>
    public class GasConsumptionRecord : MeasurePointConsumptionRecord
    {
        /// <summary>
        /// Время работы
        /// </summary>
        public double? WorkTime;
        /// <summary>
        /// Температура
        /// </summary>
        public double? T;
        /// <summary>
        /// Давление
        /// </summary>
        public double? P;
        /// <summary>
        /// Объем рабочих условий
        /// </summary>
        public double? V;
        /// <summary>
        /// Объем стандартных условий
        /// </summary>
        public double? V_std;
    }
}
