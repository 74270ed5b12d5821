// Stand-in for the trading platform's NinjaTrader.Cbi API (the host program cannot be had):
// only the members that the indicators call.
using System;
using System.IO;
using NinjaTrader.Data;

namespace NinjaTrader.Cbi
{
	public enum LogLevel
	{
		Information,
		Warning,
		Error
	}

	public enum Provider
	{
		Kinetick,
		Simulator
	}

	public static class Core
	{
		/// <summary>
		/// The user's data folder of this machine, ending in a separator.
		/// </summary>
		public static string UserDataDir
		{
			get
			{
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "HostStandIn")
					+ Path.DirectorySeparatorChar;
			}
		}
	}

	public class Instrument
	{
		public Instrument(string fullName, MasterInstrument masterInstrument)
		{
			FullName = fullName;
			MasterInstrument = masterInstrument;
		}

		public string FullName { get; private set; }
		public MasterInstrument MasterInstrument { get; private set; }
	}

	public class MasterInstrument
	{
		public MasterInstrument(double tickSize, Session session)
		{
			TickSize = tickSize;
			Session = session;
		}

		public double TickSize { get; private set; }

		/// <summary>
		/// The instrument's default session.
		/// </summary>
		public Session Session { get; private set; }

		public double Round2TickSize(double price)
		{
			// Decimal arithmetic keeps the result on the tick grid, so equal prices compare equal.
			decimal tick = (decimal)TickSize;
			return (double)(Math.Round((decimal)price / tick) * tick);
		}

		public string FormatPrice(double price)
		{
			int decimals = (decimal.GetBits((decimal)TickSize)[3] >> 16) & 0xFF;
			return price.ToString("F" + decimals);
		}
	}
}
