// Stand-in for the vendor's licence service, which cannot be had: it always refuses. No key,
// setting, date or environment variable changes that.
namespace VendorLicense
{
	public static class L2Cache
	{
		public static void Try(NinjaTrader.Indicator.Indicator indicator, int product, ref long refID)
		{
			refID = 0;
		}

		public static string Summary
		{
			get { return "No licence was granted."; }
		}
	}
}
