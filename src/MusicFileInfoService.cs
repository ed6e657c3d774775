/*
 * Builds and reorders the rows of the music file list. MakeMusicFilePreInfos reads a playlist or
 * folder into one MusicFilePreInfo per source entry on a worker thread, then fills each record's
 * destination through MakeDestPart. The two destination-only update modes rerun just MakeDestPart
 * on the existing records. The static record list and the shown MusicFileInfos are kept in the
 * same order, and the row moves change both together. A break flag is checked before each entry
 * and stops the read early.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace PLMusicFileCollecter
{
    /// <summary>
    /// 音楽ファイルリストビューの1行分の作成用情報
    /// </summary>
    internal class MusicFilePreInfo
    {
        internal bool IsFileChecked;
        /// <summary>
        /// This is the 1-based position among all entries read, so the shown numbers skip entries
        /// that were dropped.
        /// </summary>
        internal int IndexNum;
        internal string IndexStr = string.Empty;
        internal string SourceFolder = string.Empty;
        internal string SourceFile = string.Empty;
        internal string SourceFileExt = string.Empty;
        internal string SourceFileSize = string.Empty;
        internal string DestFolder = string.Empty;
        internal string DestFile = string.Empty;
        /// <summary>
        /// Non-empty when the source can't be used. Such a record is listed only with
        /// DisplayAllFiles, and MakeDestPart unchecks it.
        /// </summary>
        internal string CommentSource = string.Empty;
        internal string CommentDestFolder = string.Empty;
        internal string CommentDestFile = string.Empty;
        /// <summary>
        /// MakePreInfo sets this only for an existing file with a readable extension.
        /// </summary>
        internal bool IsRowValid;
        internal bool IsRowSelected;
        /// <summary>
        /// Index in MusicFilePreInfos and in the shown rows; the sort and the row moves keep it so.
        /// </summary>
        internal int Order;
        internal int SerialIndex;
        internal bool IsValidDestFolder;
    }

    /// <summary>
    /// 音楽ファイルリストビューの行を作成・移動するサービスクラス
    /// </summary>
    internal class MusicFileInfoService
    {
        #region Variables
        /// <summary>
        /// リストビューに表示する行
        /// </summary>
        internal ObservableCollection<MusicFileInfo> MusicFileInfos { get; } = new ObservableCollection<MusicFileInfo>();

        // Static initializers here must not touch Setting or ParamService, which load WPF types.
        internal static List<MusicFilePreInfo> MusicFilePreInfos { get; set; } = new List<MusicFilePreInfo>();
        /// <summary>
        /// Checked before each entry of a full build, and reset as soon as it is honored.
        /// </summary>
        internal static bool BreakMakingMusicFile = false;          // 作成の中断要求
        /// <summary>
        /// Set when a build stopped early, and cleared by the next full build.
        /// </summary>
        internal static bool BreakToMakeMusicFileOngoing = false;   // 表示中のリストは中断したもの
        /// <summary>
        /// Source entries read by the last full build; null when none has read any.
        /// </summary>
        internal static List<string> EnumeratePreInfo = null;
        /// <summary>
        /// Recomputed by full builds and by DestPartBase updates; DestPartDefinition updates reuse
        /// it as is.
        /// </summary>
        internal static bool existsFolderBase = false;
        #endregion

        #region 行の移動
        /// <summary>
        /// 選択行が連続しているか
        /// </summary>
        /// <returns>選択なし: (false, 0, 0) / 不連続: (true, 先頭, 0) / 連続: (true, 先頭, 行数)</returns>
        internal (bool, int, int) GetConsecutiveIndex()
        {
            var selected = Enumerable.Range(0, MusicFileInfos.Count).Where(i => MusicFileInfos[i].IsRowSelected).ToList();
            if (selected.Count == 0)
            {
                return (false, 0, 0);
            }

            int start = selected[0];
            // The indices are sorted, so the run is unbroken exactly when its span equals its
            // size. Rows 2, 3, 5 span 4 for 3 rows and give (true, 2, 0); rows 2, 3, 4 give (true,
            // 2, 3).
            if (selected[selected.Count - 1] - start + 1 != selected.Count)
            {
                return (true, start, 0);
            }

            return (true, start, selected.Count);
        }

        /// <summary>
        /// 連続した行を1行上に移動する（上の行は下側へ）
        /// </summary>
        internal void MoveUpRows(int start, int count)
        {
            // Moving the block up is the same as moving the row above it to the block's last
            // index. For rows 2 to 4, row 1 goes to index 4 and the block ends at 1 to 3. start
            // must be above 0.
            MoveRow(start - 1, start + count - 1);
        }

        /// <summary>
        /// 連続した行を1行下に移動する（下の行は上側へ）
        /// </summary>
        internal void MoveDownRows(int start, int count)
        {
            // The row below the block moves to the block's first index. For rows 2 to 4, row 5
            // goes to index 2 and the block ends at 3 to 5. start + count must be an existing row.
            MoveRow(start + count, start);
        }

        // 1行を移動し、作成用情報の順番を振り直す
        private void MoveRow(int from, int to)
        {
            // Move and RemoveAt followed by Insert shift rows the same way, so both lists keep
            // matching indices.
            MusicFileInfos.Move(from, to);

            var preInfo = MusicFilePreInfos[from];
            MusicFilePreInfos.RemoveAt(from);
            MusicFilePreInfos.Insert(to, preInfo);

            // Renumbers every record so that Order matches its index again.
            for (int i = 0; i < MusicFilePreInfos.Count; i++)
            {
                MusicFilePreInfos[i].Order = i;
            }
        }
        #endregion

        #region 作成用情報の作成
        /// <summary>
        /// 音楽ファイルリストビューの作成用情報を作成する（ワーカースレッドで実行）
        /// </summary>
        /// <returns>エラーなし: 空文字列 / エラーメッセージと、ダイアログで表示するか</returns>
        internal static (string, bool) MakeMusicFilePreInfos(ContentType contentType, string sourceContainerPath, string destFolderBase, string filePathDefText, OverWrite overWrite, MakeListView updatePart, IProgress<string> progress)
        {
            // Both destination-only modes keep the source records and rerun only MakeDestPart;
            // DestPartBase first rechecks the base folder.
            if (updatePart == MakeListView.DestPartDefinition)
            {
                return (MakeDestPart(destFolderBase, filePathDefText, overWrite), false);
            }
            if (updatePart == MakeListView.DestPartBase)
            {
                existsFolderBase = !string.IsNullOrEmpty(destFolderBase) && Directory.Exists(destFolderBase);
                return (MakeDestPart(destFolderBase, filePathDefText, overWrite), false);
            }

            // すべて作り直す
            MusicFilePreInfos = new List<MusicFilePreInfo>();
            // Only a full rebuild clears this dictionary; the destination-only modes leave it as
            // it is.
            MetaService.StoredMetaInfoDic.Clear();
            // An Esc pressed after the entries were read must not cut the next build short.
            BreakMakingMusicFile = false;
            BreakToMakeMusicFileOngoing = false;

            string error = Setting.mainWindow.ExistsSource(contentType == ContentType.Playlist, sourceContainerPath);
            // A non-empty message means the source check failed. It is returned without a dialog,
            // and the previous entry list is forgotten.
            if (error != string.Empty)
            {
                EnumeratePreInfo = null;
                return (error, false);
            }

            List<string> entries;
            try
            {
                entries = contentType == ContentType.Playlist ? ReadPlaylist(sourceContainerPath) : ReadFolder(sourceContainerPath);
            }
            catch (Exception ex)
            {
                EnumeratePreInfo = null;
                // Read failures, such as an unreadable playlist, are returned to be shown in a
                // dialog.
                return (ex.Message, true);
            }

            string breakMessage = string.Empty;
            for (int i = 0; i < entries.Count; i++)
            {
                if (BreakMakingMusicFile)
                {
                    BreakMakingMusicFile = false;
                    BreakToMakeMusicFileOngoing = true;
                    breakMessage = "作成を中断しました";
                    break;
                }
                progress.Report($"音楽ファイルを読み込んでいます... ({i + 1} / {entries.Count})");

                var preInfo = MakePreInfo(entries[i], i + 1);
                // Entries with a source problem are kept only when DisplayAllFiles is on. Order is
                // set to the current count, so it equals the index after Add.
                if (preInfo.CommentSource.Length == 0 || ParamService.pStrage.DisplayAllFiles)
                {
                    preInfo.Order = MusicFilePreInfos.Count;
                    MusicFilePreInfos.Add(preInfo);
                }
            }

            // Keeps the whole entry list even after a stop; an empty read is stored as null.
            EnumeratePreInfo = entries.Count == 0 ? null : entries;

            existsFolderBase = !string.IsNullOrEmpty(destFolderBase) && Directory.Exists(destFolderBase);
            string destMessage = MakeDestPart(destFolderBase, filePathDefText, overWrite);
            // A stop message takes precedence over the destination message.
            return (breakMessage.Length > 0 ? breakMessage : destMessage, false);
        }

        // プレイリストの項目（フルパス）
        private static List<string> ReadPlaylist(string playlistPath)
        {
            Encoding encoding;
            // Only .m3u8 playlists are read as UTF-8; other playlists use the current culture's
            // ANSI code page.
            if (Path.GetExtension(playlistPath).ToLower() == ".m3u8")
            {
                encoding = Encoding.UTF8;
            }
            else
            {
                // A BOM still makes ReadAllLines read the file as UTF-8.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                // On .NET Core, GetEncoding can return a legacy ANSI code page only because of the
                // provider registered just above.
                encoding = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.ANSICodePage);
            }

            string playlistFolder = Path.GetDirectoryName(playlistPath);
            var entries = new List<string>();
            foreach (string line in File.ReadAllLines(playlistPath, encoding))
            {
                // Skips blank lines and lines starting with #, which include M3U directives such
                // as #EXTINF.
                if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#"))
                {
                    continue;
                }

                string entry = line.Replace('/', '\\');
                // Entries the path-head regex does not match are taken as relative to the playlist
                // folder; GetFullPath also resolves . and .. segments.
                if (!Setting.regexPathHead.IsMatch(entry))
                {
                    entry = Path.GetFullPath(Path.Combine(playlistFolder, entry));
                }
                entries.Add(entry);
            }
            return entries;
        }

        // フォルダー内のファイル（フルパス）
        private static List<string> ReadFolder(string folderPath)
        {
            var option = ParamService.pStrage.IncludeSubFolder ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            // Sorting by path makes the row order independent of the file system's enumeration
            // order.
            return Directory.EnumerateFiles(folderPath, "*", option).OrderBy(path => path).ToList();
        }

        // 1ファイル分の作成用情報
        private static MusicFilePreInfo MakePreInfo(string filePath, int indexNum)
        {
            // A trailing backslash is added so that SourceFolder + SourceFile gives the full path.
            string folder = Path.GetDirectoryName(filePath) ?? string.Empty;
            var preInfo = new MusicFilePreInfo
            {
                IndexNum = indexNum,
                IndexStr = indexNum.ToString(),
                SourceFolder = folder.EndsWith("\\") ? folder : folder + "\\",
                SourceFile = Path.GetFileName(filePath),
                SourceFileExt = Path.GetExtension(filePath).ToLower(),
                SourceFileSize = "0 KB",
            };

            var fileInfo = new FileInfo(filePath);
            if (!fileInfo.Exists)
            {
                preInfo.CommentSource = "転送元ファイルが存在しない。";
                return preInfo;
            }

            // Kilobytes rounded up, written as the size sort parses it back: "1,234 KB".
            long kiloBytes = (fileInfo.Length + 1023) / 1024;
            // 1 byte and 1024 bytes both give 1 KB, 1025 bytes give 2 KB, and an empty file gives
            // 0 KB.
            preInfo.SourceFileSize = kiloBytes.ToString("#,0", CultureInfo.InvariantCulture) + " KB";

            if (!ParamService.ReadableAudioFileExt.Contains(preInfo.SourceFileExt))
            {
                preInfo.CommentSource = "対象外のファイル。";
                return preInfo;
            }

            preInfo.IsRowValid = true;
            preInfo.IsFileChecked = true;
            return preInfo;
        }

        /// <summary>
        /// 転送先フォルダー・ファイルを作成する
        /// </summary>
        /// <returns>ステータスバーに表示するメッセージ</returns>
        private static string MakeDestPart(string destFolderBase, string filePathDefText, OverWrite overWrite)
        {
            // Without a base folder, every record loses its destination and the folder check's
            // message is returned.
            if (!existsFolderBase)
            {
                MusicFilePreInfos.ForEach(DestConstractionService.InvalidateDestFolderAndFile);
                return Setting.mainWindow.ExistsDestFolderBase(destFolderBase);
            }

            var (folderUnitPack, fileUnitPack, errMsg) = DefinitionService.MakeDefinitionUnitPack(filePathDefText ?? string.Empty);
            // A definition that yields no file part invalidates every destination and returns the
            // parse message.
            if (fileUnitPack is null)
            {
                MusicFilePreInfos.ForEach(DestConstractionService.InvalidateDestFolderAndFile);
                return errMsg;
            }
            // No folder part in the definition: the files go straight into the base folder.
            folderUnitPack ??= new List<DefinitionUnit> { new DefinitionUnit(UnitType.text, -1, -1, @"\") };

            var sourceFilePaths = new HashSet<string>(MusicFilePreInfos.Select(p => p.SourceFolder + p.SourceFile));
            var destFilePathsDic = new Dictionary<string, List<int>>();
            int serialCount = 0;

            for (int i = 0; i < MusicFilePreInfos.Count; i++)
            {
                var preInfo = MusicFilePreInfos[i];
                if (preInfo.CommentSource.Length > 0)
                {
                    DestConstractionService.InvalidateDestFolderAndFile(preInfo);
                    preInfo.IsFileChecked = false;
                    continue;
                }

                // Serial numbers count checked rows only: rows that are checked, unchecked and
                // checked get 0, -1 and 1.
                int serialIndex = preInfo.IsFileChecked ? serialCount++ : -1;
                DestConstractionService.MakeDestFoldername(preInfo, destFolderBase, folderUnitPack, serialIndex);
                DestConstractionService.MakeDestFilename(preInfo, fileUnitPack, sourceFilePaths);

                // Only valid checked rows enter the duplicate checks. Each one is recorded under
                // its destination path with its Order before both adjust calls receive the
                // dictionary.
                if (preInfo.IsRowValid && preInfo.IsFileChecked)
                {
                    string destFilePath = preInfo.DestFolder + preInfo.DestFile;
                    if (!destFilePathsDic.ContainsKey(destFilePath))
                    {
                        destFilePathsDic[destFilePath] = new List<int>();
                    }
                    destFilePathsDic[destFilePath].Add(preInfo.Order);

                    DestConstractionService.AdjustDuplicatesInFolder(MusicFilePreInfos, preInfo, i, overWrite, ref destFilePathsDic);
                    DestConstractionService.AdjustDuplicatesInListView(MusicFilePreInfos, preInfo, ref destFilePathsDic);
                }
            }

            return string.Empty;
        }
        #endregion
    }
}
