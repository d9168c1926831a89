/*
 * Tests Logger against real files in Helper.AppData. The constructor and Dispose both delete every
 * Helper*.log file, which covers the numbered archives that Archive builds, so each test starts
 * and ends with those files gone.
 */
using System;
using System.IO;
using Xunit;

namespace Helper.Tests
{
	public class LoggerTests : IDisposable
	{
		private static readonly string LogFile = Path.Combine(Helper.AppData, Properties.Resources.LogFileName);

		public LoggerTests()
		{
			Dispose();
		}

		public void Dispose()
		{
			foreach (string file in Directory.GetFiles(Helper.AppData, "Helper*.log"))
			{
				File.Delete(file);
			}
		}

		private static string Archive(int number)
		{
			return Path.Combine(Helper.AppData, "Helper" + number + ".log");
		}

		[Fact]
		public void OpenLogWritesHeaderToNewLog()
		{
			Logger.OpenLog();

			Assert.StartsWith(Properties.Resources.LogStarted, Logger.LogText);
		}

		[Fact]
		public void OpenLogMarksSmallLogAndKeepsEntries()
		{
			File.WriteAllText(LogFile, "entry" + Environment.NewLine);

			Logger.OpenLog();

			// A small log keeps its entries, and the LogOpened text is added after them instead of
			// the new-log header.
			Assert.Equal("entry" + Environment.NewLine + Properties.Resources.LogOpened, Logger.LogText);
		}

		[Fact]
		public void OpenLogArchivesLargeLogPastHighestNumberAndEmptiesIt()
		{
			File.WriteAllText(Archive(1), string.Empty);
			File.WriteAllText(Archive(3), string.Empty);
			// Archives 1 and 3 leave a gap at 2. The new archive is expected to take 4, one past
			// the highest number, rather than fill the gap.
			File.WriteAllText(LogFile, new string('x', 1048577));

			Logger.OpenLog();

			Assert.Equal(1048577, new FileInfo(Archive(4)).Length);
			Assert.Equal(string.Empty, Logger.LogText);
		}

		[Fact]
		public void OpenLogDeletesBackupsOlderThanThirtyDays()
		{
			File.WriteAllText(Archive(1), string.Empty);
			File.WriteAllText(Archive(2), string.Empty);
			// Only the 31-day-old file passes the thirty-day limit. Archive 2 keeps its current
			// write time and survives.
			File.SetLastWriteTime(Archive(1), DateTime.Now.AddDays(-31));

			Logger.OpenLog();

			Assert.False(File.Exists(Archive(1)));
			Assert.True(File.Exists(Archive(2)));
		}

		[Fact]
		public void AppendLineWritesMethodTextAndExceptionFlag()
		{
			Logger.AppendLine("plain line", "First");
			Logger.AppendLine("failed line", "Second", true);

			string[] lines = Logger.LogText.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			Assert.Equal(2, lines.Length);
			Assert.Contains("First", lines[0]);
			Assert.Contains("plain line", lines[0]);
			Assert.DoesNotContain(Properties.Resources.ExceptionFlag, lines[0]);
			Assert.Contains("Second", lines[1]);
			Assert.Contains("failed line", lines[1]);
			// Only the call passing true gets the exception flag and its closing text. The first
			// line must carry neither.
			Assert.Contains(Properties.Resources.ExceptionFlag + Properties.Resources.ExceptionFlagEnd, lines[1]);
		}

		[Fact]
		public void GetLastLogLinesGivesLastLinesOfLog()
		{
			// With no log file, asking for two lines gives a single newline.
			Assert.Equal(Environment.NewLine, Logger.GetLastLogLines(2));

			File.WriteAllLines(LogFile, new[] { "one", "two", "three" });

			// Only the last two lines come back, each followed by a newline.
			Assert.Equal("two" + Environment.NewLine + "three" + Environment.NewLine, Logger.GetLastLogLines(2));
		}
	}
}
