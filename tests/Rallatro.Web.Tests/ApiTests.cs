/*
 * Integration tests of the site's Api.asmx service, which call each method either as JSON through
 * the ScriptService route or as a SOAP envelope, then check error codes, messages and returned
 * objects. Json and Soap send the request and unwrap the reply, and List and Value pick parts out
 * of the result. Every call shares one HttpClient with a cookie container, so a Login earlier in a
 * test carries its session to the later calls of that test. JSON error codes are compared as
 * numbers, while SOAP error codes come back as text such as "None".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using Xunit;

namespace Rallatro.Web.Tests
{
	[Collection("Site")]
	public class ApiTests
	{
		/// <summary>
		/// XML namespace of the service elements: Soap uses it to name request parameters and the
		/// SOAPAction, and Value uses it to find response fields.
		/// </summary>
		private const string Ns = "http://www.metering.example/website/api";
		private readonly SiteFixture site;
		private readonly HttpClient client;

		public ApiTests(SiteFixture site)
		{
			this.site = site;
			// The cookie container keeps the session cookie set by Login. xUnit builds a new class
			// instance for each test, so tests never share sign-in state through this client.
			client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri("http://127.0.0.1:" + site.Port) };
		}

		/// <summary>Вызов метода как JSON (ScriptService): результат — словарь поля "d".</summary>
		private Dictionary<string, object> Json(string method, object parameters)
		{
			// An anonymous object serializes to a JSON object whose member names must match the
			// web method's parameter names.
			var serializer = new JavaScriptSerializer();
			var content = new StringContent(serializer.Serialize(parameters), Encoding.UTF8, "application/json");
			// The call blocks on .Result and never checks the HTTP status, so only the body
			// decides the outcome.
			var text = client.PostAsync("/Api.asmx/" + method, content).Result.Content.ReadAsStringAsync().Result;
			// The reply wraps the method's return value in "d". The cast fails if a method returns
			// anything other than a JSON object.
			return (Dictionary<string, object>)serializer.Deserialize<Dictionary<string, object>>(text)["d"];
		}

		/// <summary>Вызов метода как SOAP (параметры без обертки): результат — элемент ответа.</summary>
		private XElement Soap(string method, params object[] parameters)
		{
			// Parameters go straight under Body without a method wrapper element, and each one is
			// named in the service namespace.
			XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/", ns = Ns;
			var body = new XElement(soap + "Body");
			// Parameters come in name/value pairs. For example, Soap("Login", "userName",
			// "operator", "password", "operator") yields two elements, and an odd count throws on
			// parameters[i + 1].
			for (int i = 0; i < parameters.Length; i += 2)
				body.Add(new XElement(ns + (string)parameters[i], parameters[i + 1]));
			var request = new HttpRequestMessage(HttpMethod.Post, "/Api.asmx") { Content = new StringContent(new XElement(soap + "Envelope", body).ToString(), Encoding.UTF8, "text/xml") };
			// SOAPAction is the quoted namespace, then "/", then the method name. The service uses
			// it to pick the method.
			request.Headers.Add("SOAPAction", "\"" + Ns + "/" + method + "\"");
			// Single demands exactly one Body holding exactly one element, the method's response.
			return XDocument.Parse(client.SendAsync(request).Result.Content.ReadAsStringAsync().Result).Descendants(soap + "Body").Single().Elements().Single();
		}

		/// <summary>
		/// Casts each item of a deserialized JSON array to its dictionary form.
		/// </summary>
		private static List<Dictionary<string, object>> List(object array)
		{
			return ((System.Collections.IEnumerable)array).Cast<Dictionary<string, object>>().ToList();
		}

		/// <summary>
		/// Takes the first match at any depth, so fields nested inside result objects, such as
		/// ErrorCode, are found wherever they sit.
		/// </summary>
		private static string Value(XElement result, string name)
		{
			return result.Descendants(XName.Get(name, Ns)).First().Value;
		}

		[Fact]
		public void LoginAndLogout()
		{
			// An empty user name and a 31-character one are both refused with ErrorCode 1.
			Assert.Equal(1, Json("Login", new { userName = "", password = "x" })["ErrorCode"]);
			Assert.Equal(1, Json("Login", new { userName = new string('a', 31), password = "x" })["ErrorCode"]);
			var wrong = Json("Login", new { userName = "admin", password = "wrong" });
			Assert.Equal("Неверное имя входа или пароль.", wrong["ErrorMessage"]);
			// The successful admin login leaves a live session cookie, and the SOAP Logout below
			// runs on it.
			Assert.Equal(0, Json("Login", new { userName = "admin", password = "admin" })["ErrorCode"]);
			Assert.Equal("None", Value(Soap("Logout"), "ErrorCode"));
			Assert.Equal("None", Value(Soap("Login", "userName", "operator", "password", "operator"), "ErrorCode"));
		}

		[Fact]
		public void CallsBeforeSignIn_GiveTheNoConnectionError()
		{
			// This test's client has not logged in, so both the JSON and SOAP routes give the
			// lost-connection message.
			Assert.Equal("Соединение с сервером не установлено или было разорвано.", Json("GetMeasurePointList", new { })["ErrorMessage"]);
			Assert.Equal("Соединение с сервером не установлено или было разорвано.", Value(Soap("GetNodeList"), "ErrorMessage"));
		}

		[Fact]
		public void Objects_ComeWithTheInformationAskedFor()
		{
			Json("Login", new { userName = "admin", password = "admin" });

			var point = (Dictionary<string, object>)Json("GetMeasurePointByNumber", new { measurePointNumber = 4 })["MeasurePoint"];
			Assert.Equal("Котельная № 9 — Электроэнергия", point["FullTitle"]);
			Assert.Equal("EL-230", ((Dictionary<string, object>)point["Counter"])["SerialNumber"]);
			var nodes = List(Json("GetNodeListExtended", new { flags = "SystemInfo, CustomerInfo, ServicemanInfo" })["NodeList"]);
			// The first node holds four measure points and the customer. Asking for ServicemanInfo
			// still gives null for a node with no serviceman.
			Assert.Equal(4, List(((Dictionary<string, object>)nodes[0]["Systems"])["MeasurePoints"]).Count);
			Assert.Equal("МУП «Теплосеть»", ((Dictionary<string, object>)nodes[0]["Customer"])["Title"]);
			Assert.Null(nodes[1]["Serviceman"]);
			var node = (Dictionary<string, object>)Json("GetNodeByIdExtended", new { nodeId = 1, flags = "SystemInfo, CustomerInfo" })["Node"];
			Assert.Equal(4, List(((Dictionary<string, object>)node["Systems"])["MeasurePoints"]).Count);
			Assert.Equal("МУП «Теплосеть»", ((Dictionary<string, object>)node["Customer"])["Title"]);
			var room = Soap("GetRoomByIdExtended", "roomId", 1, "roomFlags", "Counters");
			Assert.Equal("Кв. 1", Value(room, "Title"));
			// The room's counter serial numbers must come in exactly this order.
			Assert.Equal(new[] { "ХВ-1001", "ГВ-1001", "ЭЛ-1001" }, room.Descendants(XName.Get("Counters", Ns)).Elements().Select(c => c.Element(XName.Get("SerialNumber", Ns)).Value));
			Assert.Equal("Котельная № 10", Value(Soap("GetNodeByNumber", "nodeNumber", 110), "Title"));
		}

		[Fact]
		public void ConsumptionAndTotals_ForEachResource_AndTheirRefusals()
		{
			Json("Login", new { userName = "admin", password = "admin" });
			// Dates are sent as yyyy-MM-dd strings, and the period runs from three days back to
			// today.
			string start = DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd"), end = DateTime.Today.ToString("yyyy-MM-dd");
			Func<int, string, List<Dictionary<string, object>>> consumption = (id, type) => List(Json("GetMeasurePointConsumption", new { measurePointId = id, startDate = start, endDate = end, dataType = type })["Data"]);

			// The heat point gives three rows for this period.
			Assert.Equal(3, consumption(1, "HeatEnergyConsumption").Count);
			Assert.Contains("T_in", consumption(1, "HeatEnergyConsumption")[0].Keys);
			Assert.Contains("V_std", consumption(5, "GasConsumption")[0].Keys);
			Assert.Contains("Ap1", consumption(4, "ElectricConsumption")[0].Keys);
			Assert.Equal(3, consumption(3, "WaterConsumption").Count);
			// Asking a water point for gas data gives an empty list, not an error.
			Assert.Empty(consumption(3, "GasConsumption"));
			Assert.Equal("Тип данных задан неверно.", Json("GetMeasurePointConsumption", new { measurePointId = 1, startDate = start, endDate = end, dataType = "Day" })["ErrorMessage"]);
			// Swapping start and end dates is refused as an incorrect period.
			Assert.Equal("Некорректный период получения данных.", Json("GetMeasurePointTotals", new { measurePointId = 1, startDate = end, endDate = start })["ErrorMessage"]);
			var totals = Soap("GetMeasurePointTotals", "measurePointId", 5, "startDate", start, "endDate", end);
			// The SOAP totals of the gas point carry four V_std elements.
			Assert.Equal(4, totals.Descendants(XName.Get("V_std", Ns)).Count());
			// The XML document comes back as a string in "Xml". An end of T23:59:59 on the start
			// date covers that whole day.
			var xml = XDocument.Parse((string)Json("ExportMeasurePointDataToXml80020", new { measurePointId = 4, startDate = start, endDate = start + "T23:59:59" })["Xml"]);
			Assert.Equal("80020", (string)xml.Root.Attribute("class"));
			Assert.Equal("7701234567", xml.Root.Element("sender").Element("inn").Value);
			// Export from point 1 is refused because only electricity points can be exported.
			Assert.Equal("Экспорт данных в формат Xml80020 возможен только для системы электроснабжения.",
				Json("ExportMeasurePointDataToXml80020", new { measurePointId = 1, startDate = start, endDate = end })["ErrorMessage"]);
		}

		[Fact]
		public void Xml80020_OfADayOfLastMonth_HoldsItsHalfHours()
		{
			Json("Login", new { userName = "admin", password = "admin" });
			var day = DateTime.Today.AddMonths(-1).ToString("yyyy-MM-dd");

			var xml = XDocument.Parse((string)Json("ExportMeasurePointDataToXml80020", new { measurePointId = 4, startDate = day, endDate = day + "T23:59:59" })["Xml"]);

			// A whole day gives 24 × 2 = 48 half-hour periods in the first measuring channel.
			Assert.Equal(48, xml.Descendants("measuringchannel").First().Elements("period").Count());
		}
	}
}
