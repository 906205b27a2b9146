using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.Indicators.Technical
{
	/// <summary>
	/// The ChartHost runs print to the console, so they run one at a time, after the parallel tests.
	/// </summary>
	[CollectionDefinition("ChartHost", DisableParallelization = true)]
	public class ChartHostCollection
	{
	}

	/// <summary>
	/// Runs the ChartHost program as its users do (indicator name, data file, settings) and reads
	/// back what it printed: the series table and the alert, line and log sections.
	/// </summary>
	internal sealed class ChartHostRun
	{
		private ChartHostRun(string text)
		{
			Text = text;
		}

		public string Text { get; }

		/// <summary>A data file: es.txt beside the program, the others in examples/ChartHost/data.</summary>
		public static string Data(string name) => name == "es.txt"
			? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name)
			: Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "examples", "ChartHost", "data", name));

		public static ChartHostRun Run(string indicator, string dataFile, params string[] settings)
		{
			var output = new StringWriter();
			var console = Console.Out;
			Console.SetOut(output);
			try
			{
				Assert.Equal(0, ChartHost.Program.Main(new[] { indicator, Data(dataFile) }.Concat(settings).ToArray()));
			}
			finally
			{
				Console.SetOut(console);
			}

			return new ChartHostRun(output.ToString());
		}

		/// <summary>The values the table shows for series k, bar by bar (null past its end).</summary>
		public decimal?[] Series(int k) => Lines()
			.Select(l => l.Split('|'))
			.Where(c => c.Length > k + 1 && int.TryParse(c[0].Trim().Split(' ')[0], out _))
			.Select(c => c[k + 1].Trim().Length == 0 ? (decimal?)null : decimal.Parse(c[k + 1].Trim(), CultureInfo.InvariantCulture))
			.ToArray();

		/// <summary>The indented lines under a section header such as "Alerts:" or "Log:".</summary>
		public string[] Section(string header) => Lines()
			.SkipWhile(l => !l.StartsWith(header))
			.Skip(1)
			.TakeWhile(l => l.StartsWith("  "))
			.Select(l => l.Trim())
			.ToArray();

		private string[] Lines() => Text.Split(new[] { Environment.NewLine, "\n" }, StringSplitOptions.None);
	}
}
