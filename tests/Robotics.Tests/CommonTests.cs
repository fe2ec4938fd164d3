/*
 * Tests the shared logging, command-line and framework start-up services. The logger test adds a
 * file logger to the static Logger and removes it in finally, so other tests do not keep writing
 * to it. The command-line tests register commands, parse an argument array and check the count of
 * commands run.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CALREFEN;
using CALREFEN.Common.CommandLine;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Reflection;
using Xunit;

namespace Robotics.Tests
{
	public class CommonTests
	{
		[Fact]
		public void Logger_WritesToFileLoggerOnlyFromItsLevelUp()
		{
			var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "app.log");
			var fileLogger = new FileLogger(path);
			Logger.AddLogger(fileLogger);
			try
			{
				Logger.Information("CommonTests", "below level");
				Logger.Error("CommonTests", "disk full");

				var text = "";
				// The text may reach the file after the call returns, so the file is polled up to
				// 100 times at 50 ms, about five seconds, until the error appears.
				for (var i = 0; i < 100 && !text.Contains("disk full"); i++)
				{
					Thread.Sleep(50);
					text = File.Exists(path) ? File.ReadAllText(path) : "";
				}

				Assert.Contains("[Error][CommonTests] disk full", text);
				// Information is below the file logger's level, so it must not reach the file.
				Assert.DoesNotContain("below level", text);
			}
			finally
			{
				Logger.RemoveLogger(fileLogger);
			}
		}

		[Fact]
		public void CommandLineManager_RunsGivenCommandsWithTheirParameters()
		{
			var manager = new CommandLineManager();
			string opened = null;
			var verbose = false;
			manager.AddCommand("o", "open", "Opens a file", "file.dat", 1, c => opened = c.Parameter[0]);
			manager.AddCommand("v", "verbose", "More output", c => verbose = true);
			manager.AddCommand("x", "export", "Exports", c => throw new InvalidOperationException());

			// The long name matches regardless of case and the quotes around the parameter are
			// removed; the unknown switch and the stray word are skipped.
			manager.Parse(new[] { "app.exe", "--OPEN", "\"my file.dat\"", "-unknown", "stray", "-v" });

			// Execute returns the number of commands run: open and verbose, so 2; export was never
			// given.
			Assert.Equal(2, manager.Execute());
			Assert.Equal("my file.dat", opened);
			Assert.True(verbose);
		}

		[Fact]
		public void CommandLineManager_SkipsWrongParameterCountAndRejectsDuplicateNames()
		{
			var manager = new CommandLineManager();
			var ran = false;
			manager.AddCommand("o", "open", "Opens a file", "file.dat", 1, c => ran = true);

			// Two parameters for a command that expects one mean it is not run.
			manager.Parse(new[] { "-o", "a.dat", "b.dat" });

			Assert.Equal(0, manager.Execute());
			Assert.False(ran);
			// "O" repeats the short name "o" of open apart from case, so adding it throws.
			Assert.Throws<ArgumentException>(() => manager.AddCommand("op", "O", "Other", c => { }));
		}

		[Fact]
		public void Framework_Initialize_ReflectsOverTheBaseAssemblies()
		{
			Framework.Initialize();

			Assert.True(Framework.IsInitialized);
			// After initialization the reflection cache holds the types of the base assemblies,
			// such as Logger.
			Assert.Contains(typeof(Logger), ReflectionCache.GetTypes());
		}
	}
}
