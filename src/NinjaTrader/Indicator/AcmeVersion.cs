/*
 * Labels a type with its name and its assembly's version; a null type gives an empty string.
 */
using System;
using System.Reflection;

namespace NinjaTrader.Indicator
{
	public sealed class AcmeVersion
	{
		private AcmeVersion()
		{
		}

		public static string ForType(Type t)
		{
			if(t == null)
				return string.Empty;

			Assembly assm = t.Assembly;
			Version ver = assm.GetName().Version;

			return t.Name + " - v" + ver.ToString();
		}
	}
}
