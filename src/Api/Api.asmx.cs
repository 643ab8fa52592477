/*
 * Exposes the metering system as a SOAP and script-callable web service. Each public web method
 * validates its arguments, requires Authorization.IsUserAuthorized for data access, loads entities
 * or data through SessionContext.Server, converts them with ObjectConverter and wraps the result
 * in a response object. Errors are reported inside the response: each catch block passes the
 * exception to ApiExceptionHandler and copies its ErrorMessage and ErrorCode into the same
 * response type. The by-id, by-number and Extended getters are thin wrappers. Each checks one
 * integer and calls a shared private helper with a flag set, so lookup and conversion logic lives
 * in those helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

using Rallatro.Core;
using Rallatro.Data;
using Rallatro.Reports;
using Rallatro.Web.Api;

namespace Rallatro.Web.Api
{
    /// <summary>
    /// Сводка по API.
    /// </summary>
    [WebService(Namespace = "http://www.metering.example/website/api", Description = "Программный интерфейс для взаимодействия с системой ЛЭРС УЧЕТ")]
    [SoapDocumentService(ParameterStyle = SoapParameterStyle.Bare)]
    [System.Web.Script.Services.ScriptService]
    public class Api : System.Web.Services.WebService
    {
        #region Авторизация

        /// <summary>
        /// Вход в систему.
        /// </summary>
        /// <param name="userName">Имя пользователя для входа в систему</param>
        /// <param name="password">Пароль пользователя для входа в систему</param>
        /// <returns>Объект типа Response</returns>
        [WebMethod(EnableSession = true, Description = "Вход в систему.")]
        [XmlInclude(typeof(Response))]
        [SoapInclude(typeof(Response))]
        public Response Login(String userName, String password)
        {
           // Validation failures return an IncorrectRequest response directly. Anything thrown
           // inside the try is caught below and reported in a Response instead of reaching the
           // client as a fault.
           try
           {
            AppLogger.LogDebug("RALLATRO API. Вход в систему.", CLASS_NAME);
            
            // Both fields are checked for null or empty first. The limit is then applied to the
            // string length, so a 31-character user name or password is rejected here and
            // Authorization.Login is never called.
            if (String.IsNullOrEmpty(userName))
              return new Response("Некорректный параметр запроса userName.", ErrorCode.IncorrectRequest);
            if (userName.Length > 30)
              return new Response(string.Format("Длина имени входа не должна превышать {0} символов.", 30), ErrorCode.IncorrectRequest);              
            if (String.IsNullOrEmpty(password))
              return new Response("Некорректный параметр запроса password.", ErrorCode.IncorrectRequest);
            if (password.Length > 30)
              return new Response(string.Format("Длина пароля не должна превышать {0} символов.", 30), ErrorCode.IncorrectRequest);              
            
            // An empty Response, with no error message, is returned only if Authorization.Login
            // returns without throwing; that empty response is what signals success.
            Authorization.Login(userName, password);
            return new Response();
           }
           catch (Exception ex)
           {
             // An InvalidOperationException is treated as a message meant for the user. Its text
             // goes back unchanged with ErrorCode.UserMessage and skips ApiExceptionHandler.
             if (ex is InvalidOperationException)
             {
               return new Response(ex.Message, ErrorCode.UserMessage);
             }
             // Every other exception type is mapped by the handler, which receives the generic
             // login-failure text as context.
             var result = ApiExceptionHandler.Handle(ex, "Ошибка входа в систему.");
             return new Response(result.ErrorMessage, result.ErrorCode);
           }
        }

        /// <summary>
        /// Выход из системы
        /// </summary>
        /// <returns>Объект типа Response</returns>
        [WebMethod(EnableSession = true, Description = "Выход из системы")]
        [XmlInclude(typeof(Response))]
        [SoapInclude(typeof(Response))]
        public Response Logout()
        {
          try
          {
            AppLogger.LogDebug("RALLATRO API. Выход из системы.", CLASS_NAME);
            // Logout takes no arguments and does no authorization check of its own, so its outcome
            // depends only on whether Authorization.Logout throws.
            Authorization.Logout();
            return new Response();
          }
          catch (Exception ex)
          {
            // A failed logout is reported the same way as other errors, through
            // ApiExceptionHandler, with the logout-failure text as context.
            var result = ApiExceptionHandler.Handle(ex, "Ошибка выхода из системы.");
            return new Response(result.ErrorMessage, result.ErrorCode);
          }
        }

        #endregion

        #region Объекты

        /// <summary>
        /// Получает точку учета по идентификатору.
        /// </summary>
        /// <param name="measurePointId">Идентификатор точки учета</param>
        /// <returns>Объект типа ResponseGetMeasurePoint</returns>
        [WebMethod(EnableSession = true, Description = "Получает точку учета по номеру.")]
        [XmlInclude(typeof(ResponseGetMeasurePoint))]
        [SoapInclude(typeof(ResponseGetMeasurePoint))]
        public ResponseGetMeasurePoint GetMeasurePointById(int measurePointId)
        {
          AppLogger.LogDebug("RALLATRO API. Получение точки учета по идентификатору.", CLASS_NAME);
          // The id is validated before the helper runs. A zero or negative id therefore yields
          // IncorrectRequest even for an unauthenticated caller, because the authorization check
          // happens only inside GetMeasurePointInternal.
          if (measurePointId <= 0)
            return new ResponseGetMeasurePoint() { ErrorMessage = "Некорректный идентификатор точки учета.", ErrorCode = ErrorCode.IncorrectRequest };
          // The plain variant passes a null number and MeasurePointInfoFlags.None, so the helper
          // looks up by id with no extra information requested.
          return GetMeasurePointInternal(measurePointId, null, MeasurePointInfoFlags.None);
        }

        /// <summary>
        /// Получает точку учета по идентификатору.
        /// </summary>
        /// <param name="measurePointId">Идентификатор точки учета</param>
        /// <param name="measurePointFlags">Флаг-комбинация, определяющая состав включаемой информации</param>
        /// <returns>Объект типа ResponseGetMeasurePoint</returns>
        [WebMethod(EnableSession = true, Description = "Получает точку учета по номеру.")]
        [XmlInclude(typeof(ResponseGetMeasurePoint))]
        [SoapInclude(typeof(ResponseGetMeasurePoint))]
        public ResponseGetMeasurePoint GetMeasurePointByIdExtended(int measurePointId, MeasurePointInfoFlags measurePointFlags)
        {
          AppLogger.LogDebug("RALLATRO API. Получение точки учета с расширенной информацией по идентификатору.", CLASS_NAME);
          if (measurePointId <= 0)
            return new ResponseGetMeasurePoint() { ErrorMessage = "Некорректный идентификатор точки учета.", ErrorCode = ErrorCode.IncorrectRequest };
          // Same as GetMeasurePointById except that the caller's flag combination is forwarded
          // unchanged to the lookup.
          return GetMeasurePointInternal(measurePointId, null, measurePointFlags);
        }

        /// <summary>
        /// Получает точку учета по номеру.
        /// </summary>
        /// <param name="measurePointNumber">Номер точки учета</param>
        /// <returns>Объект типа ResponseGetMeasurePoint</returns>
        [WebMethod(EnableSession = true, Description = "Получает точку учета по номеру.")]
        [XmlInclude(typeof(ResponseGetMeasurePoint))]
        [SoapInclude(typeof(ResponseGetMeasurePoint))]
        public ResponseGetMeasurePoint GetMeasurePointByNumber(int measurePointNumber)
        {
          AppLogger.LogDebug("RALLATRO API. Получение точки учета по номеру..", CLASS_NAME);
          if (measurePointNumber <= 0)
            return new ResponseGetMeasurePoint() { ErrorMessage = "Некорректный номер точки учета.", ErrorCode = ErrorCode.IncorrectRequest };
          // Passing a null id with a number makes the helper take the GetByNumber branch instead
          // of GetById.
          return GetMeasurePointInternal(null, measurePointNumber, MeasurePointInfoFlags.None);
        }

        /// <summary>
        /// Получает точку учета по номеру.
        /// </summary>
        /// <param name="measurePointNumber">Номер точки учета</param>
        /// <param name="measurePointFlags">Флаг-комбинация, определяющая состав включаемой информации</param>
        /// <returns>Объект типа ResponseGetMeasurePoint</returns>
        [WebMethod(EnableSession = true, Description = "Получает точку учета с расширенной информацией по номеру.")]
        [XmlInclude(typeof(ResponseGetMeasurePoint))]
        [SoapInclude(typeof(ResponseGetMeasurePoint))]
        public ResponseGetMeasurePoint GetMeasurePointByNumberExtended(int measurePointNumber, MeasurePointInfoFlags measurePointFlags)
        {
          AppLogger.LogDebug("RALLATRO API. Получение точки учета с расширенной информацией по номеру..", CLASS_NAME);
          if (measurePointNumber <= 0)
            return new ResponseGetMeasurePoint() { ErrorMessage = "Некорректный номер точки учета.", ErrorCode = ErrorCode.IncorrectRequest };
          return GetMeasurePointInternal(null, measurePointNumber, measurePointFlags);
        }

        /// <summary>
        /// Получает объект учета по идентификатору.
        /// </summary>
        /// <param name="nodeId">Идентификатор объекта учета</param>
        /// <returns>Объект типа ResponseGetNode</returns>
        [WebMethod(EnableSession = true, Description = "Получает объект учета по номеру.")]
        [XmlInclude(typeof(ResponseGetNode))]
        [SoapInclude(typeof(ResponseGetNode))]
        public ResponseGetNode GetNodeById(int nodeId)
        {
          AppLogger.LogDebug("RALLATRO API. Получение объекта учета по идентификатору.", CLASS_NAME);
          if (nodeId <= 0)
            return new ResponseGetNode() { ErrorMessage = "Некорректный идентификатор объекта учета.", ErrorCode = ErrorCode.IncorrectRequest };
          // Id and number are alternative inputs to GetNodeInternal; a null number selects the
          // GetById branch, and None requests no related parts.
          return GetNodeInternal(nodeId, null, NodeInfoFlags.None);
        }

        /// <summary>
        /// Получает объект учета по идентификатору.
        /// </summary>
        /// <param name="nodeId">Идентификатор объекта учета</param>
        /// <param name="flags">Флаг-комбинация, определяющая состав включаемой информации</param>
        /// <returns>Объект типа ResponseGetNode</returns>
        [WebMethod(EnableSession = true, Description = "Получает объект учета по номеру.")]
        [XmlInclude(typeof(ResponseGetNode))]
        [SoapInclude(typeof(ResponseGetNode))]
        public ResponseGetNode GetNodeByIdExtended(int nodeId, NodeInfoFlags flags)
        {
          AppLogger.LogDebug("RALLATRO API. Получение объекта учета по идентификатору.", CLASS_NAME);
          if (nodeId <= 0)
            return new ResponseGetNode() { ErrorMessage = "Некорректный идентификатор объекта учета.", ErrorCode = ErrorCode.IncorrectRequest };
          return GetNodeInternal(nodeId, null, flags);
        }

        /// <summary>
        /// Получает объект учета по номеру.
        /// </summary>
        /// <param name="nodeNumber">Номер объекта учета</param>
        /// <returns>Объект типа ResponseGetNode</returns>
        [WebMethod(EnableSession = true, Description = "Получает объект учета по номеру.")]
        [XmlInclude(typeof(ResponseGetNode))]
        [SoapInclude(typeof(ResponseGetNode))]
        public ResponseGetNode GetNodeByNumber(int nodeNumber)
        {
          AppLogger.LogDebug("RALLATRO API. Получение объекта учета по номеру..", CLASS_NAME);
          if (nodeNumber <= 0)
            return new ResponseGetNode() { ErrorMessage = "Некорректный номер объекта учета.", ErrorCode = ErrorCode.IncorrectRequest };
          // A null id selects the GetByNumber branch; the number has already been checked to be
          // positive.
          return GetNodeInternal(null, nodeNumber, NodeInfoFlags.None);
        }

        /// <summary>
        /// Получает объект учета по номеру.
        /// </summary>
        /// <param name="nodeNumber">Номер объекта учета</param>
        /// <param name="flags">Флаг-комбинация, определяющая состав включаемой информации</param>
        /// <returns>Объект типа ResponseGetNode</returns>
        [WebMethod(EnableSession = true, Description = "Получает объект учета по номеру.")]        
        [XmlInclude(typeof(ResponseGetNode))]
        [SoapInclude(typeof(ResponseGetNode))]
        public ResponseGetNode GetNodeByNumberExtended(int nodeNumber, NodeInfoFlags flags)
        {
          AppLogger.LogDebug("RALLATRO API. Получение объекта учета по номеру..", CLASS_NAME);
          if (nodeNumber <= 0)
            return new ResponseGetNode() { ErrorMessage = "Некорректный номер объекта учета.", ErrorCode = ErrorCode.IncorrectRequest };
          return GetNodeInternal(null, nodeNumber, flags);
        }

        /// <summary>
        /// Получает объекта учета по идентификатору или номеру.
        /// </summary>
        /// <param name="id">Идентификатор объекта учета</param>
        /// <param name="number">Номер объекта учета</param>
        /// <param name="flags">Флаг-комбинация, определяющая состав включаемой информации</param>
        /// <returns>Возвращает объект типа ResponseGetNode</returns>
        private ResponseGetNode GetNodeInternal(int? id, int? number, NodeInfoFlags flags)
        {
          // Shared by the four node getters, each of which passes exactly one of id and number as
          // non-null. The id wins when present; otherwise the number is cast to int, and a null
          // value there would raise InvalidOperationException, which the catch block below
          // converts.
          try
          {
            AppLogger.LogDebug("RALLATRO API. Получение объекта учета.", CLASS_NAME);
            // The check runs before any server access, so an unauthenticated call never reaches
            // SessionContext.Server. The thrown ApiNoConnectionException is caught below and
            // turned into an error response by ApiExceptionHandler.
            if (!Authorization.IsUserAuthorized)
              throw new ApiNoConnectionException();

            Rallatro.Core.Node node = null;
            // The flags are passed to the server lookup and are used again below to choose which
            // related parts get converted into the API node.
            if (id != null)
              node = SessionContext.Server.Nodes.GetById((int)id, flags);
            else
              node = SessionContext.Server.Nodes.GetByNumber((int)number, flags);

            // A missing node is not an error. The response carries Node = null with no
            // ErrorMessage or ErrorCode set, so clients can tell "not found" apart from a failure.
            if (node == null)
              return new ResponseGetNode() { Node = null };
            var apiNode = ObjectConverter.ConvertToApiNode(node);
            // Each flag is tested on its own with HasFlag, so any combination adds just the parts
            // it names on top of what ConvertToApiNode produced.
            if (flags.HasFlag(NodeInfoFlags.SystemInfo))
            {
              var measurePointsInNode = node.Systems.GetAllMeasurePoints();
              // The API array is sized to the source array and filled by index. The converted
              // measure points keep the order of GetAllMeasurePoints, and a node with none gets an
              // empty array.
              MeasurePoint[] measurePoints = new MeasurePoint[measurePointsInNode.Length];
              for (int i = 0; i < measurePointsInNode.Length; i++)
                measurePoints[i] = ObjectConverter.ConvertToApiMeasurePoint(measurePointsInNode[i]);
              apiNode.Systems = new NodeSytemsInformation(measurePoints);
            }
            // Customer, serviceman and service company are converted only when their flag is set
            // and the core node actually has one. Otherwise the API property is left as
            // ConvertToApiNode set it.
            if (flags.HasFlag(NodeInfoFlags.CustomerInfo) && node.Customer != null)
              apiNode.Customer = ObjectConverter.ConvertToApiCustomer(node.Customer);
            if (flags.HasFlag(NodeInfoFlags.ServicemanInfo) && node.Serviceman != null)
              apiNode.Serviceman = ObjectConverter.ConvertToApiServiceman(node.Serviceman);
            if (flags.HasFlag(NodeInfoFlags.ServiceCompanyInfo) && node.ServiceCompany != null)
              apiNode.ServiceCompany = ObjectConverter.ConvertToApiServiceCompany(node.ServiceCompany);
            return new ResponseGetNode() { Node = apiNode };
          }
          catch (Exception ex)
          {
            // Any failure, including the missing-authorization exception, becomes a
            // ResponseGetNode with Node unset and the handler's ErrorMessage and ErrorCode.
            var result = ApiExceptionHandler.Handle(ex, "Ошибка получения объекта учета.");
            return new ResponseGetNode() { ErrorMessage = result.ErrorMessage, ErrorCode = result.ErrorCode };
          }
        }

        /// <summary>
        /// Получает помещение дома по идентификатору.
        /// </summary>
        /// <param name="roomId">Идентификатор помещения дома</param>
        /// <returns>Объект типа ResponseGetRoom</returns>
        [WebMethod(EnableSession = true, Description = "Получает помещение дома по идентификатору.")]
        [XmlInclude(typeof(ResponseGetRoom))]
        [SoapInclude(typeof(ResponseGetRoom))]
        public ResponseGetRoom GetRoomById(int roomId)
        {
          AppLogger.LogDebug("RALLATRO API. Получение помещения дома по идентификатору.", CLASS_NAME);
          if (roomId <= 0)
            return new ResponseGetRoom() { ErrorMessage = "Некорректный идентификатор помещения дома.", ErrorCode = ErrorCode.IncorrectRequest };
          // Rooms are looked up only by id; the plain variant asks for RoomInfoFlags.None.
          return GetRoomInternal(roomId, Rallatro.Communal.RoomInfoFlags.None);
        }

        /// <summary>
        /// Получает помещение дома с дополнительной информацией по идентификатору.
        /// </summary>
        /// <param name="roomId">Идентификатор помещения дома</param>
        /// <param name="roomFlags">Комбинация двоичных флагов RoomInfoFlags, определяющая состав включаемой информации</param>
        /// <returns>Объект типа ResponseGetRoom</returns>
        [WebMethod(EnableSession = true, Description = "Получает помещение дома с дополнительной информацией по идентификатору.")]
        [XmlInclude(typeof(ResponseGetRoom))]
        [SoapInclude(typeof(ResponseGetRoom))]
        public ResponseGetRoom GetRoomByIdExtended(int roomId, Rallatro.Communal.RoomInfoFlags roomFlags)
        {
          AppLogger.LogDebug("RALLATRO API. Получение помещения дома с дополнительной информацией по идентификатору.", CLASS_NAME);
          if (roomId <= 0)
            return new ResponseGetRoom() { ErrorMessage = "Некорректный идентификатор помещения дома.", ErrorCode = ErrorCode.IncorrectRequest };
          // The room id is validated here, before the authorization check inside GetRoomInternal,
          // so bad ids get IncorrectRequest regardless of login state.
          return GetRoomInternal(roomId, roomFlags);
        }

        /// <summary>
        /// Получает объект помещения по его идентификатору.
        /// </summary>
        /// <param name="id">Идентификатор помещения дома</param>
        /// <param name="roomFlags">Комбинация двоичных флагов RoomInfoFlags, определяющая состав включаемой информации</param>
        /// <returns>Объект типа ResponseGetRoom</returns>
        private ResponseGetRoom GetRoomInternal(int id, Rallatro.Communal.RoomInfoFlags roomFlags)
        {
          try
          {
            AppLogger.LogDebug("RALLATRO API. Получение помещения.", CLASS_NAME);
            if (!Authorization.IsUserAuthorized)
              throw new ApiNoConnectionException();

            // Unlike the node helper, the room flags go only to the server lookup. The conversion
            // below takes no flags, so any extra room detail must arrive on the object GetById
            // returns.
            var room = SessionContext.Server.Rooms.GetById(id, roomFlags);

            // As with nodes, a room that is not found yields Room = null without an error code.
            if (room == null)
              return new ResponseGetRoom() { Room = null };
            return new ResponseGetRoom() { Room = ObjectConverter.ConvertToApiRoom(room) };
          }
          catch (Exception ex)
          {
            var result = ApiExceptionHandler.Handle(ex, "Ошибка получения помещения.");
            return new ResponseGetRoom() { ErrorMessage = result.ErrorMessage, ErrorCode = result.ErrorCode };
          }
        }

        /// <summary>
        /// Получает точку учета по идентификатору или номеру.
        /// </summary>
        /// <param name="id">Идентификатор точки учета</param>
        /// <param name="number">Номер точки учета</param>
        /// <param name="flags">Флаг-комбинация, определяющая состав включаемой информации</param>
        /// <returns>Возвращает объект типа ResponseGetMeasurePoint</returns>
        private ResponseGetMeasurePoint GetMeasurePointInternal(int? id, int? number, MeasurePointInfoFlags flags)
        {
          // Each public wrapper supplies exactly one of id and number. If both were supplied, the
          // number lookup would run second and replace the id result. With both null, neither
          // lookup runs and the response reports no measure point.
          try
          {
            AppLogger.LogDebug("RALLATRO API. Получение точки учета.", CLASS_NAME);
            if (!Authorization.IsUserAuthorized)
              throw new ApiNoConnectionException();

            Rallatro.Core.MeasurePoint measurePoint = null;

            if (id != null)
              measurePoint = SessionContext.Server.MeasurePoints.GetById((int)id, flags);
            
            if (number != null)
              measurePoint = SessionContext.Server.MeasurePoints.GetByNumber((int)number, flags);

            // A null lookup result is returned as a success with MeasurePoint = null rather than
            // as an error.
            if (measurePoint == null)
               return new ResponseGetMeasurePoint() { MeasurePoint = null };
            return new ResponseGetMeasurePoint() { MeasurePoint = ObjectConverter.ConvertToApiMeasurePoint(measurePoint) };
          }
          catch (Exception ex)
          {
            var result = ApiExceptionHandler.Handle(ex, "Ошибка получения точки учета.");
            return new ResponseGetMeasurePoint() { ErrorMessage = result.ErrorMessage, ErrorCode = result.ErrorCode };
          }
        }

        /// <summary>
        /// Получает список точек учета, доступных для учетной записи.
        /// </summary>
        /// <returns>Объект типа ResponseGetMeasurePointList</returns>
        [WebMethod(EnableSession = true, Description = "Получает список точек учета, доступных для учетной записи.")]
        [XmlInclude(typeof(ResponseGetMeasurePointList))]
        [SoapInclude(typeof(ResponseGetMeasurePointList))]
        public ResponseGetMeasurePointList GetMeasurePointList()
        {
          try
          {
            AppLogger.LogDebug("RALLATRO API. Получение списка точек учета.", CLASS_NAME);
            if (!Authorization.IsUserAuthorized)
              throw new ApiNoConnectionException();
            // GetList takes no arguments, so the result is whatever the server returns for this
            // call. Each item is converted in enumeration order, and an empty list gives an empty
            // array.
            var measurePointList = SessionContext.Server.MeasurePoints.GetList();
            var converted = new List<MeasurePoint>();
            foreach (var measurePoint in measurePointList)
            {
              var item = ObjectConverter.ConvertToApiMeasurePoint(measurePoint);
              converted.Add(item);
            }
            // The array is built from the List only after every conversion succeeds. A failure on
            // one item drops the whole list and returns an error instead.
            return new ResponseGetMeasurePointList() { MeasurePointList = converted.ToArray() };
          }
          catch (Exception ex)
          {
            var result = ApiExceptionHandler.Handle(ex, "Ошибка получения списка точек учета.");
            return new ResponseGetMeasurePointList() { ErrorMessage = result.ErrorMessage, ErrorCode = result.ErrorCode };
          }
        }

        /// <summary>
        /// Получает список объектов учета, доступных для учетной записи.
        /// </summary>
        /// <returns>Объект типа ResponseGetNodeList</returns>
        [WebMethod(EnableSession = true, Description = "Получает список объектов учета, доступных для учетной записи.")]
        [XmlInclude(typeof(ResponseGetNodeList))]
        [SoapInclude(typeof(ResponseGetNodeList))]
        public ResponseGetNodeList GetNodeList()
        {
          AppLogger.LogDebug("RALLATRO API. Получение списка объектов учета.", CLASS_NAME);
          // Delegates with NodeInfoFlags.None, so each listed node carries only the fields
          // ConvertToApiNode fills.
          return GetNodeListInternal(NodeInfoFlags.None);
        }

        /// <summary>
        /// Получает список объектов учета с расширенной информацией, доступных для учетной записи.
        /// </summary>
        /// <param name="flags">Флаг-комбинация, определяющая состав включаемой информации</param>
        /// <returns>Объект типа ResponseGetNodeList</returns>
        [WebMethod(EnableSession = true, Description = "Получает список объектов учета с расширенной информацией, доступных для учетной записи.")]
        [XmlInclude(typeof(ResponseGetNodeList))]
        [SoapInclude(typeof(ResponseGetNodeList))]
        public ResponseGetNodeList GetNodeListExtended(NodeInfoFlags flags)
        {
          AppLogger.LogDebug("RALLATRO API. Получение списка объектов учета с расширенной информацией.", CLASS_NAME);
          // The caller's flags reach both Nodes.GetList and the per-node expansion in the helper.
          return GetNodeListInternal(flags);
        }

        /// <summary>
        /// Builds the node list with the same per-node expansion as GetNodeInternal: the flags go
        /// to Nodes.GetList and then choose which related parts each converted node receives. The
        /// expansion code exists as two separate copies, so a change to how a node is expanded must
        /// be made in both to keep single-node and list responses alike.
        /// </summary>
        private ResponseGetNodeList GetNodeListInternal(NodeInfoFlags flags)
        {
          try
          {
            AppLogger.LogDebug("RALLATRO API. Получение списка объектов учета.", CLASS_NAME);
            if (!Authorization.IsUserAuthorized)
              throw new ApiNoConnectionException();

            var nodes = SessionContext.Server.Nodes.GetList(flags);
            var convertedNodes = new List<Node>();
            foreach (var node in nodes)
            {
              var apiNode = ObjectConverter.ConvertToApiNode(node);
              // With SystemInfo set, every node triggers its own GetAllMeasurePoints call and
              // conversion. The work and response size grow with the number of nodes times their
              // measure points.
              if (flags.HasFlag(NodeInfoFlags.SystemInfo))
              {
                var measurePointsInNode = node.Systems.GetAllMeasurePoints();
                MeasurePoint[] measurePoints = new MeasurePoint[measurePointsInNode.Length];
                for (int i = 0; i < measurePointsInNode.Length; i++)
                  measurePoints[i] = ObjectConverter.ConvertToApiMeasurePoint(measurePointsInNode[i]);
                apiNode.Systems = new NodeSytemsInformation(measurePoints);
              }
              if (flags.HasFlag(NodeInfoFlags.CustomerInfo) && node.Customer != null)
                apiNode.Customer = ObjectConverter.ConvertToApiCustomer(node.Customer);
              if (flags.HasFlag(NodeInfoFlags.ServicemanInfo) && node.Serviceman != null)
                apiNode.Serviceman = ObjectConverter.ConvertToApiServiceman(node.Serviceman);
              if (flags.HasFlag(NodeInfoFlags.ServiceCompanyInfo) && node.ServiceCompany != null)
                apiNode.ServiceCompany = ObjectConverter.ConvertToApiServiceCompany(node.ServiceCompany);

              // Nodes are added in the order GetList enumerates them. An exception on any node
              // aborts the loop, and the catch returns an error with no partial NodeList.
              convertedNodes.Add(apiNode);
            }
            return new ResponseGetNodeList() { NodeList = convertedNodes.ToArray() };
          }
          catch (Exception ex)
          {
            var result = ApiExceptionHandler.Handle(ex, "Ошибка получения списка объектов учета.");
            return new ResponseGetNodeList() { ErrorMessage = result.ErrorMessage, ErrorCode = result.ErrorCode };
          }
        }

        #endregion

        #region Данные интервальных профилей

        /// <summary>
        /// Получает потребление по точке учета.
        /// </summary>
        /// <param name="measurePointId">Идентификатор точки учета</param>
        /// <param name="startDate">Дата начала периода получения данных</param>
        /// <param name="endDate">Дата конца периода получения данных</param>
        /// <param name="dataType">Тип данных</param>
        /// <returns>Объект типа ResponseGetMeasurePointConsumption</returns>
        [WebMethod(EnableSession = true, Description = "Получает потребление по точке учета.")]
        [XmlInclude(typeof(ResponseGetMeasurePointConsumption))]
        [SoapInclude(typeof(ResponseGetMeasurePointConsumption))]
        [XmlInclude(typeof(ElectricConsumptionRecord))]
        [XmlInclude(typeof(GasConsumptionRecord))]
        [XmlInclude(typeof(WaterConsumptionRecord))]
        [SoapInclude(typeof(ElectricConsumptionRecord))]
        [SoapInclude(typeof(GasConsumptionRecord))]
        [SoapInclude(typeof(WaterConsumptionRecord))]
        public ResponseGetMeasurePointConsumption GetMeasurePointConsumption(int measurePointId, DateTime startDate, DateTime endDate, DeviceDataType dataType)
        {
          try
          {
            AppLogger.LogDebug("RALLATRO API. Получение потребления по точке учета.", CLASS_NAME);
            // Authorization is checked before the arguments here, the reverse of the single-entity
            // getters. An unauthenticated caller therefore gets the no-connection error even when
            // the id or dates are invalid.
            if (!Authorization.IsUserAuthorized)
              throw new ApiNoConnectionException();
            if (measurePointId <= 0)
              return new ResponseGetMeasurePointConsumption() { ErrorMessage = "Некорректный идентификатор точки учета.", ErrorCode = ErrorCode.IncorrectRequest };
            // Both years must lie in 1900 through 2100 inclusive, and the start may not be after
            // the end. Equal start and end pass because only startDate > endDate is rejected.
            // Whole DateTime values are compared, so the time of day counts too.
            if (startDate.Year < 1900 || startDate.Year > 2100 || endDate.Year < 1900 || endDate.Year > 2100 || startDate > endDate)
              return new ResponseGetMeasurePointConsumption() { ErrorMessage = "Некорректный период получения данных.", ErrorCode = ErrorCode.IncorrectRequest };
            // Only the four consumption types listed are accepted. Any other DeviceDataType value
            // is rejected before the measure point is loaded.
            if (dataType != DeviceDataType.ElectricConsumption && 
                dataType != DeviceDataType.GasConsumption && 
                dataType != DeviceDataType.WaterConsumption &&
                dataType != DeviceDataType.HeatEnergyConsumption)
              return new ResponseGetMeasurePointConsumption() { ErrorMessage = "Тип данных задан неверно.", ErrorCode = ErrorCode.IncorrectRequest };

            // The one-argument GetById is used with no info flags. Here a null result is reported
            // as a UserMessage error, unlike the null-payload success returned by the getters
            // above.
            var measurePoint = SessionContext.Server.MeasurePoints.GetById(measurePointId);
            if (measurePoint == null)
              return new ResponseGetMeasurePointConsumption() { ErrorCode = ErrorCode.UserMessage, ErrorMessage = "Точка учета не существует или недоступна. Возможно она была удалена." };

            // The period and data type are passed through unchanged. The XmlInclude and
            // SoapInclude attributes on this method register the derived record types, so the
            // serializer can emit them inside the base-typed Data array.
            var consumptionRecords = measurePoint.Data.GetConsumption(startDate, endDate, dataType);
            return new ResponseGetMeasurePointConsumption() { Data = ObjectConverter.ConvertToApiConsumptionRecordArray(consumptionRecords) };
          }
          catch (Exception ex)
          {
            var result = ApiExceptionHandler.Handle(ex, "Ошибка получения данных потребления.");
            return new ResponseGetMeasurePointConsumption() { ErrorMessage = result.ErrorMessage, ErrorCode = result.ErrorCode };
          }
        }

        /// <summary>
        /// Получает показания по точке учета.
        /// </summary>
        /// <param name="measurePointId">Идентификатор точки учета</param>
        /// <param name="startDate">Дата начала периода получения данных</param>
        /// <param name="endDate">Дата конца периода получения данных</param>
        /// <returns>Объект типа ResponseGetMeasurePointTotals</returns>
        [WebMethod(EnableSession = true, Description = "Получает показания по точке учета.")]
        [XmlInclude(typeof(ResponseGetMeasurePointTotals))]
        [SoapInclude(typeof(ResponseGetMeasurePointTotals))]
        [XmlInclude(typeof(ElectricTotalsRecord))]
        [XmlInclude(typeof(GasTotalsRecord))]
        [XmlInclude(typeof(WaterTotalsRecord))]
        [SoapInclude(typeof(ElectricTotalsRecord))]
        [SoapInclude(typeof(GasTotalsRecord))]
        [SoapInclude(typeof(WaterTotalsRecord))]
        public ResponseGetMeasurePointTotals GetMeasurePointTotals(int measurePointId, DateTime startDate, DateTime endDate)
        {
          try
          {
            AppLogger.LogDebug("RALLATRO API. Получение показаний по точке учета.", CLASS_NAME);
            if (!Authorization.IsUserAuthorized)
              throw new ApiNoConnectionException();
            if (measurePointId <= 0)
              return new ResponseGetMeasurePointTotals() { ErrorMessage = "Некорректный идентификатор точки учета.", ErrorCode = ErrorCode.IncorrectRequest };
            // This uses the same period rule as consumption: years 1900 to 2100 and a start no
            // later than the end. Totals take no data-type argument, so there is no type check.
            if (startDate.Year < 1900 || startDate.Year > 2100 || endDate.Year < 1900 || endDate.Year > 2100 || startDate > endDate)
              return new ResponseGetMeasurePointTotals() { ErrorMessage = "Некорректный период получения данных.", ErrorCode = ErrorCode.IncorrectRequest };

            var measurePoint = SessionContext.Server.MeasurePoints.GetById(measurePointId);
            if (measurePoint == null)
              return new ResponseGetMeasurePointTotals() { ErrorCode = ErrorCode.UserMessage, ErrorMessage = "Точка учета не существует или недоступна. Возможно она была удалена." };

            // The totals are read over the validated period, and the derived totals record types
            // are registered by this method's XmlInclude and SoapInclude attributes.
            var totalsRecords = measurePoint.Data.GetTotals(startDate, endDate);
            return new ResponseGetMeasurePointTotals() { Totals = ObjectConverter.ConvertToApiTotalsRecordArray(totalsRecords) };
          }
          catch (Exception ex)
          {
            var result = ApiExceptionHandler.Handle(ex, "Ошибка получения показаний по точке учета.");
            return new ResponseGetMeasurePointTotals() { ErrorMessage = result.ErrorMessage, ErrorCode = result.ErrorCode };
          }
        }

        #endregion

        #region Экспорт данных

        /// <summary>
        /// Экспорт данных потребления по точке учета в формат Xml 80020.
        /// </summary>
        /// <param name="measurePointId">Идентификатор точки учета</param>
        /// <param name="startDate">Дата начала периода получения данных</param>
        /// <param name="endDate">Дата конца периода получения данных</param>
        /// <returns>Объект типа ResponseExportMeasurePointDataToXml80020</returns>
        [WebMethod(EnableSession = true, Description = "Экспорт данных потребления по точке учета в формате Xml 80020.")]
        [XmlInclude(typeof(ResponseExportMeasurePointDataToXml80020))]
        [SoapInclude(typeof(ResponseExportMeasurePointDataToXml80020))]
        public ResponseExportMeasurePointDataToXml80020 ExportMeasurePointDataToXml80020(int measurePointId, DateTime startDate, DateTime endDate)
        {
          try
          {
            AppLogger.LogDebug("RALLATRO API. Экспорт данных потребления по точке учета в формат Xml 80020.", CLASS_NAME);
            if (!Authorization.IsUserAuthorized)
              throw new ApiNoConnectionException();
            if (measurePointId <= 0)
              return new ResponseExportMeasurePointDataToXml80020() { ErrorMessage = "Некорректный идентификатор точки учета.", ErrorCode = ErrorCode.IncorrectRequest };
            if (startDate.Year < 1900 || startDate.Year > 2100 || endDate.Year < 1900 || endDate.Year > 2100 || startDate > endDate)
              return new ResponseExportMeasurePointDataToXml80020() { ErrorMessage = "Некорректный период получения данных.", ErrorCode = ErrorCode.IncorrectRequest };

            var measurePoint = SessionContext.Server.MeasurePoints.GetById(measurePointId);
            if (measurePoint == null)
              return new ResponseExportMeasurePointDataToXml80020() { ErrorCode = ErrorCode.UserMessage, ErrorMessage = "Точка учета не существует или недоступна. Возможно она была удалена." };
            // Export is limited to electricity measure points. Any other SystemType is refused
            // with a UserMessage error before any data is read.
            if (measurePoint.SystemType != SystemType.Electricity)
              return new ResponseExportMeasurePointDataToXml80020() { ErrorCode = ErrorCode.UserMessage, ErrorMessage = "Экспорт данных в формат Xml80020 возможен только для системы электроснабжения." };

            // The export is fixed to consumption data with thirty-minute averaging; the caller
            // controls only the period.
            var bytes = measurePoint.Data.ExportElectricPowerToXml80020(startDate, endDate, ElectricDataKind.Consumption, ElectricPowerAveraging.ThirtyMinutes);
            // The exporter returns bytes, which are decoded as UTF-8 so the document can travel as
            // a string field of the response.
            var xml = System.Text.Encoding.UTF8.GetString(bytes);
            return new ResponseExportMeasurePointDataToXml80020() { Xml = xml };
          }
          catch (Exception ex)
          {
            var result = ApiExceptionHandler.Handle(ex, "Ошибка экспорта данных потребления по точке учета в формат Xml 80020.");
            return new ResponseExportMeasurePointDataToXml80020() { ErrorMessage = result.ErrorMessage, ErrorCode = result.ErrorCode };
          }
        }

        #endregion

        /// <summary>
        /// The full type name of this class, passed as the source tag to every AppLogger.LogDebug
        /// call. As a static readonly field it is computed once for the type.
        /// </summary>
        private static readonly string CLASS_NAME = typeof(Api).FullName;
      }
   }
