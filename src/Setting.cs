/*
 * Application-wide static state: window references, paths derived from the application and temp
 * folders, fixed limits, and compiled regular expressions that clean and check names and paths. It
 * also holds flags that coordinate UI events with the long-running list, write and undo processes.
 * The fields are set when the class is first used, and most can be changed by any code that uses
 * them.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows;

namespace PLMusicFileCollecter
{
    static class Setting
    {
        #region Variables

        internal static MainWindow mainWindow = null;
        internal static UsageWindow usageWindow = null;
        internal static string AppName = "PLMusicFileCollecter";
        internal static string AppFolder = System.AppDomain.CurrentDomain.BaseDirectory;
        internal static string InfFileName = $"{AppName}.inf";
        /// <summary>
        /// GetTempPath combined with PLMF\ gives a work folder path that ends in a backslash.
        /// </summary>
        internal static string WorkFolder = Path.Combine(Path.GetTempPath(), "PLMF\\");

        internal static string UsageMdPath = Path.Combine(AppFolder, "Usage.md");
        internal static string UsageHtmlPath = Path.Combine(AppFolder, "usage.html");
        internal static bool MadeUsageHtml = false;
        internal static readonly int ComboBoxDropListMaxCount = 200;
        /// <summary>
        /// Upper limit on the length of a file-name definition.
        /// </summary>
        internal static readonly int FilenameDefMaxLength = 256;

        // Constant
        internal static readonly int FileBufferSize = 64 * 1024 * 1024;
        /// <summary>
        /// Each mark starts with a space so it can be appended directly to a column header.
        /// </summary>
        internal static readonly Dictionary<Direction, string> DirectionMark = new Dictionary<Direction, string>
        {
            { Direction.Ascending, " △" },
            { Direction.Descending, " ▽" }
        };
        /// <summary>
        /// Nine headers, in the order the list columns are shown.
        /// </summary>
        internal static List<string> ColumnNames = new List<String>
        {
            "対象", "No", "転送元フォルダー", "転送元ファイル", "拡張子", "サイズ", "転送先フォルダー", "転送先ファイル", "コメント"
        };
        /// <summary>
        /// Matches one character not allowed in a file name: codes 0x00 to 0x1F and &lt; &gt; : " /
        /// \ | ? *. MakeFilenameSubForString uses it to replace such characters in metadata.
        /// </summary>
        internal static System.Text.RegularExpressions.Regex regexNotForFilename 
            = new System.Text.RegularExpressions.Regex(
                @"[\x00-\x1f<>:\x22/\x5C\|\?\*]",
                System.Text.RegularExpressions.RegexOptions.Compiled);
        /// <summary>
        /// The same set without the backslash, so text that contains folder separators can still be
        /// tested.
        /// </summary>
        internal static System.Text.RegularExpressions.Regex regexNotForFilenameButYen
            = new System.Text.RegularExpressions.Regex(
                @"[\x00-\x1f<>:\x22/\|\?\*]",
                System.Text.RegularExpressions.RegexOptions.Compiled);
        /// <summary>
        /// As the previous pattern, but the question mark is allowed as well.
        /// </summary>
        internal static System.Text.RegularExpressions.Regex regexNotForFilenameButYenQuestion
            = new System.Text.RegularExpressions.Regex(
                @"[\x00-\x1f<>:\x22/\|\*]",
                System.Text.RegularExpressions.RegexOptions.Compiled);
        // NetWorkPath simple
        internal static System.Text.RegularExpressions.Regex regexPathHead
            = new System.Text.RegularExpressions.Regex(
                @"^([a-z]:\x5C|\x5C\x5C[^\x00-\x1f ]+)", 
                System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.ExplicitCapture | System.Text.RegularExpressions.RegexOptions.Compiled);
        /// <summary>
        /// Together with regexWhiteSpaceTail, it trims characters with codes 0 to 32 from the ends
        /// of metadata values.
        /// </summary>
        internal static Regex regexWhiteSpaceHead 
            = new Regex(@"^[\x00-\x20]+", System.Text.RegularExpressions.RegexOptions.Compiled);
        internal static Regex regexWhiteSpaceTail 
            = new Regex(@"[\x00-\x20]+$", System.Text.RegularExpressions.RegexOptions.Compiled);
        /// <summary>
        /// Matches a dot followed by 1 to 9 ASCII letters, digits or underscores at the start. With
        /// no end anchor, a longer extension still matches on its first nine characters.
        /// </summary>
        internal static Regex regexExtension 
            = new Regex(@"^\.[a-zA-Z_0-9]{1,9}", System.Text.RegularExpressions.RegexOptions.Compiled);

        // Flag
        internal static bool Loading = false;
        internal static bool UIEventEnable = true;
        /// <summary>
        /// Set while preview rows are being built.
        /// </summary>
        internal static bool makingPreInfos = false;

        // ListView
        internal static MakeListView LatestUpdatePart = MakeListView.None;
        internal static MakeListView CurrentUpdatePart = MakeListView.None;
        internal static bool NeedScrollPosition = false;
        internal static string UsageScrollTop;
        internal static string UsageScrollLeft;
        /// <summary>
        /// Checked by the write process to stop early.
        /// </summary>
        internal static bool BreakWriteProcess = false;      // 書き込みプロセスの中止
        internal static bool RunningUndo = false;
        internal static bool BreakUndoProcess = false;      // アンドゥプロセスの中止

        // Dict
        internal static bool IsValidDefinition = false;
        /// <summary>
        /// Maps each tag to a code string; only Artists, AlbumArtists and Composers have non-empty
        /// codes.
        /// </summary>
        internal static readonly Dictionary<TagEnum, string> TagCodeDic = 
            new Dictionary<TagEnum, string> {
                { TagEnum.Title, ""},
                { TagEnum.Album, ""},
                { TagEnum.Artists, "TPE1"},
                { TagEnum.AlbumArtists, "TPE2"},
                { TagEnum.Composers, "TCOM"},
                { TagEnum.Comment, ""},
                { TagEnum.Genres, ""},
                { TagEnum.Year, ""},
                { TagEnum.TrackNum, ""},
                { TagEnum.TrackTotal, ""},
                { TagEnum.DiscNum, ""},
                { TagEnum.DiscTotal, ""},
            };

        // Ext
        internal static HashSet<string> ExecutableExtensions = new HashSet<string>()
        {
            ".exe", ".com", ".bat", ".cmd", ".vbs", ".vbe", ".js", ".jse", ".wsf", ".wsh", ".msc", ".jar", ".hta", ".msi", ".msix", ".scr", ".cpl", ".lnk", ".url", ".iqy"
        };
        #endregion

    }
}
