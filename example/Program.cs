// The short start that does the platform's part: it puts one indicator of src/ on the replay chart
// with default settings, replays a market-data CSV (the last hour live), paints the chart into a
// PNG file and prints what the indicator showed and logged.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using HostStandIn;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Indicator;

static class Program
{
	static int Main(string[] args)
	{
		if (args.Length < 1)
		{
			Console.Error.WriteLine("usage: Example <indicator class> [market data csv] [png file]");
			return 2;
		}
		Type type = typeof(AcmeUtils).Assembly.GetType("NinjaTrader.Indicator." + args[0]);
		if (type == null || !type.IsSubclassOf(typeof(Indicator)))
		{
			Console.Error.WriteLine("No indicator named " + args[0]);
			return 2;
		}
		string csv = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.csv");
		string png = args.Length > 2 ? args[2] : args[0] + ".png";

		// Each line: time, Last/Bid/Ask, price, volume.
		List<MarketDataEventArgs> data = File.ReadLines(csv).Skip(1).Select(line => line.Split(','))
			.Select(f => new MarketDataEventArgs(DateTime.Parse(f[0], CultureInfo.InvariantCulture),
				(MarketDataType)Enum.Parse(typeof(MarketDataType), f[1]), double.Parse(f[2], CultureInfo.InvariantCulture),
				long.Parse(f[3], CultureInfo.InvariantCulture))).ToList();

		Session rth = new Session("CME US Index Futures RTH", new TimeSpan(9, 30, 0), new TimeSpan(16, 0, 0));
		Session eth = new Session("CME US Index Futures ETH", new TimeSpan(18, 0, 0), new TimeSpan(17, 0, 0));
		Instrument instrument = new Instrument("ES 03-26", new MasterInstrument(0.25, rth));
		ReplayChart chart = new ReplayChart(instrument, new Period(PeriodType.Minute, 5), eth, data);
		Indicator indicator = (Indicator)Activator.CreateInstance(type);
		chart.Start(indicator, data.Max(e => e.Time).AddHours(-1));
		chart.Replay();
		using (Bitmap bitmap = chart.Paint(800, 400))
			bitmap.Save(png, ImageFormat.Png);
		chart.Close();

		foreach (string property in new[] { "Version", "Summary" })
			if (type.GetProperty(property) != null)
				Console.WriteLine(property + ": " + type.GetProperty(property).GetValue(indicator));
		foreach (KeyValuePair<string, Tuple<string, NinjaTrader.Gui.Chart.TextPosition>> text in chart.Texts)
			Console.WriteLine("Text " + text.Key + " (" + text.Value.Item2 + "): " + text.Value.Item1);
		foreach (KeyValuePair<LogLevel, string> line in chart.LogLines)
			Console.WriteLine(line.Key + ": " + line.Value);
		Console.WriteLine("Wrote " + png);
		return 0;
	}
}
