/*
 * Logger writes timestamped lines to a log file in the application data folder and reads it back,
 * either whole or as its last lines. OpenLog does housekeeping: it deletes backup files older than
 * 30 days, creates the log with a start line if it is missing, and appends an opened marker while
 * the log is at most 1 MiB. Past that size it copies the log to a numbered archive and empties it.
 * AppendLine and OpenLog swallow every exception, so their file errors never reach callers.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Helper
{
    /// <summary>
    /// ファイルにログを取得するクラスです。
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// 例外示すフラグ
        /// </summary>
        private static string exceptionFlag = Properties.Resources.ExceptionFlag;
		/// <summary>
		/// ログファイルパスを取得します。
		/// </summary>
		private static string GetLogFilePath() { return Path.Combine(Helper.AppData, Properties.Resources.LogFileName); }
		/// <summary>
		/// AHTLogバックアップファイルのパスを取得します。
		/// </summary>
		private static string GetLogFilePathBackup() { return Path.Combine(Helper.AppData, Properties.Resources.LogBackupFileName); }

		/// <summary>
		/// すべてのログを取得します。
		/// </summary>
		public static string LogText {
			get {
				string result = string.Empty;
				// A missing log yields an empty string rather than an exception.
				if (File.Exists(GetLogFilePath())) {
					using (TextReader tr = new StreamReader(GetLogFilePath())) {
						result = tr.ReadToEnd();
					}
				}
				return result;
			}
		}

		/// <summary>
		/// 指定した行数のログを取得します。
		/// </summary>
		public static string GetLastLogLines(int numOfLines) {
			var lines = new System.Collections.Generic.List<string>() { string.Empty };
			if (File.Exists(GetLogFilePath())) {
				// Reads the current log; without a log the result is a single empty line.
				lines = File.ReadLines(GetLogFilePath()).Reverse().Take(numOfLines).ToList();
				// Reversing, taking and reversing again keeps the last numOfLines lines in file
				// order: lines A,B,C,D with 2 give C,D. A count of zero or less gives no lines.
				lines.Reverse();
			}

			var sb = new StringBuilder();
			foreach (string line in lines) {
				sb.AppendLine(line);
			}
			return sb.ToString();
		}

        /// <summary>
        /// ログファイルにログを記載します。
        /// </summary>
        public static void AppendLine(string line, string method = "", bool isException = false)
        {
			try {
				using (var sw = new StreamWriter(GetLogFilePath(), true)) {
                    // The exception marker goes in the last slot only when isException is set;
                    // otherwise that slot is empty.
                    sw.WriteLine(Properties.Resources.LogLineFormat, DateTime.Now.ToShortDateString(),
                        DateTime.Now.ToLongTimeString(),
                        method,
                        line,
                        (isException ? exceptionFlag + Properties.Resources.ExceptionFlagEnd : string.Empty));
                }
            }
            catch {
                //スレッド制御不能地点から呼ばれると、ファイル確保の同期が取れないらしい
                //ログを書き込み不可ならあきらめる
            }
        }

        /// <summary>
        ///　ログを開きます。
        /// </summary>
		public static void OpenLog() {
			// Remove old log backup
			try {
				string[] logFileBackups = Directory.GetFiles(Helper.AppData, Properties.Resources.LogBackupPattern);
				for (int i = 0; i < logFileBackups.Length; i++) {
					var s = logFileBackups[i];
					var span = DateTime.Now - File.GetLastWriteTime(s);
					// Backups last written more than 30 days ago are removed. A failing delete
					// ends the rest of this pass.
					if (span.TotalDays > 30) {
						File.Delete(s);
					}
				}
			} catch {
			}

			try {
                //Ver2.3.2.0からログが巨大化しまくるので、切り捨てロギングを入れてみる
                var file = new FileInfo(GetLogFilePath());
                if (!file.Exists)
                {
					File.WriteAllText(GetLogFilePath(), Properties.Resources.LogStarted + DateTime.Now.ToLongDateString() + Environment.NewLine);
					// Refresh makes Length see the newly written file, because FileInfo caches the
					// earlier state that the file did not exist.
					file.Refresh();
				}
                // The limit of 1048576 bytes is 1 MiB.
                if(file.Length <= 1048576)
                {
                    File.AppendAllText(GetLogFilePath(), Properties.Resources.LogOpened);
                    return;
                }

				//ファイルサイズが大きすぎる時は、ファイル名の最後に通し番号を付けてバックアップして空で保存しなおす
				{
					var name = Path.GetFileNameWithoutExtension(GetLogFilePath());
					var ext = Path.GetExtension(GetLogFilePath());

					int max = 0;
					var backups = Directory.GetFiles(Path.GetDirectoryName(GetLogFilePath()), name + Properties.Resources.LogArchivePattern);
					foreach (var backup in backups)
					{
						// This scans back from just before the last dot over digits to find the
						// trailing number. For "log12.txt" it gives "12". A name without digits
						// fails to parse and counts as 0.
						int i = backup.LastIndexOf('.') - 1;
						for (; Char.IsNumber(backup[i]); i--)
						{
						}
						string num = backup.Substring(i + 1);
						num = num.Remove(num.IndexOf('.'));

						int value = 0;
						int.TryParse(num, out value);
						if (max < value)
						{
							max = value;
						}
					}
					// The next archive number is one above the highest found: archives 1 and 3
					// give 4, and no archives give 1.
					max++;

					var remain = Path.GetDirectoryName(GetLogFilePath()) + Properties.Resources.DirectorySeparator + name + max + ext;
					// The copy overwrites any file of that name, and then the live log is
					// truncated to empty.
					File.Copy(GetLogFilePath(), remain, true);
                    File.WriteAllText(GetLogFilePath(), string.Empty);
                }
            }
            catch
            {
                //なんかエラーでちゃってもスルー
            }
        }

    }
}
