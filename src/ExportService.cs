/*
 * Exports the rows of a file list that are both checked and valid to their destinations, and can
 * later undo that export. Depending on the conversion setting, the extensions, the codec and the
 * artwork option, each row is either copied byte for byte or run through one to three external
 * tool steps whose arguments FFmpegService builds. Tags are then copied with taglib where the path
 * calls for it, and timestamps can be copied from the source. Each outcome goes through IProgress:
 * per-row reports carry the list index and a message, and status-only reports use row index -1
 * with "Break", "End" or a counter text. Every successful write is appended to the shared
 * ExportHistory with a flag saying whether the file was new. UndoFileWrite walks ExportHistory
 * newest first, deletes only new files, removes emptied folders and leaves its problems in
 * UndoErrorLog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PLMusicFileCollecter
{
    internal static class ExportService
    {
        /// <summary>
        /// Resolved once, when the type is first used, from Setting.AppFolder; ffmpeg runs every
        /// conversion, artwork extraction and metadata removal step, and any embed step not handed
        /// to mp4art.
        /// </summary>
        private static readonly string ffmpegPath = Path.Combine(Setting.AppFolder, "ffmpeg.exe");
        /// <summary>
        /// Used only for the third step of a three-step argument set, and only when that step's
        /// arguments begin with " --add".
        /// </summary>
        private static readonly string embedToolPath = Path.Combine(Setting.AppFolder, "mp4art.exe");

        /// <summary>
        /// ファイル集約リストから音楽ファイルを集約する
        /// </summary>
        /// <param name="InfosSlim">ファイル集約リスト</param>
        /// <param name="destFolderBase">転送先フォルダーのルートフォルダー（空フォルダー削除の時に使う）</param>
        /// <param name="progress1">進捗バー更新用</param>
        internal static void ExportMusicFile(List<(bool IsFileChecked, string SourceFolder, string SourceFile, string SourceFileExt, string DestFolder, string DestFile, bool IsRowValid)> InfosSlim, string destFolderBase, IProgress<(int RowIndex, string RowMessage, string Status)> progress1)
        {
            // The 1-based position shown in the progress counter; it advances only for rows that
            // pass the filter and the break check.
            int count = 1;
            // Only rows with both IsFileChecked and IsRowValid set are exported, so the total uses
            // the same filter as the loop. This keeps "(n / countMax)" in step with the rows
            // actually processed.
            int countMax = InfosSlim.Where(info => info.IsFileChecked && info.IsRowValid).Count();
            // Cleared at the start of every run, so undo can only revert the most recent export,
            // including one that was stopped early.
            ExportHistory.Clear();

            // The loop index, not count, is reported as the row index, so each message lands on
            // the matching entry of InfosSlim even when earlier rows were skipped.
            for (int i = 0; i < InfosSlim.Count; i++)
            {
                var info = InfosSlim[i];

                //書き出し対象の場合
                if (info.IsRowValid && info.IsFileChecked)
                {
                    //ESCで処理を中断
                    if (Setting.BreakWriteProcess)
                    {
                        // Stopping here leaves the files written so far in place and recorded in
                        // ExportHistory, so they can still be undone; "End" is not reported on
                        // this path.
                        progress1.Report((-1, string.Empty, "Break"));
                        return;
                    }

                    // Post-increment, so the first exported row shows "(1 / countMax)".
                    progress1.Report((-1, string.Empty, $"ファイルを書き出しています... ({count++} / {countMax})"));

                    //そのファイルのパスを作成
                    string sourcePath = info.SourceFolder + info.SourceFile;
                    // Folder and file name are joined without a separator, so SourceFolder and
                    // DestFolder must already end with one.
                    string destPath = info.DestFolder + info.DestFile;

                    //拡張子はすべて小文字化して比較
                    string sourceExt = info.SourceFileExt.ToLower();
                    // The destination extension comes from the destination file name. The source
                    // extension comes from SourceFileExt instead of the source path.
                    string destExt = Path.GetExtension(destPath).ToLower();

                    //書き出し対象ファイルの存在チェック
                    if (!File.Exists(sourcePath))
                    {
                        // A missing source is reported on its row before any ffmpeg probing, and
                        // the loop moves on.
                        progress1.Report((i, "× 書き出し失敗: 転送元ファイルにアクセスできません", string.Empty));
                        continue;
                    }

                    // The probe text is parsed twice: once for the audio codec, and once, together
                    // with that codec, for whether the file holds a picture, a video or neither.
                    string profileArg = FFmpegService.GetProfileText(sourcePath);
                    var musicFormat = FFmpegService.GetMusicFormat(profileArg);

                    //映像の有無を取得しておく
                    var (type, picFormat) = FFmpegService.GetPicVideoFormat(profileArg, musicFormat);
                    
                    //変換の有無を確認する
                    if (ParamService.pStrage.MusicConvertFormat == ParamService.MusicConvertFormatDefault)
                    {
                        //変換なしの場合
                        if (sourceExt == ".wav")
                        {
                            // With no conversion configured, a .wav source is always copied
                            // unchanged, whatever ExportArtWork says; other sources are copied
                            // only when artwork is kept. For example, a .flac with ExportArtWork
                            // off falls through to the ffmpeg steps below without a codec check.
                            var message = WriteSameContentsFile(info, sourcePath, destPath);
                            progress1.Report((i, message, string.Empty));
                            continue;
                        }
                        else if (ParamService.pStrage.ExportArtWork)
                        {
                            //変換なし&アートワークあり書き出しの場合
                            var message = WriteSameContentsFile(info, sourcePath, destPath);
                            // Copy for a non-wav source when no conversion is configured and
                            // artwork is kept.
                            progress1.Report((i, message, string.Empty));
                            continue;
                        }

                        //ここに来た場合：変換なし&アートワークなし書き出しの場合
                    }
                    else
                    {
                        //変換ありの場合
                        if (sourceExt == destExt)
                        {
                            //同一フォーマット維持
                            if (sourceExt == ".m4a")
                            {
                                //m4aは実質mp4コンテナなので先にm4aがAACかALACかを確認する。
                                if (musicFormat != MusicFormat.AAC && musicFormat != MusicFormat.ALAC)
                                {
                                    // An .m4a kept as .m4a under conversion must hold AAC or ALAC,
                                    // checked on the enum; any other codec fails the row before
                                    // arguments are built.
                                    progress1.Report((i, "× 書き出し失敗: 転送元のm4aファイルがAACまたはALACフォーマットではありません", string.Empty));
                                    continue;
                                }

                                //変換先と同じフォーマットの場合
                                if (FFmpegService.MusicFormatDic[musicFormat] == ParamService.pStrage.MusicConvertFormat)
                                {
                                    // A byte copy happens here only when MusicFormatDic maps the
                                    // source codec to the same string as MusicConvertFormat and
                                    // artwork is kept. With artwork off, or with a different
                                    // target codec, the row falls through to the ffmpeg steps.
                                    if (ParamService.pStrage.ExportArtWork)
                                    {
                                        //アートワークを含む場合はこちらで書き出す
                                        var message = WriteSameContentsFile(info, sourcePath, destPath);
                                        progress1.Report((i, message, string.Empty));
                                        continue;
                                    }

                                    //ここに来た場合：所定の拡張子&アートワークなし書き出しの場合
                                }
                            }
                            else if (sourceExt == ".wav")
                            {
                                //wavの場合は変換工程へ
                            }
                            else if (ParamService.pStrage.ExportArtWork)
                            {
                                //それ以外のソース拡張子かつ転送先拡張子が同じ場合でアートワークありの場合

                                var message = WriteSameContentsFile(info, sourcePath, destPath);
                                // Same extension, neither .m4a nor .wav, and artwork kept (for
                                // example .mp3 to .mp3): copied without comparing the codec to the
                                // target format. Without artwork it falls through to ffmpeg.
                                progress1.Report((i, message, string.Empty));
                                continue;
                            }

                            //ここに来た場合：アートワークなし書き出しの場合
                        }
                        else if (sourceExt == ".mp4" && destExt == ".m4a")
                        {
                            //mp4拡張子をm4aに変えるパターンに対応

                            if (type == PicVideoStatus.Video || type == PicVideoStatus.Error)
                            {
                                //映像ありまたは確認できない場合は書き出ししない
                                progress1.Report((i, "× 書き出し失敗: 転送元ファイルのフォーマットが確認できませんでした", string.Empty));
                                // When .mp4 is renamed to .m4a, the row is rejected if the probe
                                // found a video stream or could not tell, before the codec is
                                // looked at.
                                continue;
                            }

                            // Unlike the .m4a check above, this one compares the dictionary
                            // strings "AAC" and "ALAC" rather than the enum values.
                            if (FFmpegService.MusicFormatDic[musicFormat] != "AAC" && FFmpegService.MusicFormatDic[musicFormat] != "ALAC")
                            {
                                //mp4でAACでもALACでもない場合は書き出ししない
                                progress1.Report((i, "× 書き出し失敗: 転送元のmp4ファイルはAACまたはALACフォーマットではありません", string.Empty));
                                continue;
                            }
                            else
                            {
                                //変換先と同じフォーマットかどうか
                                if (FFmpegService.MusicFormatDic[musicFormat] == ParamService.pStrage.MusicConvertFormat)
                                {
                                    //アートワークがある場合は
                                    if (ParamService.pStrage.ExportArtWork)
                                    {
                                        // The bytes are copied unchanged and only the extension
                                        // differs, because destPath already ends in .m4a.
                                        var message = WriteSameContentsFile(info, sourcePath, destPath);
                                        progress1.Report((i, message, string.Empty));
                                        continue;
                                    }

                                    //ここに来た場合：所定の拡張子&アートワークなし書き出しの場合
                                }
                            }
                        }
                        else if (sourceExt == ".m4a" || sourceExt == ".mp4")
                        {
                            //mp4/m4aは実質aacかalacのコンテナ
                            //ここに来るのはm4a/mp4->mp3,m4a->opusなど異フォーマット変換
                            if (FFmpegService.MusicFormatDic[musicFormat] == "AAC")
                            {
                                //AACは変換工程へ
                            }
                            else if (FFmpegService.MusicFormatDic[musicFormat] == "ALAC")
                            {
                                //ALACは変換工程へ
                            }
                            else
                            {
                                //AAC,ALAC以外は書き出ししない
                                progress1.Report((i, $"× 書き出し失敗: 転送元の{sourceExt}ファイルはAACまたはALACフォーマットではありません", string.Empty));
                                // Reached for .m4a or .mp4 sources going to another extension;
                                // only AAC and ALAC continue to conversion, and the failure
                                // message names the actual source extension.
                                continue;
                            }
                        }
                        else
                        {
                            //その他ソースファイル
                            if (musicFormat == MusicFormat.OTHER || musicFormat == MusicFormat.NONE)
                            {
                                // For every other source extension, only an unknown or unsupported
                                // codec stops the row here; any recognised codec goes on to
                                // MakeFFmpegArguments.
                                progress1.Report((i, "× 書き出し失敗: 音楽フォーマットが非対応または不明です", string.Empty));
                                continue;
                            }
                        }
                    }
                    
                    //条件にそったffmpegのコマンドライン引数を作成する
                    var args = FFmpegService.MakeFFmpegArguments(musicFormat, picFormat, ParamService.pStrage.MusicConvertFormat, info);

                    //コマンドライン引数用の文字列が作成できなかったら失敗
                    if (args.Count == 0)
                    {
                        // The number of argument entries selects the path below. One means a
                        // single ffmpeg run followed by a taglib tag copy. Two means two ffmpeg
                        // runs, conversion and then metadata removal. Three means artwork
                        // extraction, conversion, tag copy and artwork embedding. An empty list
                        // fails the row.
                        progress1.Report((i, "× 書き出し失敗: コマンドライン引数を取得できませんでした", string.Empty));
                        continue;
                    }

                    //書き込み先ファイル名と同名のファイルがあったら上書きとする
                    bool overwrite;
                    // Checked before any tool runs, because afterwards the file exists either way;
                    // the flag becomes IsNew in ExportHistory, and UndoFileWrite refuses to delete
                    // entries where it is false.
                    if (File.Exists(destPath))
                        overwrite = true;
                    else
                        overwrite = false;

                    //ffmpegで書き出ししてから当該ファイルにタグ情報などを書き込む
                    if (args.Count == 1)
                    {
                        // The destination folder is created only on the tool paths; the byte-copy
                        // paths create it themselves inside WriteSameContentsFile.
                        if (!Directory.Exists(info.DestFolder))
                        {
                            if (!MyLib.CreateFolder(info.DestFolder))
                            {
                                progress1.Report((i, "× 書き出し失敗: 転送先フォルダーが作成できませんでした", string.Empty));
                                continue;
                            }
                        }

                        //ffmpegで書き出し
                        ProcessService.AsyncProcessWithStdOut(ffmpegPath, info.DestFolder, args[0].Arguments);

                        // Success of the step is judged from its own argument entry; on failure,
                        // only a folder left empty under destFolderBase is removed.
                        if (!FFmpegService.CheckAndCleanAfterProcess(args[0]))
                        {
                            progress1.Report((i, "× 書き出し失敗: 音楽ファイル形式の変換ができませんでした", string.Empty));
                            MyLib.DeleteEmptyFolder(info.DestFolder, destFolderBase);
                            continue;
                        }

                        // Tags are read from the original source and written into the file ffmpeg
                        // produced at destPath.
                        if (!WriteMetadata(sourcePath, destPath))
                        {
                            progress1.Report((i, "× 書き出し失敗: メタデータの書き込みができませんでした", string.Empty));

                            //ffmpeg処理後のファイルを消して、空っぽのフォルダーができていたら削除する
                            try
                            {
                                // A file whose tags could not be written is deleted so that it is
                                // not counted as exported. Errors during this cleanup are
                                // swallowed, so the row keeps its failure message and the loop
                                // continues.
                                if (File.Exists(destPath))
                                {
                                    MyLib.DeleteFile(destPath);
                                }

                                MyLib.DeleteEmptyFolder(info.DestFolder, destFolderBase);
                            }
                            catch (Exception)
                            {
                            }
                            // Skips the success reporting below, so the failed row gets no
                            // ExportHistory entry.
                            continue;
                        }
                        else
                        {
                            //書き出し後ファイルのタイムスタンプを変更前ファイルと合わせる
                            if (ParamService.pStrage.IsSameTimeStamp)
                            {
                                // The timestamps are copied after the tags are saved, because
                                // saving rewrites the file and would otherwise change its
                                // last-write time.
                                try
                                {
                                    FileInfo sourcefile = new FileInfo(sourcePath);
                                    FileInfo destfile = new FileInfo(destPath);

                                    // If one of these setters throws, the remaining ones are
                                    // skipped, yet the row still counts as written.
                                    destfile.CreationTime = sourcefile.CreationTime;
                                    destfile.LastWriteTime = sourcefile.LastWriteTime;
                                    destfile.LastAccessTime = sourcefile.LastAccessTime;
                                }
                                catch (Exception)
                                {
                                    // A timestamp failure is not fatal: the file is kept, reported
                                    // with a note and recorded in ExportHistory like any other
                                    // success.
                                    if (overwrite)
                                    {
                                        progress1.Report((i, "○ 書き出し済み: 上書きしました。タイムスタンプは転送元と同じにはできませんでした", string.Empty));
                                        // IsNew false marks an overwritten file, which undo leaves
                                        // in place.
                                        ExportHistory.Add((info.DestFolder, info.DestFile, false));
                                        continue;
                                    }
                                    else
                                    {
                                        progress1.Report((i, "○ 書き出し済み: タイムスタンプは転送元と同じにはできませんでした", string.Empty));
                                        ExportHistory.Add((info.DestFolder, info.DestFile, true));
                                        continue;
                                    }
                                }
                            }

                            // Reached when the timestamps were copied or the option is off.
                            if (overwrite)
                            {
                                progress1.Report((i, "○ 書き出し済み: 上書きしました。", string.Empty));
                                ExportHistory.Add((info.DestFolder, info.DestFile, false));
                                continue;
                            }
                            progress1.Report((i, "○ 書き出し済み", string.Empty));
                            ExportHistory.Add((info.DestFolder, info.DestFile, true));
                            continue;
                        }
                    }
                    else if (args.Count == 2)
                    {
                        // Two-step path: no taglib tag copy happens here, and the result of the
                        // second ffmpeg run is the final file.
                        if (!Directory.Exists(info.DestFolder))
                        {
                            if (!MyLib.CreateFolder(info.DestFolder))
                            {
                                progress1.Report((i, "× 書き出し失敗: 転送先フォルダーが作成できませんでした", string.Empty));
                                continue;
                            }
                        }

                        //ffmpegで書き出し
                        ProcessService.AsyncProcessWithStdOut(ffmpegPath, info.DestFolder, args[0].Arguments);

                        // The second step runs only if the first one passed its check, since it
                        // works on the first step's output.
                        if (!FFmpegService.CheckAndCleanAfterProcess(args[0]))
                        {
                            progress1.Report((i, "× 書き出し失敗: 音楽ファイル形式の変換ができませんでした", string.Empty));
                            MyLib.DeleteEmptyFolder(info.DestFolder, destFolderBase);
                            continue;
                        }
                        //ffmpegでメタデータの削除を行う
                        ProcessService.AsyncProcessWithStdOut(ffmpegPath, info.DestFolder, args[1].Arguments);

                        // Failing to remove metadata fails the row, and no ExportHistory entry is
                        // made.
                        if (!FFmpegService.CheckAndCleanAfterProcess(args[1]))
                        {
                            progress1.Report((i, "× 書き出し失敗: メタデータの削除ができませんでした", string.Empty));

                            //空っぽのフォルダーができていたら削除する
                            MyLib.DeleteEmptyFolder(info.DestFolder, destFolderBase);
                            continue;
                        }
                        else
                        {
                            //書き出し後ファイルのタイムスタンプを変更前ファイルと合わせる
                            if (ParamService.pStrage.IsSameTimeStamp)
                            {
                                // As in the one-step path, the timestamps are copied only after
                                // the last tool step has finished writing.
                                try
                                {
                                    FileInfo sourcefile = new FileInfo(sourcePath);
                                    FileInfo destfile = new FileInfo(destPath);

                                    destfile.CreationTime = sourcefile.CreationTime;
                                    destfile.LastWriteTime = sourcefile.LastWriteTime;
                                    destfile.LastAccessTime = sourcefile.LastAccessTime;
                                }
                                catch (Exception)
                                {
                                    // Same outcome rules as the one-step path: the file is kept,
                                    // reported with a note and recorded with its IsNew flag.
                                    if (overwrite)
                                    {
                                        progress1.Report((i, "○ 書き出し済み: 上書きしました。タイムスタンプは転送元と同じにはできませんでした", string.Empty));
                                        ExportHistory.Add((info.DestFolder, info.DestFile, false));
                                        continue;
                                    }
                                    else
                                    {
                                        progress1.Report((i, "○ 書き出し済み: タイムスタンプは転送元と同じにはできませんでした", string.Empty));
                                        ExportHistory.Add((info.DestFolder, info.DestFile, true));
                                        continue;
                                    }
                                }
                            }

                            // Reached when the timestamps were copied or the option is off.
                            if (overwrite)
                            {
                                progress1.Report((i, "○ 書き出し済み: 上書きしました。", string.Empty));
                                ExportHistory.Add((info.DestFolder, info.DestFile, false));
                                continue;
                            }
                            progress1.Report((i, "○ 書き出し済み", string.Empty));
                            ExportHistory.Add((info.DestFolder, info.DestFile, true));
                            continue;
                        }
                    }
                    else if (args.Count == 3)
                    {
                        // Three-step path. The order is required: the artwork is extracted from
                        // the source first, then the audio is converted, then the tags are merged
                        // into the converted file, and only then is the artwork embedded.
                        if (!Directory.Exists(info.DestFolder))
                        {
                            if (!MyLib.CreateFolder(info.DestFolder))
                            {
                                progress1.Report((i, "× 書き出し失敗: 転送先フォルダーが作成できませんでした", string.Empty));
                                continue;
                            }
                        }

                        //♪アート+変換ありの場合
                        //まずはアートワークを取り出す
                        ProcessService.AsyncProcessWithStdOut(ffmpegPath, info.DestFolder, args[0].Arguments);

                        // If the artwork cannot be extracted, the row stops before any conversion
                        // is attempted.
                        if (!FFmpegService.CheckAndCleanAfterProcess(args[0]))
                        {
                            progress1.Report((i, "× 書き出し失敗: アートワークの取り出しができませんでした", string.Empty));
                            MyLib.DeleteEmptyFolder(info.DestFolder, destFolderBase);
                            continue;
                        }

                        //ffmpegで音楽ファイル形式の変換
                        ProcessService.AsyncProcessWithStdOut(ffmpegPath, info.DestFolder, args[1].Arguments);

                        // The conversion writes to args[1].OutputPath, which the tag merge below
                        // uses instead of destPath.
                        if (!FFmpegService.CheckAndCleanAfterProcess(args[1]))
                        {
                            progress1.Report((i, "× 書き出し失敗: 音楽ファイル形式の変換ができませんでした", string.Empty));
                            MyLib.DeleteEmptyFolder(info.DestFolder, destFolderBase);
                            continue;
                        }

                        //taglib-sharpでメタデータマージ
                        if (!WriteMetadata(sourcePath, args[1].OutputPath))
                        {
                            // On a tag failure the conversion output named in args[1] is deleted,
                            // not destPath, because that output is the file that exists at this
                            // point.
                            progress1.Report((i, "× 書き出し失敗: メタデータの書き込みができませんでした", string.Empty));

                            //ffmpeg処理後のファイルを消して、空っぽのフォルダーができていたら削除する
                            try
                            {
                                if (File.Exists(args[1].OutputPath))
                                {
                                    MyLib.DeleteFile(args[1].OutputPath);
                                }

                                // Errors during this cleanup are swallowed so the row keeps its
                                // failure message.
                                MyLib.DeleteEmptyFolder(info.DestFolder, destFolderBase);
                            }
                            catch (Exception)
                            {
                            }
                            // No ExportHistory entry is made for this row.
                            continue;
                        }
                        else
                        {
                            //最後にアートワークを書き込む
                            if (args[2].Arguments.StartsWith(" --add"))
                            {
                                //mp4artでアート書き出し
                                ProcessService.AsyncProcessWithStdOut(embedToolPath, info.DestFolder, args[2].Arguments);
                            }
                            else
                            {
                                //ffmpegで書き出し
                                ProcessService.AsyncProcessWithStdOut(ffmpegPath, info.DestFolder, args[2].Arguments);
                            }

                            // The third step runs in mp4art when its arguments begin with " --add"
                            // and in ffmpeg otherwise; either way it is judged by
                            // CheckAndCleanAfterProcess on args[2].
                            if (!FFmpegService.CheckAndCleanAfterProcess(args[2]))
                            {
                                progress1.Report((i, "× 書き出し失敗: アートワークの書き込みができませんでした", string.Empty));

                                // Only a folder left empty is removed; no ExportHistory entry is
                                // made for the row.
                                MyLib.DeleteEmptyFolder(info.DestFolder, destFolderBase);

                                continue;
                            }
                            else
                            {
                                //書き出し後ファイルのタイムスタンプを変更前ファイルと合わせる
                                if (ParamService.pStrage.IsSameTimeStamp)
                                {
                                    try
                                    {
                                        // The timestamps are applied to destPath, the final file
                                        // once the artwork is embedded.
                                        FileInfo sourcefile = new FileInfo(sourcePath);
                                        FileInfo destfile = new FileInfo(destPath);

                                        destfile.CreationTime = sourcefile.CreationTime;
                                        destfile.LastWriteTime = sourcefile.LastWriteTime;
                                        destfile.LastAccessTime = sourcefile.LastAccessTime;
                                    }
                                    catch (Exception)
                                    {
                                        // Same outcome rules as the other paths: the file is kept
                                        // and recorded with its IsNew flag.
                                        if (overwrite)
                                        {
                                            progress1.Report((i, "○ 書き出し済み: 上書きしました。タイムスタンプは転送元と同じにはできませんでした", string.Empty));
                                            ExportHistory.Add((info.DestFolder, info.DestFile, false));
                                            continue;
                                        }
                                        else
                                        {
                                            progress1.Report((i, "○ 書き出し済み: タイムスタンプは転送元と同じにはできませんでした", string.Empty));
                                            ExportHistory.Add((info.DestFolder, info.DestFile, true));
                                            continue;
                                        }
                                    }
                                }

                                // Reached when the timestamps were copied or the option is off.
                                if (overwrite)
                                {
                                    progress1.Report((i, "○ 書き出し済み: 上書きしました。", string.Empty));
                                    ExportHistory.Add((info.DestFolder, info.DestFile, false));
                                    continue;
                                }
                                progress1.Report((i, "○ 書き出し済み", string.Empty));
                                ExportHistory.Add((info.DestFolder, info.DestFile, true));
                                continue;
                            }
                        }
                    }
                }
            }

            // Sent only when the loop runs to the end; a break returns earlier with "Break"
            // instead.
            progress1.Report((-1, string.Empty, "End"));
        }

        /// <summary>
        /// ソースファイルの情報と同じに転送先に書き込み、タイムスタンプコピーする
        /// </summary>
        /// <param name="info">ファイル集約基本情報リスト</param>
        /// <param name="sourcePath">転送元のドライブレターを含んだフルパス</param>
        /// <param name="destPath">転送先のドライブレターを含んだフルパス</param>
        /// <returns>結果メッセージ</returns>
        internal static string WriteSameContentsFile((bool IsFileChecked, string SourceFolder, string SourceFile, string SourceFileExt, string DestFolder, string DestFile, bool IsRowValid) info, string sourcePath, string destPath)
        {
            // Must be read before File.Create below truncates or creates the file, or every copy
            // would look like an overwrite.
            bool overwrite;
            if (File.Exists(destPath))
                overwrite = true;
            else overwrite = false;
            // Set only after both streams are open, so the catch deletes only a file this call
            // created or truncated.
            bool destCreated = false;

            try
            {
                // CreateDirectory also creates missing parent folders; a failure here ends in the
                // catch with the exception text as the row message.
                if (!Directory.Exists(info.DestFolder))
                {
                    Directory.CreateDirectory(info.DestFolder);
                }

                // The source is opened for reading with FileShare.Read, and File.Create replaces
                // any existing destination with an empty file before the copy starts.
                using (FileStream sourceStream = File.Open(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (FileStream destStream = File.Create(destPath, Setting.FileBufferSize, FileOptions.Asynchronous))
                {
                    // If opening either stream threw, this line is not reached and an existing
                    // destination is left as it was.
                    destCreated = true;
                    // Both streams are disposed when the using blocks end, before the timestamps
                    // are set, so closing the file cannot change them afterwards.
                    sourceStream.CopyTo(destStream, Setting.FileBufferSize);
                }

                // Timestamps are copied only when the option is set; a failure here still returns
                // a success message.
                if (ParamService.pStrage.IsSameTimeStamp)
                {
                    try
                    {
                        FileInfo sourcefile = new FileInfo(sourcePath);
                        FileInfo destfile = new FileInfo(destPath);

                        destfile.CreationTime = sourcefile.CreationTime;
                        destfile.LastWriteTime = sourcefile.LastWriteTime;
                        destfile.LastAccessTime = sourcefile.LastAccessTime;
                    }
                    catch (Exception)
                    {
                        // The ExportHistory entry is made here because this method returns a
                        // message instead of reporting it; the caller only passes the message on.
                        if (overwrite)
                        {
                            ExportHistory.Add((info.DestFolder, info.DestFile, false));
                            return "○ 書き出し済み: 上書きしました。タイムスタンプは転送元と同じにはできませんでした。";
                        }
                        else
                        {
                            ExportHistory.Add((info.DestFolder, info.DestFile, true));
                            return "○ 書き出し済み: タイムスタンプは転送元と同じにはできませんでした。";
                        }
                    }
                }

                // A file that existed before this call is recorded with IsNew false, so undo will
                // not delete it.
                if (overwrite)
                {
                    ExportHistory.Add((info.DestFolder, info.DestFile, false));
                    return "○ 書き出し済み: 上書きしました。";
                }

                // A newly created file is recorded with IsNew true, which lets UndoFileWrite
                // delete it later.
                ExportHistory.Add((info.DestFolder, info.DestFile, true));
                return "○ 書き出し済み";
            }
            catch (Exception ex)
            {
                // A failure after File.Create deletes the partly written destPath. Before that,
                // destPath is untouched and stays. The exception text becomes the row message.
                if (destCreated && File.Exists(destPath))
                {
                    MyLib.DeleteFile(destPath);
                }
                return "× 書き出し失敗: " + ex.Message;
            }
        }

        /// <summary>
        /// taglib-sharpを使ってソースファイルから書き出しファイルにメタデータ書き込みをする
        /// </summary>
        /// <param name="sourcePath">転送元ファイルのフルパス。ドライブレター有り</param>
        /// <param name="destPath">転送先ファイルのフルパス。ドライブレター有り</param>
        /// <returns>成功した場合true</returns>
        internal static bool WriteMetadata(string sourcePath, string destPath)
        {
            // The source extension selects how the TagLibService helpers read comment, year and
            // totals; the destination extension selects how totals are written.
            string sourceExt = Path.GetExtension(sourcePath).ToLower();
            string destExt = Path.GetExtension(destPath).ToLower();

            //taglibはデフォルトバージョンが2.4なので3にしてmp3に書き込む
            if (destExt == ".mp3")
            {
                // These are static taglib settings: once an .mp3 has been written they stay in
                // effect for every later tag save in the process, because nothing here resets
                // them.
                TagLib.Id3v2.Tag.DefaultVersion = 3;
                TagLib.Id3v2.Tag.ForceDefaultVersion = true;
            }

            // The values are copied into locals so the source file is closed before the
            // destination is opened. The values moved are performers, album artists, composers,
            // comment, genres, year, track, disc and the two totals.
            string[] performers, albumArtists, composers;
            string comment;
            string[] genres;
            uint year, disc, discTotal, track, trackTotal;

            //①はまずソースファイルからタグ情報を全部取得する
            try
            {
                // Any exception while opening or reading the source returns false, and nothing is
                // written to the destination.
                using (var oldVer = TagLib.File.Create(sourcePath))
                {
                    //タイトルの文字列チェック
                    TagLibService.ValidateString(oldVer.Tag.Title);
                    TagLibService.ValidateString(oldVer.Tag.Album);

                    // Multi-value tags pass through TrimPluralTag before they are copied.
                    performers = TagLibService.TrimPluralTag(oldVer.Tag.Performers);
                    albumArtists = TagLibService.TrimPluralTag(oldVer.Tag.AlbumArtists);
                    composers = TagLibService.TrimPluralTag(oldVer.Tag.Composers); 
                    comment = TagLibService.GetComment(oldVer, sourceExt);

                    genres = oldVer.Tag.Genres;

                    year = TagLibService.GetYear(oldVer, sourceExt);
                    // The boolean selects which total is meant: true for the track total, false
                    // for the disc total.
                    trackTotal = TagLibService.GetTotal(true, oldVer, sourceExt);
                    disc = oldVer.Tag.Disc;
                    discTotal = TagLibService.GetTotal(false, oldVer, sourceExt);
                    track = oldVer.Tag.Track;
                }
            }
            catch (Exception)
            {
                // On false the caller deletes the converted file.
                return false;
            }

            //次に①で出した情報をすべて書き出しファイルに書き込む
            try
            {
                // The destination is opened only after the source has been closed.
                using (var newVer = TagLib.File.Create(destPath))
                {
                    newVer.Tag.Performers = performers;
                    newVer.Tag.AlbumArtists = albumArtists;
                    newVer.Tag.Composers = composers;

                    //コメント転写
                    newVer.Tag.Comment = comment;

                    //ジャンル転写
                    newVer.Tag.Genres = genres;

                    // Year is written as read, even when it is zero.
                    newVer.Tag.Year = year;

                    //トータル 転写値,トラック数かどうか,転写先,拡張子
                    TagLibService.SetTotal(trackTotal, true, newVer, destExt);

                    // Track and disc are set only when the source value is nonzero, so a zero
                    // leaves whatever the destination already holds.
                    if (track > 0)
                    {
                        newVer.Tag.Track = track;
                    }

                    // The disc total is set before the disc number, matching the order used for
                    // the track total and track.
                    TagLibService.SetTotal(discTotal, false, newVer, destExt);

                    //disc転写
                    if (disc > 0)
                    {
                        newVer.Tag.Disc = disc;
                    }

                    // Nothing reaches the file until Save; an exception here or in any setter
                    // above returns false.
                    newVer.Save();
                }
            }
            catch (Exception)
            {
                // A failed save gives the same false as a failed read, so the caller cannot tell
                // the two apart.
                return false;
            }

            // True only when both reading the source and saving the destination succeeded.
            return true;
        }


        /// <summary>
        /// Shared between the export and undo methods. It holds one entry per successfully written
        /// file, in write order, and IsNew is true when the destination did not exist before the
        /// write.
        /// </summary>
        internal static List<(string Folder, string FileName, bool IsNew)> ExportHistory = new List<(string Folder, string FileName, bool IsNew)>();

        /// <summary>
        /// ファイル書き出し操作を元に戻します
        /// </summary>
        internal static void UndoFileWrite(string destFolderBase, IProgress<string> progress1)
        {
            // Collects one line per entry that could not be fully undone, or whose file was
            // already gone; the result becomes UndoErrorLog.
            var all = new StringBuilder();
            // Taken before the loop for the progress counter; the list is not shortened while it
            // is walked.
            int countMax = ExportHistory.Count;
            // Set for the length of the run and reset on both the break and the normal exit.
            Setting.RunningUndo = true;

            // Cleared first, so the log only ever describes the latest undo run.
            UndoErrorLog = string.Empty;
            // Reversed in place so the newest file is handled first; the list stays reversed after
            // this call, so a second call walks it in write order.
            ExportHistory.Reverse();
            for (int i = 0; i < ExportHistory.Count; i++)
            {
                var info = ExportHistory[i];
                string path = info.Folder;
                string filename = info.FileName;
                bool isNew = info.IsNew;

                // Checked before each entry; the entries already handled stay in ExportHistory,
                // and the partial log is still published.
                if (Setting.BreakUndoProcess)
                {
                    UndoErrorLog = all.ToString();
                    Setting.RunningUndo = false;
                    progress1.Report("Break");

                    return;
                }

                // Shows i + 1, so the first entry reads "(1 / countMax)".
                progress1.Report($"元に戻しています... ({i + 1} / {countMax})　　ESCキーで中断可");
                // A file that is already gone is not an error in itself: only the folder cleanup
                // is tried, and a line is logged either way.
                if (!File.Exists(path + filename))
                {
                    //すでに元に戻されているなどの処理
                    if (!MyLib.DeleteEmptyFolder(path, destFolderBase))
                    {
                        all.AppendLine("ファイル未存在。フォルダー削除失敗: " + path + filename);
                    }
                    else
                    {
                        all.AppendLine("ファイル未存在: " + path + filename);
                    }
                    continue;
                }

                //上書きしたファイルの場合は削除できずに終了
                if (!isNew)
                {
                    // Overwritten files are never deleted, because their earlier contents cannot
                    // be restored; each one is logged.
                    all.AppendLine("ファイル削除未実行（上書きファイルは元に戻せません）: " + path + filename);
                    continue;
                }

                // When the file cannot be deleted, folder removal is still attempted, and the log
                // line says which of the two failed.
                if (!MyLib.DeleteFile(path + filename))
                {
                    if (!MyLib.DeleteEmptyFolder(path, destFolderBase))
                    {
                        all.AppendLine("ファイル、フォルダー削除失敗: " + path + filename);
                    }
                    else
                    {
                        all.AppendLine("ファイル削除失敗: " + path + filename);
                    }
                }
                else if (!MyLib.DeleteEmptyFolder(path, destFolderBase))
                {
                    // After a successful delete, only a failed folder removal is logged; full
                    // success adds no line.
                    all.AppendLine("フォルダー削除失敗: " + path);
                }
            }

            // Published only after the loop; the break path publishes its partial log the same
            // way.
            UndoErrorLog = all.ToString();
            Setting.RunningUndo = false;
            // Signals completion; a break reports "Break" instead.
            progress1.Report("End");

            return;
        }

        /// <summary>
        /// Stays available after the run for the caller to show; it is empty when no entry needed a
        /// log line.
        /// </summary>
        internal static string UndoErrorLog = string.Empty;
    }
}
