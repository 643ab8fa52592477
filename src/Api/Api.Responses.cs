/*
 * Response types for the web API: a base Response carries an error message and an error code, and
 * each subclass adds one public payload field for a particular call. The payload is a single
 * entity, an array of records or an XML string.
 */
using System.Web;
using Rallatro.Data;
using Rallatro.Administration;
using Rallatro.Data.Provider;
using Rallatro;
using Rallatro.Data.AttributeExtensions;
using Rallatro.Data.DataValueOperations;
using Rallatro.BusinessLogic;
using Rallatro.Data.ConversionFormulas;

namespace Rallatro.Web.Api
{
    #region responses
    public class Response
    {
        /// <summary>
        /// Derived only from ErrorCode, so a response with a non-empty ErrorMessage but
        /// ErrorCode.None still reports no error.
        /// </summary>
        public bool IsError { get { return ErrorCode != ErrorCode.None; } }
        public string ErrorMessage = "";
        public ErrorCode ErrorCode = ErrorCode.None;

        public Response() { }
        /// <summary>
        /// Internal, so only code in this assembly can build a response with its error fields set
        /// through a constructor; outside code gets the parameterless constructor and the public
        /// fields.
        /// </summary>
        internal Response(string errorMessage, ErrorCode errorCode)
        {
            this.ErrorMessage = errorMessage;
            this.ErrorCode = errorCode;
        }
    }

    public class ResponseGetMeasurePoint : Response
    {
        public MeasurePoint MeasurePoint;
    }

    public class ResponseGetNode : Response
    {
        public Node Node;
    }

    public class ResponseGetRoom : Response
    {
        public Room Room;
    }

    public class ResponseGetMeasurePointList : Response
    {
        public MeasurePoint[] MeasurePointList;
    }

    public class ResponseGetNodeList : Response
    {
        public Node[] NodeList;
    }

    public class ResponseGetMeasurePointConsumption : Response
    {
        public MeasurePointConsumptionRecord[] Data;
    }

    public class ResponseGetMeasurePointTotals : Response
    {
        public MeasurePointTotalsRecord[] Totals;
    }

    public class ResponseExportMeasurePointDataToXml80020 : Response
    {
        public string Xml;
    }
    #endregion responses
}
