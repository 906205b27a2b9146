/*
 * Feeds a scripted console input to a BaseConsoleCommandsProcessor subclass that records each
 * argument array it receives. The test checks how each line is split and when reading stops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Utils.Common;
using Xunit;

namespace Tests.Utils
{
	/// <summary>
	/// Typed lines are split into arguments and handed to the processor.
	/// </summary>
	public class ConsoleCommandsTests
	{
		private sealed class Commands : BaseConsoleCommandsProcessor
		{
			public readonly List<string[]> Received = new List<string[]>();

			protected override void OnProcessCommand(string[] args)
			{
				Received.Add(args);

				// The thrown exception does not end processing: the next line is still received.
				if (args[0] == "fail")
					throw new InvalidOperationException("bad command");

				// Cancelling stops reading, so the line after quit never arrives.
				if (args[0] == "quit")
					CancelProcessing();
			}
		}

		[Fact]
		public void LinesAreSplitIntoArgumentsUntilCancelled()
		{
			var commands = new Commands();
			var input = Console.In;

			try
			{
				// The double space yields no empty argument, and the quoted name stays one
				// argument with its quotes kept.
				Console.SetIn(new StringReader("buy SBER  10\nfail\nsave \"my file.txt\" now\nquit\nnever\n"));
				commands.ProcessConsoleCommands();
			}
			finally
			{
				// Restores the real input so that later code does not read the script.
				Console.SetIn(input);
			}

			Assert.Equal(new[]
			{
				new[] { "buy", "SBER", "10" },
				new[] { "fail" },
				new[] { "save", "\"my file.txt\"", "now" },
				new[] { "quit" },
			}, commands.Received);
		}
	}
}
