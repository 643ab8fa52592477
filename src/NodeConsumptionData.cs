using System;
using System.Data;
using Rallatro;
using Rallatro.Data;
using Rallatro.Interop;
using Rallatro.Utils;

namespace Rallatro.Web
{
    /// <summary>
    /// Класс, в котором сосредоточены операции по работе с данными потребления
    /// </summary>
    class NodeConsumptionData
    {
        private int nodeId;
        /// <summary>
        /// Set only by GetDataFromServer; every other instance member reads it, so that call must
        /// come first.
        /// </summary>
        private NodeConsumptionResponse consumptionData;

        /// <summary>
        /// Инициализирует экземпляр для указанного объекта учета
        /// </summary>
        /// <param name="nodeId">ID объекта учета</param>
        internal NodeConsumptionData(int nodeId)
        {
            this.nodeId = nodeId;
        }
        /// <summary>
        /// Выполняет загрузку данных потребления.
        /// Если данные отсутствуют где-либо в указанном диапазоне, они добавляются в таблицу.
        /// </summary>
        /// <param name="startDate">Начало периода</param>
        /// <param name="endDate">Конец периода</param>
        /// <param name="dataType">Тип данных потребления</param>
        /// <returns></returns>
        internal NodeConsumptionResponse GetDataFromServer(DateTime startDate, DateTime endDate, DeviceDataType dataType)
        {
            // Gap filling runs on the tables of this response, so the returned object already
            // holds the generated rows.
            consumptionData = GetNodeConsumption(this.nodeId, startDate, endDate, dataType);
            GenerateMissingConsumptions(startDate, endDate);
            return consumptionData;
        }

        /// <summary>
        /// Возвращает таблицу с данными потребления указанного типа
        /// </summary>
        /// <param name="dataType">Тип данных потребления</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">Если данные указанного типа отсутствуют</exception>
        internal DataTable GetConsumptionData(DeviceDataType dataType)
        {
            // Halfhour maps to the "Current" table, so both types read the same table.
            string tableName = GetTableNameByDataType(dataType);
            foreach (DataTable table in consumptionData.Consumption)
            {
                // Table names compare case-sensitively, and the first match wins.
                if (table.TableName == tableName) return table;
            }
            throw new Exception("Данные потребления указанного типа не найдены DeviceDataType: " + dataType);
        }
        /// <summary>
        /// Возвращает представление данных потребления указанного типа отфильтрованных по указанному временному диапазону
        /// </summary>
        /// <param name="dataType">Тип данных потребления</param>
        /// <param name="startDate">Начало диапазона</param>
        /// <param name="endDate">Конец диапазона</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">Если данные указанного типа отсутствуют</exception>
        internal DataView GetConsumptionDataView(DeviceDataType dataType, DateTime startDate, DateTime endDate)
        {
            DataTable dataTable = GetConsumptionData(dataType);
            // The range is half-open: a start of 00:00 and an end of 00:00 on the next day keep
            // that day's rows and drop the next day's midnight row. Dates enter the filter as
            // DateTime text in the current culture.
            return new DataView(dataTable) { RowFilter = "DataDate >= '" + startDate + "' AND DataDate < '" + endDate + "'" };
        }

        /// <summary>
        /// Возбуждается в случае ошибок данных, полученных с сервера
        /// </summary>
        public class RallatroErrorMessageException : Exception
        {
            /// <summary>
            /// Carries the server's ErrorMessage text unchanged.
            /// </summary>
            public RallatroErrorMessageException(string message) : base(message) { }
        }

