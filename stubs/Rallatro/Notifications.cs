// Заменитель сервера ЛЭРС УЧЕТ: уведомления сервера подписчикам (RallatroServer.AddNotification). Сервер не опрашивает
// приборы; пока на уведомления подписаны, он раз в секунду проверяет точки учета, как после опроса: если файл данных
// изменился, состояние и архив точек перечитываются из него (так приходят новые данные), а последние данные меняются
// и с наступлением нового часа архива. Изменение состояния точки учета — уведомление 20126, последних данных — 20281.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Rallatro.Common;
using Rallatro.Data;
using Rallatro.Interop;
using Rallatro.Serialization;

namespace Rallatro.Core
{
	internal static class ServerNotifications
	{
		internal const int MeasurePointChanged = 20126;
		internal const int LastDataChanged = 20281;

		private static readonly List<NotificationEntry> entries = new List<NotificationEntry>();
		private static readonly Dictionary<int, MeasurePointState> states = new Dictionary<int, MeasurePointState>();
		private static readonly Dictionary<int, string> lastData = new Dictionary<int, string>();
		private static Timer timer;
		private static DateTime fileTime;

		internal static void Add(NotificationEntry entry)
		{
			lock (entries)
			{
				if (timer == null)
				{
					fileTime = File.GetLastWriteTimeUtc(ServerData.DataFilePath);
					Check(false);
					timer = new Timer(_ => { lock (entries) Check(true); }, null, 1000, 1000);
				}
				entries.Add(entry);
			}
		}

		internal static void Remove(NotificationEntry entry)
		{
			lock (entries)
			{
				entries.Remove(entry);
				if (entries.Count == 0 && timer != null)
				{
					timer.Dispose();
					timer = null;
				}
			}
		}

		/// <summary>Сравнивает состояние и последние данные точек учета с прежними и уведомляет об изменениях.</summary>
		private static void Check(bool notify)
		{
			var data = ServerData.Current;
			var time = File.GetLastWriteTimeUtc(ServerData.DataFilePath);
			if (time != fileTime)
			{
				try
				{
					foreach (var fresh in ServerData.Load(ServerData.DataFilePath).MeasurePoints)
					{
						var point = data.MeasurePoints.FirstOrDefault(p => p.Id == fresh.Id);
						if (point != null)
						{
							point.State = fresh.State;
							point.Archive = fresh.Archive;
						}
					}
					fileTime = time;
				}
				catch (Exception)
				{
					// файл еще записывается: прочитаем при следующей проверке
				}
			}
			foreach (var point in data.MeasurePoints)
			{
				var record = point.Data.GetLastConsumption();
				string values = record == null ? "" : record.DateTime.ToString("o") + string.Concat(record.Values.Select(v => ";" + v.Key + "=" + v.Value));
				if (notify && states[point.Id] != point.State)
					Raise(MeasurePointChanged, point.Id, new PropertyBag
					{
						[Notification.Operation] = (byte)EntityOperationType.Update,
						[Notification.MeasurePointID] = point.Id,
						[Notification.MeasurePointState] = (int)point.State
					});
				if (notify && record != null && lastData[point.Id] != values)
					Raise(LastDataChanged, point.Id, new LastDataChangedNotifyParams { MeasurePointId = point.Id, Consumption = LastData(record) }.ToPropertyBag());
				states[point.Id] = point.State;
				lastData[point.Id] = values;
			}
		}

		private static LastDataChangedNotifyParams.LastData LastData(MeasurePointLastConsumptionRecord record)
		{
			var result = new LastDataChangedNotifyParams.LastData();
			double? value;
			foreach (var field in typeof(LastDataChangedNotifyParams.LastData).GetFields())
				if (record.Values.TryGetValue(field.Name, out value))
					field.SetValue(result, value);
			return result;
		}

		/// <summary>Вызывает подписчиков уведомления: на все точки учета (EntityId = -1) или на эту точку.</summary>
		private static void Raise(int operation, int measurePointId, PropertyBag notifyData)
		{
			foreach (var entry in entries.ToArray())
				if (entry.Operation == operation && (entry.EntityId == -1 || entry.EntityId == measurePointId))
					try
					{
						entry.Callback(notifyData, entry.UserState);
					}
					catch (Exception ex)
					{
						Console.Error.WriteLine(ex);
					}
		}
	}
}
