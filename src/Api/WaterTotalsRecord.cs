/*
 * Adds eight nullable double fields to MeasurePointTotalsRecord; null leaves any of them without a
 * value.
 */
using Rallatro.Web.Report;

namespace Rallatro.Web.Api
{
	public class WaterTotalsRecord : MeasurePointTotalsRecord
	{
		public double? WorkTime;
		public double? M_in;
		public double? M_out;
		public double? Q_in;
		public double? Q_out;
		public double? Q_delta;
		public double? V_in;
		public double? V_out;
	}
}