        /// <summary>
        /// Заполняет отсутствующие метки времени в данных потребления за указанный период.
        /// </summary>
        private void GenerateMissingConsumptions(DateTime startDate, DateTime endDate)
        {
            // Each table is filled at its own granularity. An unknown table name throws and leaves
            // the earlier tables already changed.
            foreach (DataTable table in consumptionData.Consumption)
            {
                DeviceDataType dataType = GetDataTypeByTableName(table.TableName);
                switch (dataType)
                {
                    case DeviceDataType.Current:
                        GenerateMissingCurrentConsumption(startDate, endDate);
                        break;
                    case DeviceDataType.Hour:
                        GenerateMissingHourConsumption(startDate, endDate);
                        break;
                    case DeviceDataType.Day:
                        GenerateMissingDayConsumption(startDate, endDate);
                        break;
                    case DeviceDataType.Month:
                        GenerateMissingMonthConsumption(startDate, endDate);
                        break;
                    default:
                        throw new Exception("Не поддерживаемый тип данных потребления table.TableName: " + table.TableName);
                }
            }
        }
        /// <summary>Заполняет отсутствующие метки данных в периодах для типа данных Current</summary>
        private void GenerateMissingCurrentConsumption(DateTime startDate, DateTime endDate)
        {
            // Current rows get timestamps only when some other granularity is present, and their
            // step follows the finest one present.
            if (!ExistConsumptionData(DeviceDataType.Hour) &&
                !ExistConsumptionData(DeviceDataType.Day) &&
                !ExistConsumptionData(DeviceDataType.Month)) return; //для текущих показаний нечего генерировать
            DataView dataView = GetConsumptionData(DeviceDataType.Current).DefaultView;
            dataView.Sort = "DataDate";
            // Starts at startDate without rounding, unlike Day and Month; endDate is included.
            for (DateTime date = startDate; date <= endDate; )
            {
                // Find needs the DataDate sort set above. Added rows join the view's index, so no
                // timestamp is added twice.
                if (dataView.Find(date) < 0)
                { //если нет метки времени, создаем ее
                    // Only DataDate is set; the other columns keep their defaults.
                    DataRow row = dataView.Table.NewRow();
                    row["DataDate"] = date;
                    dataView.Table.Rows.Add(row);
                }
                // Step order is Hour, then Day, then Month: with both Hour and Day tables present,
                // each step is one hour.
                if (ExistConsumptionData(DeviceDataType.Hour)) date = date.AddHours(1);
                else if (ExistConsumptionData(DeviceDataType.Day)) date = date.AddDays(1);
                else if (ExistConsumptionData(DeviceDataType.Month)) date = date.AddMonths(1);
                else throw new Exception("Для текущих данных не может быть вычислена следующая метка времени.");
            }
        }
        /// <summary>Заполняет отсутствующие метки данных в периодах для типа данных Hour</summary>
        private void GenerateMissingHourConsumption(DateTime startDate, DateTime endDate)
        {
            DataView dataView = GetConsumptionData(DeviceDataType.Hour).DefaultView;
            dataView.Sort = "DataDate";
            // Steps from startDate as given: a start of 10:30 yields 10:30, 11:30 and so on, and a
            // stored 10:00 row would not match.
            for (DateTime date = startDate; date <= endDate; date = date.AddHours(1))
            {
                if (dataView.Find(date) < 0)
                { //если нет метки времени, создаем ее
                    DataRow row = dataView.Table.NewRow();
                    row["DataDate"] = date;
                    dataView.Table.Rows.Add(row);
                }
            }
        }
        /// <summary>Заполняет отсутствующие метки данных в периодах для типа данных Day</summary>
        private void GenerateMissingDayConsumption(DateTime startDate, DateTime endDate)
        {
            DataView dataView = GetConsumptionData(DeviceDataType.Day).DefaultView;
            dataView.Sort = "DataDate";
            // The start is cut to midnight, so 14:00 on some day begins at 00:00 of that day;
            // endDate is included.
            for (DateTime date = startDate.Date; date <= endDate; date = date.AddDays(1))
            {
                if (dataView.Find(date) < 0)
                { //если нет метки времени, создаем ее
                    DataRow row = dataView.Table.NewRow();
                    row["DataDate"] = date;
                    dataView.Table.Rows.Add(row);
                }
            }
        }
        /// <summary>Заполняет отсутствующие метки данных в периодах для типа данных Month</summary>
        private void GenerateMissingMonthConsumption(DateTime startDate, DateTime endDate)
        {
            DataView dataView = GetConsumptionData(DeviceDataType.Month).DefaultView;
            dataView.Sort = "DataDate";
            // The start moves to the first of its month, so a start on the 20th also checks that
            // month's day 1.
            for (DateTime date = new DateTime(startDate.Year, startDate.Month, 1);
                date <= endDate; 
                date = date.AddMonths(1))
            {
                if (dataView.Find(date) < 0)
                { //если нет метки времени, создаем ее
                    DataRow row = dataView.Table.NewRow();
                    row["DataDate"] = date;
                    dataView.Table.Rows.Add(row);
                }
            }
        }

