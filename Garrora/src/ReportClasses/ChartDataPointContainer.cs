/*
 * Holds one series value's points, with BindingXAxis and BindingYAxis naming the point properties
 * a chart should bind to.
 */
using System.Collections.Generic;

namespace Garrora.ReportClasses
{
	public class ChartDataPointContainer
	{
		public string BindingXAxis { get; set; }

		public string BindingYAxis { get; set; }


		public List<ChartDataPointBase> DataPoints { get; private set; }


		public SeriesInfoValue Series { get; private set; }

		public ChartDataPointContainer(SeriesInfoValue sv)
		{
			this.DataPoints = new List<ChartDataPointBase>();
			this.Series = sv;
		}
	}
}
