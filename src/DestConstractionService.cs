/*
 * Builds each row's destination folder and file name from a list of definition units and the
 * source file's metadata, and records the outcome as validity flags and notes on the
 * MusicFilePreInfo row. MakeDestFoldername must run before MakeDestFilename, because it stores
 * SerialIndex and DestFolder, which the file step reads back for the serial unit and the length
 * limit. Both steps call TranslateUnitPack. It reads metadata through the cache in
 * MetaService.StoredMetaInfoDic and appends each unit's text to one builder and any notes to a
 * second. AdjustDuplicatesInFolder then handles destinations that already exist on disk according
 * to the OverWrite choice. AdjustDuplicatesInListView renames a second row that claims the same
 * path, and both methods keep the path-to-order dictionary in step with the rows.
 */
using PLMusicFileCollecter.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PLMusicFileCollecter
{
    /// <summary>
    /// Holds no state of its own; what it changes lives on the MusicFilePreInfo rows, the passed
    /// path dictionary and MetaService's metadata cache.
    /// </summary>
    static class DestConstractionService
    {
        #region Variables
        #endregion

        #region Internal Method

        /// <summary>
        /// 転送先ファイルを未定義にする
        /// </summary>
        /// <param name="preInfo"></param>
        internal static void InvalidateDestFolderAndFile(MusicFilePreInfo preInfo)
        {
            // Clears validity and all four destination strings together, so no path or note from
            // an earlier definition stays on the row; IsFileChecked and IsValidDestFolder keep
            // their current values.
            preInfo.IsRowValid = false;
            preInfo.DestFolder = string.Empty;
            preInfo.DestFile = string.Empty;
            preInfo.CommentDestFolder = string.Empty;
            preInfo.CommentDestFile = string.Empty;
        }

        /// <summary>
        /// 転送先ファイルフォルダー名の作成
        /// </summary>
        /// <param name="preInfo"></param>
        /// <param name="destFolderBase"></param>
        /// <param name="folderDefUnitPack"></param>
        /// <param name="serialIndex"></param>
        /// <returns></returns>
        internal static bool MakeDestFoldername(MusicFilePreInfo preInfo, string destFolderBase, List<DefinitionUnit> folderDefUnitPack, int serialIndex)
        {
            (StringBuilder folder, StringBuilder folderComment) = DestConstractionService.TranslateUnitPack(preInfo, folderDefUnitPack, false, serialIndex);
            // Stored on the row because MakeDestFilename passes preInfo.SerialIndex to
            // TranslateUnitPack, so a serial unit numbers the file name the same way it numbered
            // the folder.
            preInfo.SerialIndex = serialIndex;
            if (folder.Length > 0)
            {
                string d = folder.ToString();
                // Only space characters are trimmed, from both ends; tabs and other white space
                // stay in the folder name.
                d = d.Trim(new char[] { ' ' });
                if (d.Length > 0)
                {
                    // A definition that yields a single backslash means the base folder itself;
                    // for example, base D:\Out becomes D:\Out\ once the trailing separator is
                    // added below.
                    if (d == @"\")
                    {
                        d = destFolderBase;
                    }
                    else
                    {
                        d = System.IO.Path.Combine(destFolderBase, d);
                    }
                    // The trailing backslash lets later code build full paths by plain
                    // concatenation of DestFolder and DestFile, as MakeDestFilename and the
                    // duplicate checks do.
                    if (!d.EndsWith(@"\"))
                    {
                        d += @"\";
                    }
                    // Folders longer than 253 characters, counted with the trailing backslash, are
                    // rejected. The long path is still stored in DestFolder so it can be shown,
                    // while all three flags are cleared.
                    if (d.Length > (259 - 6))
                    {
                        preInfo.IsRowValid = false;
                        preInfo.IsFileChecked = false;
                        preInfo.IsValidDestFolder = false;
                        preInfo.DestFolder = d;
                        folderComment.Append("転送先フォルダー名が長すぎる。");
                    }
                    else
                    {
                        preInfo.IsRowValid = true;
                        preInfo.IsValidDestFolder = true;
                        preInfo.DestFolder = d;
                    }
                }
                else
                {
                    // Reached when the definition produced only spaces.
                    preInfo.IsRowValid = false;
                    preInfo.IsFileChecked = false;
                    preInfo.IsValidDestFolder = false;
                    preInfo.DestFolder = string.Empty;
                    folderComment.Append("転送先フォルダーが不明。");
                }
            }
            else
            {
                // Reached when the definition produced no text at all, for example when every unit
                // was missing metadata and AltMetadataStr is empty.
                preInfo.IsRowValid = false;
                preInfo.IsFileChecked = false;
                preInfo.IsValidDestFolder = false;
                preInfo.DestFolder = string.Empty;
                folderComment.Append("転送先ファイルが不明。");
            }
            // Notes from TranslateUnitPack come first, followed by any note added above. The
            // method returns true on every path, so callers must read the row's flags, not the
            // return value.
            preInfo.CommentDestFolder = folderComment.ToString();
            return true;
        }

        /// <summary>
        /// 転送先ファイル名の作成
        /// </summary>
        /// <param name="preInfo"></param>
        /// <param name="fileDefUnitPack"></param>
        /// <param name="SourceFilePaths"></param>
        /// <returns></returns>
        internal static bool MakeDestFilename(MusicFilePreInfo preInfo, List<DefinitionUnit> fileDefUnitPack, HashSet<string> SourceFilePaths)
        {
            (StringBuilder filename, StringBuilder fileComment) = DestConstractionService.TranslateUnitPack(preInfo, fileDefUnitPack, true, preInfo.SerialIndex);
            // Translated with isFile true, so the notes name the file, and with the serial index
            // saved by MakeDestFoldername.
            if (filename.Length > 0)
            {
                string f = filename.ToString();
                // Only leading spaces are removed; trailing spaces stay in the name ahead of the
                // extension.
                f = f.TrimStart(new char[] { ' ' });
                if (!string.IsNullOrWhiteSpace(f))
                {
                    // 拡張子を調べ、可能なら、必要に応じて、変換する
                    string ext;
                    // A source extension that is empty or not in ReadableAudioFileExt invalidates
                    // the row and clears both DestFolder and DestFile. This return skips the
                    // source-path clash check at the end.
                    if (string.IsNullOrEmpty(preInfo.SourceFileExt) || !ParamService.ReadableAudioFileExt.Contains(preInfo.SourceFileExt))
                    {
                        preInfo.IsRowValid = false;
                        preInfo.IsFileChecked = false;
                        preInfo.DestFolder = string.Empty;
                        preInfo.DestFile = string.Empty;
                        preInfo.CommentDestFile = fileComment.ToString();
                        return true;
                    }
                    // With the default convert format, the source extension is kept. Otherwise the
                    // extension comes from AudioFormatToExtDic, and a format that is not a key
                    // there throws KeyNotFoundException.
                    if (ParamService.pStrage.MusicConvertFormat == ParamService.MusicConvertFormatDefault)
                    {
                        ext = preInfo.SourceFileExt;
                    }
                    else
                    {
                        ext = ParamService.AudioFormatToExtDic[ParamService.pStrage.MusicConvertFormat];
                    }
                    string fileItem = f + ext;
                    // DestFolder is used as it stands here; it already ends in a backslash when
                    // MakeDestFoldername accepted it.
                    if ((preInfo.DestFolder + fileItem).Length > (259))
                    {
                        // Adds one for the separator that a DestFolder without a trailing
                        // backslash would still need.
                        int destFolderLength = preInfo.DestFolder.EndsWith(@"\") ? preInfo.DestFolder.Length : preInfo.DestFolder.Length + 1;
                        // Above 253 characters, fewer than six remain within 259 for a name and
                        // its extension.
                        if (destFolderLength > (253))
                        {
                            preInfo.IsRowValid = false;
                            preInfo.IsFileChecked = false;
                            preInfo.DestFile = string.Empty;
                            fileComment.Append("起こり得ないエラー（転送先フォルダー名が長すぎる。）");
                        }
                        else
                        {
                            // For example, a 200-character folder and the extension .flac leave
                            // 259 - 200 - 5 = 54 characters, so a 70-character name is cut to its
                            // first 54 and the row stays valid with a note.
                            int maxFilenamebyChar = 259 - destFolderLength - ext.Length;
                            if (f.Length > maxFilenamebyChar)
                            {
                                preInfo.IsRowValid = true;
                                preInfo.DestFile = f.Substring(0, maxFilenamebyChar) + ext;
                                fileComment.Append("ファイルの長さを、制限内まで削減。");
                            }
                            else
                            {
                                preInfo.IsRowValid = true;
                                preInfo.DestFile = fileItem;
                            }
                        }
                    }
                    else
                    {
                        preInfo.IsRowValid = true;
                        preInfo.DestFile = fileItem;
                    }
                }
                else
                {
                    preInfo.IsRowValid = false;
                    preInfo.IsFileChecked = false;
                    preInfo.DestFile = string.Empty;
                    fileComment.Append("転送先ファイルが不明。");
                }
            }
            else
            {
                preInfo.IsRowValid = false;
                preInfo.IsFileChecked = false;
                preInfo.DestFile = string.Empty;
                fileComment.Append("転送先ファイルが不明。");
            }
            // Reached from every branch above that did not return. The full destination path is
            // compared with the set of source paths, and a match marks the row invalid. Otherwise
            // IsRowValid is set back to true.
            if (preInfo.DestFile.Length > 0)
            {
                string destFilePath = preInfo.DestFolder + preInfo.DestFile;
                if (SourceFilePaths.Contains(destFilePath))
                {
                    preInfo.IsRowValid = false;
                    fileComment.Append("転送先ファイルパスは転送元のどれかと同一。");
                }
                else
                {
                    preInfo.IsRowValid = true;
                }
            }
            // The note is replaced, not appended to, so running this again for the same row does
            // not repeat earlier file notes.
            preInfo.CommentDestFile = fileComment.ToString();
            return true;
        }

        /// <summary>
        /// 転送先ファイルが既存の場合の調整
        /// ここでは同じ転送先ファイルを指すものが最後尾でない限り除去するのみ
        /// 重複の確認は後工程で行う
        /// </summary>
        /// <param name="musicFilePreInfos"></param>
        /// <param name="preInfo"></param>
        /// <param name="currentIndex"></param>
        /// <param name="overWrite"></param>
        /// <param name="DestFilePathsDic"></param>
        internal static void AdjustDuplicatesInFolder(List<MusicFilePreInfo> musicFilePreInfos, MusicFilePreInfo preInfo, int currentIndex, OverWrite overWrite, ref Dictionary<string, List<int>> DestFilePathsDic)
        {
            // Rows that are already invalid or not checked are left alone; they neither touch the
            // disk nor change the dictionary.
            if (!preInfo.IsRowValid | !preInfo.IsFileChecked)
            {
                return;
            }
            string destFilePath = preInfo.DestFolder + preInfo.DestFile;

            // Only destinations that already exist on disk are handled here; clashes between rows
            // in the list are left to AdjustDuplicatesInListView.
            if (System.IO.File.Exists(destFilePath))
            {
                switch (overWrite)
                {
                    // Ignore keeps the row valid and adds no note.
                    case OverWrite.Ignore://常に既存のファイルを使用
                        break;
                    case OverWrite.No:
                        preInfo.IsRowValid = false;
                        preInfo.CommentDestFile += "転送先ファイルは既存（上書きしない）。";
                        break;
                    case OverWrite.AddNum:
                        // AddNum tries name(1) through name(9). For Song.mp3, the first of
                        // Song(1).mp3 to Song(9).mp3 that is neither claimed in DestFilePathsDic
                        // nor on disk is taken.
                        string fileBase = System.IO.Path.GetFileNameWithoutExtension(destFilePath);
                        string fileExt = System.IO.Path.GetExtension(destFilePath);
                        bool isRenamed = false;
                        for (int n = 1; n <= 9; n++)
                        {
                            string reNamedFileItem = $"{fileBase}({n}){fileExt}";
                            string reNamedFilePath = preInfo.DestFolder + reNamedFileItem;
                            if (!DestFilePathsDic.Keys.Contains(reNamedFilePath)
                                && !System.IO.File.Exists(reNamedFilePath))
                            {
                                preInfo.DestFile = reNamedFileItem;
                                preInfo.CommentDestFile += $"転送先ファイルは既存(重複)【\"({n})\"を付加】。";
                                // Moves the row's order from the old path's list to the new path
                                // and drops an emptied list, so the keys stay the set of claimed
                                // paths. destFilePath must already be a key, or the indexer
                                // throws.
                                DestFilePathsDic[destFilePath].Remove(preInfo.Order);
                                if (DestFilePathsDic[destFilePath].Count == 0)
                                {
                                    DestFilePathsDic.Remove(destFilePath);
                                }
                                DestFilePathsDic[reNamedFilePath] = new List<int>() { preInfo.Order };
                                isRenamed = true;
                                break;
                            }
                        }
                        // All nine numbered names were taken, so the row becomes invalid.
                        if (!isRenamed)
                        {
                            preInfo.IsRowValid = false;
                            preInfo.CommentDestFile += "転送先ファイル名が作成不能。";
                        }
                        break;
                    case OverWrite.Yes:
                        // Yes counts rows up to and including the current index that name the same
                        // folder and file, whatever their flags. The first such row keeps the
                        // overwrite, and later ones are marked invalid as repeat overwrites.
                        var dup = musicFilePreInfos
                            .Take(currentIndex + 1)
                            .Where(p => p.DestFolder == preInfo.DestFolder && p.DestFile == preInfo.DestFile);
                        if (dup.Count() > 1)
                        {
                            if (dup.First() == preInfo)
                            {
                                preInfo.CommentDestFile += "転送先ファイルは既存（上書きする）。";
                            }
                            else
                            {
                                preInfo.IsRowValid = false;
                                preInfo.CommentDestFile += "転送先ファイルは既存（上書きが重複）。";
                            }
                        }
                        else
                        {
                            preInfo.CommentDestFile += "転送先ファイルは既存（上書きする）。";
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// 最終の情報を提示
        /// </summary>
        /// <param name="musicFilePreInfos"></param>
        /// <param name="preInfo"></param>
        /// <param name="DestFilePathsDic"></param>
        internal static void AdjustDuplicatesInListView(List<MusicFilePreInfo> musicFilePreInfos, MusicFilePreInfo preInfo, ref Dictionary<string, List<int>> DestFilePathsDic)
        {
            // The dictionary is indexed directly, so the row's path must be a key, or
            // KeyNotFoundException is thrown.
            string destFilePath = preInfo.DestFolder + preInfo.DestFile;
            if (DestFilePathsDic[destFilePath].Count > 1)
            {
                // Each order is used as an index into musicFilePreInfos, so an order must equal
                // its row's position in that list.
                List<int> validCheckedOrders = DestFilePathsDic[destFilePath]
                    .Where(order => musicFilePreInfos[order].IsRowValid && musicFilePreInfos[order].IsFileChecked)
                    .ToList();
                //３重以上にはなり得ない状況なので、２重の場合のみに対応
                if (validCheckedOrders.Count == 2)
                {
                    // The second valid, checked order keeps its claim to the path only until it is
                    // renamed. The first keeps the name and gets the duplicate note once, because
                    // the Contains test stops a later call from adding it again.
                    int duplicatedOrder = validCheckedOrders[1];
                    if (!musicFilePreInfos[validCheckedOrders[0]].CommentDestFile.Contains("転送先ファイルが複数行で同一(重複)。"))
                    {
                        musicFilePreInfos[validCheckedOrders[0]].CommentDestFile += "転送先ファイルが複数行で同一(重複)。";
                    }
                    RenameDuplicatedFilename(destFilePath, duplicatedOrder, ref DestFilePathsDic, musicFilePreInfos);
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// ファイル名を変更して重複を回避
        /// </summary>
        /// <param name="destFilePath"></param>
        /// <param name="duplicatedOrder"></param>
        /// <param name="DestFilePathDic"></param>
        /// <param name="musicFilePreInfos"></param>
        private static void RenameDuplicatedFilename(string destFilePath, int duplicatedOrder, ref Dictionary<string, List<int>> DestFilePathDic, List<MusicFilePreInfo> musicFilePreInfos)
        {
            // Unbounded search: n rises until "name-n" is absent from the claimed paths and from
            // the disk.
            int n = 1;
            while (true)
            {
                string fileBase = System.IO.Path.GetFileNameWithoutExtension(destFilePath);
                string fileExt = System.IO.Path.GetExtension(destFilePath);
                // Hyphen suffixes give Song-1.mp3, Song-2.mp3 and so on, unlike the parenthesised
                // numbers of the AddNum overwrite mode.
                string reNamedFileItem = $"{fileBase}-{n}{fileExt}";
                // The new path uses the duplicated row's own DestFolder, while the base name and
                // extension come from destFilePath.
                string reNamedFilePath = musicFilePreInfos[duplicatedOrder].DestFolder + reNamedFileItem;
                if (!DestFilePathDic.Keys.Contains(reNamedFilePath)
                    && !System.IO.File.Exists(reNamedFilePath))
                {
                    musicFilePreInfos[duplicatedOrder].DestFile = reNamedFileItem;
                    musicFilePreInfos[duplicatedOrder].CommentDestFile += $"転送先ファイルが複数行で同一(重複)【\"-{n}\"を付加】。";
                    // The old path keeps its remaining orders, and the new path gets a fresh list
                    // holding only the renamed row.
                    DestFilePathDic[destFilePath].Remove(duplicatedOrder);
                    DestFilePathDic[reNamedFilePath] = new List<int>() { duplicatedOrder };
                    break;
                }
                n++;
            }
            return;
        }


        /// <summary>
        /// 定義単元を文字列化　ソースのメタ情報を読む
        /// </summary>
        /// <param name="preInfo"></param>
        /// <param name="unitPack"></param>
        /// <param name="isFile"></param>
        /// <param name="serialIndex"></param>
        /// <returns></returns>
        internal static (StringBuilder, StringBuilder) TranslateUnitPack(MusicFilePreInfo preInfo, List<DefinitionUnit> unitPack, bool isFile, int serialIndex)
        {
            #region get metadata values
            // get metadata
            string fileItem = preInfo.SourceFolder + preInfo.SourceFile;
            MetaInfo mi;
            // Metadata for a source path is cached, so the folder pass and the file pass for the
            // same row reuse the first result.
            if (MetaService.StoredMetaInfoDic.Keys.Contains(fileItem))
            {
                mi = MetaService.StoredMetaInfoDic[fileItem];
            }
            else
            {
                mi = MetaService.GetMetaInfo(fileItem);
                MetaService.StoredMetaInfoDic[fileItem] = mi;
            }
            #endregion

            #region Translate
            // Name text is collected in unit order in the first builder and notes in the second.
            // MakeDestFoldername and MakeDestFilename trim and check the first and store the
            // second.
            StringBuilder filenameB = new StringBuilder();
            StringBuilder commentB = new StringBuilder();
            // The label lets each note say whether it concerns the folder or the file.
            string folderOrFile = isFile ? "ファイル" : "フォルダー";

            foreach (DefinitionUnit unit in unitPack)
            {
                switch (unit.Type)
                {
                    case UnitType.text:
                        // Literal text is appended unchanged, without the white-space trimming,
                        // character replacement or length cap that metadata gets.
                        filenameB.Append(unit.Text);
                        break;
                    case UnitType.title:
                        MakeFilenameSubForString(unit.Type, mi.Title, ref filenameB, ref commentB, folderOrFile);
                        break;
                    case UnitType.album:
                        MakeFilenameSubForString(unit.Type, mi.Album, ref filenameB, ref commentB, folderOrFile);
                        break;
                    case UnitType.artist:
                        // Several performers are joined with a comma and a space before cleaning;
                        // commas are not in regexNotForFilename, so they survive.
                        MakeFilenameSubForString(unit.Type, string.Join(", ", mi.Performers), ref filenameB, ref commentB, folderOrFile);
                        break;
                    case UnitType.albumartist:
                        MakeFilenameSubForString(unit.Type, string.Join(", ", mi.AlbumArtists), ref filenameB, ref commentB, folderOrFile);
                        break;
                    case UnitType.composer:
                        MakeFilenameSubForString(unit.Type, string.Join(", ", mi.Composers), ref filenameB, ref commentB, folderOrFile);
                        break;
                    case UnitType.comment:
                        MakeFilenameSubForString(unit.Type, mi.Comment, ref filenameB, ref commentB, folderOrFile);
                        break;
                    case UnitType.genre:
                        MakeFilenameSubForString(unit.Type, mi.JoinedGenres, ref filenameB, ref commentB, folderOrFile);
                        break;
                    case UnitType.year:
                        // Years below 1000 count as unknown and get the AltMetadataStr substitute
                        // with a note.
                        if (mi.Year < 1000)
                        {
                            filenameB.Append(ParamService.pStrage.AltMetadataStr);
                            string key = Enum.GetName(typeof(UnitType), unit.Type);
                            if (ParamService.pStrage.AltMetadataStr.Length > 0)
                            {
                                commentB.Append(folderOrFile + ": " + DefinitionService.UnitTypeStrDic[key] + "(" + key + ")が不明のため\"" + ParamService.pStrage.AltMetadataStr + "\"で代用。");
                            }
                            else
                            {
                                commentB.Append(folderOrFile + ": " + DefinitionService.UnitTypeStrDic[key] + "(" + key + ")が不明。");
                            }
                        }
                        else
                        {
                            // For a known year, a length other than 4 or 2 appends nothing.
                            if (unit.Length == 4)
                            {
                                filenameB.Append(mi.Year);
                            }
                            else if (unit.Length == 2)
                            {
                                // For example 2023 gives 23, and 2005 gives 05.
                                filenameB.Append((mi.Year % 100).ToString("D2"));
                            }
                        }
                        break;
                    case UnitType.tracknum:
                        MakeFilenameSubForNum(unit, mi.Track, ref filenameB, ref commentB, folderOrFile);
                        break;
                    case UnitType.tracktotal:
                        MakeFilenameSubForNum(unit, mi.TrackCount, ref filenameB, ref commentB, folderOrFile);
                        break;
                    case UnitType.discnum:
                        MakeFilenameSubForNum(unit, mi.Disc, ref filenameB, ref commentB, folderOrFile);
                        break;
                    case UnitType.disctotal:
                        MakeFilenameSubForNum(unit, mi.DiscCount, ref filenameB, ref commentB, folderOrFile);
                        break;
                    case UnitType.filename:
                        // Removes as many characters as SourceFileExt has from the end, which
                        // assumes SourceFile ends with that extension.
                        filenameB.Append(preInfo.SourceFile.Substring(0, preInfo.SourceFile.Length - preInfo.SourceFileExt.Length));
                        break;
                    case UnitType.extension:
                        // Drops the leading dot; a file without an extension adds nothing.
                        filenameB.Append(preInfo.SourceFileExt.Length > 0 ? preInfo.SourceFileExt.Substring(1) : string.Empty);
                        break;
                    case UnitType.fileupdate:
                        // fileupdate uses the metadata's LastWriteTime; now reads the clock on
                        // each call, so the folder and file passes each take their own reading.
                        MakeDateTimePart(unit, mi.LastWriteTime, filenameB);
                        break;
                    case UnitType.now:
                        MakeDateTimePart(unit, DateTime.Now, filenameB);
                        break;
                    case UnitType.serial:
                        // A serialIndex of -1 yields 0 whatever StartNum is; otherwise index 4
                        // with StartNum 1 and Length 3 gives 005.
                        int serial = serialIndex == -1 ? 0 : serialIndex + unit.StartNum;
                        filenameB.Append(serial.ToString("D" + unit.Length.ToString()));
                        break;
                }
            }
            return (filenameB, commentB);
            #endregion
        }

        /// <summary>
        /// 定義単元を文字列に変換　フォルダー/ファイル名生成WhiteSpace削除版（多くのメタ情報）
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <param name="filenameB"></param>
        /// <param name="commentB"></param>
        /// <param name="folderOrFile"></param>
        private static void MakeFilenameSubForString(UnitType type, string value, ref StringBuilder filenameB, ref StringBuilder commentB, string folderOrFile)
        {
            // Null, empty or white-space-only values append AltMetadataStr, which may be empty,
            // and add a note. The substitute is not cleaned or capped.
            if (string.IsNullOrWhiteSpace(value))
            {
                filenameB.Append(ParamService.pStrage.AltMetadataStr);
                string key = Enum.GetName(typeof(UnitType), type);
                if (ParamService.pStrage.AltMetadataStr.Length > 0)
                {
                    commentB.Append("転送先" + folderOrFile + ": " + DefinitionService.UnitTypeStrDic[key] + "(" + key + ")が不明のため\"" + ParamService.pStrage.AltMetadataStr + "\"で代用。");
                }
                else
                {
                    commentB.Append("転送先" + folderOrFile + ": " + DefinitionService.UnitTypeStrDic[key] + "(" + key + ")が不明。");
                }
                return;
            }
            // Strips characters with codes 0 to 32, which covers control characters and spaces,
            // from both ends.
            value = Setting.regexWhiteSpaceHead.Replace(value, "");
            value = Setting.regexWhiteSpaceTail.Replace(value, "");
            // Characters not allowed in file names, including both slashes, are replaced by
            // AltFilenameChar1, or deleted when it is empty. A metadata value therefore cannot add
            // a folder level to the path.
            if (Setting.regexNotForFilename.IsMatch(value))
            {
                value = Setting.regexNotForFilename.Replace(value, ParamService.pStrage.AltFilenameChar1);
                if (ParamService.pStrage.AltFilenameChar1.Length == 0)
                {
                    commentB.Append("転送先" + folderOrFile + "の不可文字を削除。");
                }
                else
                {
                    commentB.Append("転送先" + folderOrFile + "の不可文字を'" + ParamService.pStrage.AltFilenameChar1 + "'に置換。");
                }
            }
            // The cap applies after replacement; with MetadataMaxLength 10, "Very Long Album Name"
            // becomes "Very Long " with its trailing space.
            if (value.Length > ParamService.pStrage.MetadataMaxLength)
            {
                value = value.Substring(0, ParamService.pStrage.MetadataMaxLength);
                string typeStr = Enum.GetName(typeof(UnitType), type);
                commentB.Append("転送先" + folderOrFile + "の" + DefinitionService.UnitTypeStrDic[typeStr] + "(" + typeStr + ")の文字数を上限まで削減。");
            }
            filenameB.Append(value);
        }

        /// <summary>
        /// 定義単元を文字列に変換　数値：トラック/ディスク番号
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="value"></param>
        /// <param name="filenameB"></param>
        /// <param name="commentB"></param>
        /// <param name="folderOrFile"></param>
        private static void MakeFilenameSubForNum(DefinitionUnit unit, uint? value, ref StringBuilder filenameB, ref StringBuilder commentB, string folderOrFile)
        {
            // A missing value or zero counts as unknown; a uint cannot be negative.
            if (!value.HasValue || value <= 0)
            {
                filenameB.Append(ParamService.pStrage.AltMetadataStr);
                string key = Enum.GetName(typeof(UnitType), unit.Type);
                if (ParamService.pStrage.AltMetadataStr.Length > 0)
                {
                    commentB.Append("転送先" + folderOrFile + ": " + DefinitionService.UnitTypeStrDic[key] + "(" + key + ")が不明のため\"" + ParamService.pStrage.AltMetadataStr + "\"で代用。");
                }
                else
                {
                    commentB.Append("転送先" + folderOrFile + ": " + DefinitionService.UnitTypeStrDic[key] + "(" + key + ")が不明。");
                }
                return;
            }
            // Length 1 writes the number without padding. Other lengths pad with zeros, so track 7
            // with Length 2 gives 07, while 123 with Length 2 is still written in full.
            if (unit.Length == 1)
            {
                filenameB.Append(value);
            }
            else
            {
                filenameB.Append(value.Value.ToString("D" + unit.Length.ToString()));
            }
        }

        /// <summary>
        /// 定義単元を文字列に変換　日付時刻：Now, FileUpdate
        /// </summary>
        /// <param name="unitLength"></param>
        /// <param name="value"></param>
        /// <param name="filenameB"></param>
        private static void MakeFilenameSubForDate(int unitLength, int value, ref StringBuilder filenameB)
        {
            // Only lengths 1 and 2 produce text; for the value 7 they give 7 and 07, and any other
            // length appends nothing.
            if (unitLength == 1)
            {
                filenameB.Append(value);
            }
            else if (unitLength == 2)
            {
                filenameB.Append(value.ToString("D2"));
            }
            return;
        }

        /// <summary>
        /// 日付時刻を作成する
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="dateTimeValue"></param>
        /// <param name="filenameB"></param>
        private static void MakeDateTimePart(DefinitionUnit unit, DateTime dateTimeValue, StringBuilder filenameB)
        {
            // unit.Text chooses the field, and case matters: M is the month and m the minute. h
            // takes DateTime.Hour, which runs from 0 to 23. Any other text appends nothing.
            switch (unit.Text)
            {
                case "y":
                    if (unit.Length == 4)
                    {
                        filenameB.Append(dateTimeValue.Year);
                    }
                    else if (unit.Length == 2)
                    {
                        filenameB.Append((dateTimeValue.Year % 100).ToString("D2"));
                    }
                    break;
                case "M":
                    MakeFilenameSubForDate(unit.Length, dateTimeValue.Month, ref filenameB);
                    break;
                case "d":
                    MakeFilenameSubForDate(unit.Length, dateTimeValue.Day, ref filenameB);
                    break;
                case "h":
                    MakeFilenameSubForDate(unit.Length, dateTimeValue.Hour, ref filenameB);
                    break;
                case "m":
                    MakeFilenameSubForDate(unit.Length, dateTimeValue.Minute, ref filenameB);
                    break;
                case "s":
                    MakeFilenameSubForDate(unit.Length, dateTimeValue.Second, ref filenameB);
                    break;
            }
        }

        #endregion
    }
}