        /// <summary>Возвращает тип усреднения по имени таблицы данных потребления</summary>
        /// <param name="tableName">Имя таблицы данных потребления</param>
        private DeviceDataType GetDataTypeByTableName(string tableName)
        {
            // Names must match those in GetTableNameByDataType exactly; Halfhour is never
            // returned.
            switch (tableName)
            {
                case "Current":     return DeviceDataType.Current;
                case "Hour":        return DeviceDataType.Hour;
                case "Day":         return DeviceDataType.Day;
                case "Month":       return DeviceDataType.Month;
            }
            throw new Exception("Не поддерживаемый тип данных потребления table.TableName: " + tableName);
        }

        /// <summary>Возвращает имя таблицы данных по указанному типу данных потребления</summary>
        private string GetTableNameByDataType(DeviceDataType dataType)
        {
            switch (dataType)
            {
                case DeviceDataType.Halfhour:
                case DeviceDataType.Current:    return "Current";
                case DeviceDataType.Hour:       return "Hour";
                case DeviceDataType.Day:        return "Day";
                case DeviceDataType.Month:      return "Month";
                default:
                    throw new Exception("Не поддерживаемый тип данных потребления DeviceDataType: " + dataType);
            }
        }

        /// <summary>Проверяет наличие данных потребления указанного типа данных</summary>
        /// <param name="dataType">Тип данных потребления</param>
        private bool ExistConsumptionData(DeviceDataType dataType)
        {
            // True as soon as a table with that name exists, even one with no rows.
            string tableName = GetTableNameByDataType(dataType);
            foreach (DataTable table in consumptionData.Consumption)
            {
                if (table.TableName == tableName) return true;
            }
            return false;
        }

        /// <summary>
        /// Загружает с сервера данные потребления по объекту учета
        /// </summary>
        /// <param name="id">ID объекта учета</param>
        /// <param name="startDate">Начало периода</param>
        /// <param name="endDate">Конец периода</param>
        /// <param name="dataType">Тип данных</param>
        /// <returns>Данные потребления, возвращенные сервером</returns>
        /// <exception cref="Rallatro.Web.NodeConsumptionData.RallatroErrorMessageException">Возбуждается в случае получения от сервера сообщения об ошибке</exception>
        internal static NodeConsumptionResponse GetNodeConsumption(int id, DateTime startDate, DateTime endDate, DeviceDataType dataType)
        {
            //параметры для запроса данных
            NodeConsumptionRequestParameters parameters = new NodeConsumptionRequestParameters();
            parameters.NodeId = id;
            parameters.DataType = dataType;
            parameters.StartDate = startDate;
            parameters.EndDate = endDate;

            //отправляем запрос на сервер
            Rallatro.Common.PropertyBag serverResponse = RequestHelper.SendRequest(Operation.NodeConsumption, Serialization.SerializationHelper.ToPropertyBag(parameters), Configuration.OperationTimeout);
            // The ErrorMessage key alone causes a throw, even with empty text; deserialization
            // runs only when the key is absent.
            if (serverResponse.Contains("ErrorMessage"))
            {
                string errorMessage = (string)serverResponse["ErrorMessage"];
                throw new RallatroErrorMessageException(errorMessage); //если получено сообщение об ошибке, то формируем и выбрасываем исключение
            }

            //десериализуем полученный объект
            return (NodeConsumptionResponse)Serialization.RallatroSerializer.Deserialize((byte[])serverResponse["Params"]);
        }
    }
}
