/*
 * Chart points come in two forms. GenericChartDataPoint<T, U> has its X and Y set through
 * SetXvalue and SetYvalue. ChartDataPoint has one property per axis and numeric type, and its
 * setters throw.
 */
using Core.Exceptions;

namespace Garrora.ReportClasses
{
	public abstract class ChartDataPointBase
	{
		protected ChartDataPointBase()
		{ }


		public abstract void SetXvalue(object val);
		public abstract void SetYvalue(object val);

		/// <summary>
		/// The axis arguments only fix T and U by type inference, and the new point starts with
		/// default X and Y.
		/// </summary>
		public static ChartDataPointBase MakePoint<T, U>(ChartPointAxisValue<T> xaxis, ChartPointAxisValue<U> yaxis)
		{
			return new GenericChartDataPoint<T, U>();
		}

		
	}

	public class GenericChartDataPoint<T, U> : ChartDataPointBase
	{
		public T Xvalue { get; private set; }

		public U Yvalue { get; private set; }

		public override void SetXvalue(object val)
		{
			// Null becomes default(T), and any other value must cast or unbox to T exactly.
			this.Xvalue = val == null ? default(T) : (T)val;
		}

		public override void SetYvalue(object val)
		{
			this.Yvalue = val == null ? default(U) : (U)val;
		}
	}

  


	public class ChartDataPoint : ChartDataPointBase
	{
		public string label { get; set; }
		public decimal valueDecimal { get; set; }
		public decimal valueDecimalXaxis { get; set; }
		public int valueInteger { get; set; }
		public int valueIntegerXaxis { get; set; }

		public decimal? valueDecimalNullable { get; set; }

		public int? valueIntegerNullable { get; set; }
		public decimal? valueDecimalXaxisNullable { get; set; }
		public int? valueIntegerXaxisNullable { get; set; }

		public override void SetXvalue(object val)
		{
			throw new GarroraDeveloperException("SetXValue only to be used in generic implementation");
		}
		public override void SetYvalue(object val)
		{
			throw new GarroraDeveloperException("SetXValue only to be used in generic implementation");
		}
	}
}
