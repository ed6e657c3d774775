/*
 * Runs an external program with no window and waits for it to exit. It returns all the text the
 * program printed on both output streams as one string, or an empty string when the program cannot
 * be started.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace PLMusicFileCollecter
{
    /// <summary>
    /// 外部プログラムを実行するサービスクラス
    /// </summary>
    static class ProcessService
    {
        /// <summary>
        /// 外部プログラムをウィンドウなしで実行し、終了まで待って出力を返す
        /// </summary>
        /// <param name="fileName">実行ファイルのパス</param>
        /// <param name="workingDirectory">作業フォルダー</param>
        /// <param name="arguments">コマンドライン引数</param>
        /// <returns>標準出力と標準エラー出力の全文。起動できなければ空文字列</returns>
        internal static string AsyncProcessWithStdOut(string fileName, string workingDirectory, string arguments)
        {
            // Both stream handlers share this builder and can run on different threads, hence the
            // locks.
            var output = new StringBuilder();
            var startInfo = new ProcessStartInfo
            {
                FileName = fileName,
                WorkingDirectory = workingDirectory,
                Arguments = arguments,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };

            try
            {
                using (var process = new Process { StartInfo = startInfo })
                {
                    // Both streams are read asynchronously, so a full pipe never blocks the program.
                    DataReceivedEventHandler append = (s, e) =>
                    {
                        // Null data marks the end of a stream and is not added.
                        if (e.Data != null)
                        {
                            lock (output)
                            {
                                // Lines from both streams go in the order they arrive, each
                                // followed by a line break.
                                output.AppendLine(e.Data);
                            }
                        }
                    };
                    process.OutputDataReceived += append;
                    process.ErrorDataReceived += append;

                    // The asynchronous reads can only begin after Start.
                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    // Without a timeout this also waits until both streams have been read to the end.
                    process.WaitForExit();
                }
            }
            catch (Exception)
            {
                // 実行ファイルがない、作業フォルダーがないなど
                return string.Empty;
            }

            lock (output)
            {
                return output.ToString();
            }
        }
    }
}
