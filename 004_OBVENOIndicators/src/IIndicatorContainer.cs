namespace OBVENO.Indicators
{
	using System.Drawing;

	/// <summary>
	/// The definition of the interface of the container indicator. 
	/// </summary>
	public interface IIndicatorContainer
	{
		/// <summary>
		/// Zone relative to the container; AbsoluteRegion gives the same zone in absolute
		/// coordinates.
		/// </summary>
		System.Drawing.Rectangle RelativeRegion { get; set; }

		System.Drawing.Rectangle AbsoluteRegion { get; set; }
        
		/// <summary>
		/// The event of an occurrence of the exchange, is activated during the exchange of zone. 
		/// </summary>
		event System.Action<System.Drawing.Rectangle> OnChange;
	}
}
