/*
 * Combines an alpha, clamped to 255, with a color's RGB; alpha at or below zero, or transparent
 * input, gives Transparent.
 */
using System.Drawing;

namespace NinjaTrader.Indicator
{
	public sealed class AcmeColor
	{
		private AcmeColor()
		{
		}

		public static Color Create(int a, Color c)
		{
			if(a <= 0 || c.A == 0)
				return Color.Transparent;

			a = System.Math.Max(0, System.Math.Min(255, a));
			return Color.FromArgb(a, c.R, c.G, c.B);
		}

		public static Color Create(double a, Color c)
		{
			return Create((int)a, c);
		}
	}
}
