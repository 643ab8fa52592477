/*
 * Holds MapElement, a MapObject copy bound to a MeasurePoint that fetches its image from the
 * server in two GetMap requests, and MapCache, a per-key buffer in the ASP.NET runtime cache.
 * Producers append items under a key with the two Add methods, which create the entry on first use
 * with a 70-second sliding expiration. Consumers drain it with the Extract methods, which return
 * the pending batch and empty the list. When an entry expires, CachedObjectRemoved is raised with
 * the server and notification entries kept on it. The four static methods are synchronized on the
 * MapCache type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Caching;
using Rallatro.Interop;
using Rallatro.Common;
using System.Drawing;
using Rallatro.Core;
using Rallatro.Serialization;
using static Rallatro.Web.Map;

namespace Rallatro.Web
{
    /// <summary>
    /// The constructor copies each MapObject field one by one, so fields added to MapObject later
    /// are not carried over unless they are also copied here.
    /// </summary>
    internal class MapElement : MapObject
    {
        public MeasurePoint MeasurePoint;
        public MapObjectAppearance DefaultAppearance;

        public MapElement(MapObject mapObject, MeasurePoint measurePoint)
        {
            // Throws before any field is assigned.
            if (mapObject == null)
                throw new ArgumentNullException("mapObject");

            MeasurePoint = measurePoint;
            Id = mapObject.Id;
            MapId = mapObject.MapId;
            Image = mapObject.Image;
            Type = mapObject.Type;
            MeasurePointId = mapObject.MeasurePointId;
            X = mapObject.X;
            Y = mapObject.Y;
            dX = mapObject.dX;
            dY = mapObject.dY;
            Text = mapObject.Text;
            Tag = mapObject.Tag;
            Parameter = mapObject.Parameter;
            Locked = mapObject.Locked;
            ZOrder = mapObject.ZOrder;
            NodeSignalingId = mapObject.NodeSignalingId;
            Appearances = mapObject.Appearances;
            // If several appearances are of type Default, the last one wins; if there is none,
            // DefaultAppearance stays null.
            foreach (MapObjectAppearance a in Appearances)
                if (a.Type == MapObjectAppearanceType.Default)
                    DefaultAppearance = a;
        }

        /// <summary>
        /// Asks the server, by image checksum alone, how many bytes the image has. The ImageLength
        /// value is unboxed to int, so a value of any other type makes the cast throw.
        /// </summary>
        private int GetImageLength()
        {
            GetMapRequestParameters p = new GetMapRequestParameters();
            p.Action = GetMapAction.CheckImageExists;
            p.ImageChecksum = Image.Value;

            PropertyBag request = SerializationHelper.ToPropertyBag(p);
            PropertyBag response = RequestHelper.SendRequest(Operation.GetMap, request, Configuration.OperationTimeout);
            return (int)response["ImageLength"];
        }

        /// <summary>
        /// Uses two round trips: the length from GetImageLength goes back in the GetImage request
        /// together with MapId and the checksum, and the response's Image value is returned as a
        /// byte array.
        /// </summary>
        internal byte[] LoadImageFromServer()
        {
            // Image is nullable; without a checksum no request is sent.
            if (!Image.HasValue)
                throw new Exception("Для объекта не указана контрольная сумма");

            int length = GetImageLength();

            GetMapRequestParameters p = new GetMapRequestParameters();
            p.Action = GetMapAction.GetImage;
            p.MapId = MapId;
            p.ImageChecksum = Image.Value;
            p.ImageLength = length;

            PropertyBag request = SerializationHelper.ToPropertyBag(p);
            PropertyBag response = RequestHelper.SendRequest(Operation.GetMap, request, Configuration.OperationTimeout);
            return (byte[])response["Image"];
        }

        /// <summary>
        /// dX and dY are used as width and height, so X=10, Y=20, dX=30, dY=40 spans 10 to 40
        /// horizontally and 20 to 60 vertically.
        /// </summary>
        internal System.Drawing.Rectangle GetBoundsRectangle()
        {
            return new System.Drawing.Rectangle(X, Y, dX, dY);
        }
    }

    internal class MapCache
    {
        internal delegate void CachedObjectRemovedEventHandler(string cacheKey, 
            RallatroServer rallatroServer,
            NotificationEntry measurePointStateNotification,
            NotificationEntry lastConsumptionNotification);
        
        /// <summary>
        /// Raised only from CacheItemRemovedCallback, and only for expiry. Because the event is
        /// static, handlers stay attached for the application domain.
        /// </summary>
        internal static event CachedObjectRemovedEventHandler CachedObjectRemoved;

        /// <summary>
        /// Buffer kept for one key; either list stays null until the first item of its kind is
        /// added.
        /// </summary>
        private class CachedObject
        {
            internal List<AjaxMeasurePointLastData> MeasurePointLastDataList;
            internal List<AjaxMeasurePointState> MeasurePointStateList;
            internal RallatroServer RallatroServer;
            internal NotificationEntry MeasurePointStateNotification;
            internal NotificationEntry LastConsumptionNotification;
        }
        
        private static void CacheItemRemovedCallback(string key, object value,
            CacheItemRemovedReason reason)
        {
            // Removals for other reasons, such as explicit removal, underuse or a dependency
            // change, do not raise the event.
            if (reason == CacheItemRemovedReason.Expired && value.GetType() == typeof(CachedObject))
            {
                CachedObject co = (CachedObject)value;
                if (CachedObjectRemoved != null)
                    CachedObjectRemoved.Invoke(key, co.RallatroServer, co.MeasurePointStateNotification, co.LastConsumptionNotification);
            }
        }

        /// <summary>
        /// On a static method, Synchronized locks on the MapCache type, so adds and extracts for
        /// all keys run one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal static void AddMeasurePointStateInCache(RallatroServer rallatroServer, 
            NotificationEntry measurePointStateNotification,
            NotificationEntry lastConsumptionNotification,
            string cacheKey, AjaxMeasurePointState measurePointState)
        {
            // Reading the entry through the cache also restarts its sliding expiration.
            CachedObject co = (CachedObject)HttpRuntime.Cache[cacheKey];
            if (co == null)
            {
                co = new CachedObject();
                // The server and notification entries are stored only when the entry is created;
                // later calls passing other values leave the first ones in place.
                co.RallatroServer = rallatroServer;
                co.MeasurePointStateNotification = measurePointStateNotification;
                co.LastConsumptionNotification = lastConsumptionNotification;
                
                co.MeasurePointStateList = new List<AjaxMeasurePointState>();
                co.MeasurePointStateList.Add(measurePointState);

                // With no absolute expiry, an entry nobody reads or writes for 70 seconds expires
                // and leads to CachedObjectRemoved.
                HttpRuntime.Cache.Add(cacheKey,
                    co, null, System.Web.Caching.Cache.NoAbsoluteExpiration,
                    new TimeSpan(0, 0, 70), CacheItemPriority.Normal,
                    new CacheItemRemovedCallback(CacheItemRemovedCallback));
            }
            else
            {
                // The entry may have been created by AddMeasurePointLastDataInCache, which leaves
                // this list null.
                if (co.MeasurePointStateList == null)
                    co.MeasurePointStateList = new List<AjaxMeasurePointState>();
                co.MeasurePointStateList.Add(measurePointState);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal static void AddMeasurePointLastDataInCache(RallatroServer rallatroServer,
            NotificationEntry measurePointStateNotification,
            NotificationEntry lastConsumptionNotification,
            string cacheKey, AjaxMeasurePointLastData lastData)
        {
            CachedObject co = (CachedObject)HttpRuntime.Cache[cacheKey];
            if (co == null)
            {
                co = new CachedObject();
                co.RallatroServer = rallatroServer;
                co.MeasurePointStateNotification = measurePointStateNotification;
                co.LastConsumptionNotification = lastConsumptionNotification;

                co.MeasurePointLastDataList = new List<AjaxMeasurePointLastData>();
                co.MeasurePointLastDataList.Add(lastData);

                HttpRuntime.Cache.Add(cacheKey,
                    co, null, System.Web.Caching.Cache.NoAbsoluteExpiration,
                    new TimeSpan(0, 0, 70), CacheItemPriority.Normal,
                    new CacheItemRemovedCallback(CacheItemRemovedCallback));
            }
            else
            {
                // The entry may have been created by AddMeasurePointStateInCache, which leaves
                // this list null.
                if (co.MeasurePointLastDataList == null)
                    co.MeasurePointLastDataList = new List<AjaxMeasurePointLastData>();
                co.MeasurePointLastDataList.Add(lastData);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal static AjaxMeasurePointState[] ExtractMeasurePointState(string cacheKey)
        {
            // Reads through HttpContext.Current, so this needs a request context, unlike the Add
            // methods, which use HttpRuntime.Cache.
            CachedObject co = (CachedObject)HttpContext.Current.Cache[cacheKey];
            // Null, not an empty array, tells the caller there is nothing pending.
            if (co == null || co.MeasurePointStateList == null || co.MeasurePointStateList.Count == 0)
                return null;
            
            AjaxMeasurePointState[] result = co.MeasurePointStateList.ToArray();
            // Clearing under the same lock hands each item to exactly one caller: for example,
            // three adds followed by two extracts give an array of 3, then null.
            co.MeasurePointStateList.Clear();

            return result;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal static AjaxMeasurePointLastData[] ExtractMeasurePointLastData(string cacheKey)
        {
            CachedObject co = (CachedObject)HttpContext.Current.Cache[cacheKey];
            if (co == null || co.MeasurePointLastDataList == null || co.MeasurePointLastDataList.Count == 0)
                return null;

            AjaxMeasurePointLastData[] result = co.MeasurePointLastDataList.ToArray();
            // As with states, a repeat call with no new adds returns null.
            co.MeasurePointLastDataList.Clear();

            return result;
        }
    }
}
