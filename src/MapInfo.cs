/*
 * Fetches map descriptions and map contents from the server through RequestHelper.SendRequest with
 * the GetMap operation; the request's Action field selects which. GetList turns the returned map
 * list into MapInfo instances. LoadMapObjects, called on one of those instances, requests that
 * map's object and appearance tables and passes both to CreateMapObjects. CreateMapObjects builds
 * one MapElement per object row and attaches the object's appearance rows and the session measure
 * point it references. A response containing a Message entry makes SendRequest throw before any
 * list is built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Rallatro.Common;
using Rallatro.Core;
using Rallatro.Interop;
using Rallatro.Serialization;
using Rallatro.Web.Client;

namespace Rallatro.Web
{
	/// <summary>
	/// Параметры карты.
	/// </summary>
	internal class MapInfo
	{
		/// <summary>
		/// Server-side identifier of the map; LoadMapObjects sends it as MapId.
		/// </summary>
		internal int Id;
		internal string Title;

		/// <summary>
		/// Private, so instances come only from GetList.
		/// </summary>
		private MapInfo(int id, string title)
		{
			Id = id;
			Title = title;
		}

		/// <summary>
		/// Возвращает список карт.
		/// </summary>
		internal static MapInfo[] GetList()
		{
			var request = new GetMapRequestParameters();
			request.Action = GetMapAction.GetMapInfoList;

			PropertyBag response = RequestHelper.SendRequest(Operation.GetMap, request.ToPropertyBag(), Configuration.OperationTimeout);

			var responseParams = (GetMapResponseParameters)SerializationHelper.FromPropertyBag(response);

			// One entry per map in MapList, kept in the server's order; an empty MapList yields an
			// empty array.
			var result = new MapInfo[responseParams.MapList.Length];

			for (int i = 0; i < result.Length; i++)
			{
				result[i] = new MapInfo(responseParams.MapList[i].Id, responseParams.MapList[i].Title);
			}

			return result;
		}

		/// <summary>
		/// Возвращает список объектов карты.
		/// </summary>
		internal List<MapElement> LoadMapObjects()
		{
			DataTable dataTableMapObjects = null;
			DataTable appearanceTable = null;

			try
			{
				var request = new GetMapRequestParameters();
				request.Action = GetMapAction.GetMapObjectList;
				request.MapId = Id;

				PropertyBag response = RequestHelper.SendRequest(Operation.GetMap, request.ToPropertyBag(), Configuration.OperationTimeout);
				// Both tables are read by fixed key from the response; the finally block disposes
				// the object table after CreateMapObjects has used it, whether or not that call
				// threw.
				dataTableMapObjects = (DataTable)response["MapObject"];
				appearanceTable = (DataTable)response["Appearance"];

				return CreateMapObjects(dataTableMapObjects, appearanceTable);
			}
			finally
			{
				if (dataTableMapObjects != null)
					dataTableMapObjects.Dispose();
			}
		}

		/// <summary>
		/// Создает список объектов карт.
		/// </summary>
		private List<MapElement> CreateMapObjects(DataTable dataTableMapObjects, DataTable appearanceTable)
		{
			var result = new List<MapElement>();

			// Fetched once per call; FindMeasurePoint searches this array for each object that
			// references a point.
			MeasurePoint[] measurePoints = SessionContext.Server.MeasurePoints.GetList();

			foreach (DataRow dataRow in dataTableMapObjects.Rows)
			{
				var mapObject = new MapObject();

				mapObject.Id = (int)dataRow["ID"];
				mapObject.MapId = (int)dataRow["MapID"];
				mapObject.Type = (MapObjectType)(byte)dataRow["MapObjectTypeID"];
				if (!dataRow.IsNull("MeasurePointID"))
					mapObject.MeasurePointId = (int)dataRow["MeasurePointID"];
				mapObject.X = (int)dataRow["X"];
				mapObject.Y = (int)dataRow["Y"];
				mapObject.dX = (int)dataRow["dX"];
				mapObject.dY = (int)dataRow["dY"];
				mapObject.Text = (string)dataRow["Text"];
				mapObject.Tag = (string)dataRow["Tag"];
				if (!dataRow.IsNull("Image"))
					mapObject.Image = (uint)(int)dataRow["Image"];
				if (!dataRow.IsNull("Parameter"))
					mapObject.Parameter = (string)dataRow["Parameter"];
				mapObject.Locked = (bool)dataRow["Locked"];
				mapObject.ZOrder = (int)dataRow["ZOrder"];
				if (!dataRow.IsNull("NodeSignalingId"))
					mapObject.NodeSignalingId = (int)dataRow["NodeSignalingId"];

				MeasurePoint measurePoint = null;
				// An object whose MeasurePointId is not positive gets no measure point, and an Id
				// that is absent from the session list also yields null; in both cases the
				// MapElement receives null.
				if (mapObject.MeasurePointId > 0)
					measurePoint = FindMeasurePoint(measurePoints, mapObject.MeasurePointId);

				var mapObjectAppearances = new List<MapObjectAppearance>();
				// Every appearance row is scanned for every object: 3 objects and 10 appearance
				// rows make 30 comparisons. Matching rows are added in table order.
				foreach (DataRow dataRowAppearance in appearanceTable.Rows)
				{
					if ((int)dataRowAppearance["MapObjectId"] == mapObject.Id)
					{
						var mapObjectAppearance = new MapObjectAppearance();
						mapObjectAppearance.Type = (MapObjectAppearanceType)(byte)dataRowAppearance["AppearanceType"];
						mapObjectAppearance.BorderColor = (int)dataRowAppearance["BorderColor"];
						mapObjectAppearance.BorderWidth = (byte)dataRowAppearance["BorderWidth"];
						mapObjectAppearance.FillColor = (int)dataRowAppearance["FillColor"];
						mapObjectAppearance.TextVAlignment = (byte)dataRowAppearance["TextVAlignment"];
						mapObjectAppearance.TextHAlignment = (byte)dataRowAppearance["TextHAlignment"];
						mapObjectAppearance.FontColor = (int)dataRowAppearance["FontColor"];
						mapObjectAppearance.FontSize = (float)dataRowAppearance["FontSize"];
						mapObjectAppearance.FontFamily = (string)dataRowAppearance["FontFamily"];
						mapObjectAppearance.FontStyle = (byte)dataRowAppearance["FontStyle"];
						mapObjectAppearance.Visible = (bool)dataRowAppearance["Visible"];
                        mapObjectAppearance.Opacity = (float)dataRowAppearance["Opacity"];
						mapObjectAppearances.Add(mapObjectAppearance);
					}
				}

				mapObject.Appearances = mapObjectAppearances.ToArray();

				var mapElement = new MapElement(mapObject, measurePoint);

				result.Add(mapElement);
			}

			return result;
		}

		/// <summary>
		/// Linear search that returns the first point with the given Id, or null when none matches.
		/// </summary>
		private MeasurePoint FindMeasurePoint(MeasurePoint[] measurePointList, int measurePointId)
		{
			foreach (MeasurePoint measurePoint in measurePointList)
			{
				if (measurePoint.Id == measurePointId)
					return measurePoint;
			}

			return null;
		}
	}
}
