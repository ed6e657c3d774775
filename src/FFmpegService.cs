/*
 * Builds command lines for ffprobe, ffmpeg and mp4art and reads ffprobe's text report.
 * GetProfileText runs ffprobe on a file. GetMusicFormat, GetPicVideoFormat and GetAudioInfo then
 * parse that text with the stream and duration regexes. MakeFFmpegArguments turns the formats and
 * one row's paths into ordered steps, each naming the file it writes. After each step,
 * CheckAndCleanAfterProcess checks that file and deletes the work files the step read. The steps
 * must run in list order, because later steps read the work files of earlier ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace PLMusicFileCollecter
{
    /// <summary>
    /// ffprobe / ffmpeg / mp4art の引数作成と結果判定を行うサービスクラス
    /// </summary>
    static class FFmpegService
    {
        /// <summary>
        /// A property, so Setting is only touched when ffprobe is run.
        /// </summary>
        private static string FFprobePath => Path.Combine(Setting.AppFolder, "ffprobe.exe");

        /// <summary>
        /// Values are the keys of ParamService.AudioFormatToExtDic; OTHER and NONE map to their own
        /// names, so a lookup never throws.
        /// </summary>
        internal static readonly Dictionary<MusicFormat, string> MusicFormatDic = new Dictionary<MusicFormat, string>()
        {
            { MusicFormat.MP3, "MP3" },
            { MusicFormat.FLAC, "FLAC" },
            { MusicFormat.WAV, "WAV" },
            { MusicFormat.AAC, "AAC" },
            { MusicFormat.ALAC, "ALAC" },
            { MusicFormat.OTHER, "OTHER" },
            { MusicFormat.NONE, "NONE" }
        };

        /// <summary>
        /// The codec options for each key of ParamService.AudioFormatToExtDic; the bitrate is added
        /// for MP3 and AAC.
        /// </summary>
        private static readonly Dictionary<string, string> CodecDic = new Dictionary<string, string>()
        {
            { "変換しない", "-c:a copy" },
            { "MP3", "-c:a libmp3lame" },
            { "FLAC", "-c:a flac" },
            { "WAV", "-c:a pcm_s16le" },
            { "AAC", "-c:a aac" },
            { "ALAC", "-c:a alac" }
        };

        // "Stream #0:0: Audio: mp3, 44100 Hz, ..." の codec 名以降
        private static readonly Regex regexAudioStream = new Regex(@"Stream #\d+:\d+.*?: Audio: (?<codec>[^\s,]+)(?<rest>.*)$", RegexOptions.Multiline | RegexOptions.Compiled);
        /// <summary>
        /// Has the same shape as the audio regex; the rest group keeps the text after the codec,
        /// where ffprobe marks a cover image with "(attached pic)".
        /// </summary>
        private static readonly Regex regexVideoStream = new Regex(@"Stream #\d+:\d+.*?: Video: (?<codec>[^\s,]+)(?<rest>.*)$", RegexOptions.Multiline | RegexOptions.Compiled);
        /// <summary>
        /// From "Duration: 00:00:03.00, start: 0.000000, bitrate: 121 kb/s" it takes the duration
        /// "00:00:03.00" and the bitrate "121 kb/s"; the bitrate group is optional and fails when
        /// the line has none.
        /// </summary>
        private static readonly Regex regexDuration = new Regex(@"Duration: (?<duration>[^,\s]+)(.*bitrate: (?<bitrate>\d+ kb/s))?", RegexOptions.Compiled);
        /// <summary>
        /// In the arguments built below, every quoted run is a file path.
        /// </summary>
        private static readonly Regex regexQuoted = new Regex("\"(?<path>[^\"]+)\"", RegexOptions.Compiled);

        /// <summary>
        /// ffprobeで取得した音楽ファイルの情報（ffprobeがないか失敗した時は空文字列）
        /// </summary>
        internal static string GetProfileText(string filePath)
        {
            // ffprobe writes the stream lines on standard error, which ProcessService returns too.
            string text = ProcessService.AsyncProcessWithStdOut(FFprobePath, Setting.AppFolder, $"-hide_banner \"{filePath}\"");
            // Text without an "Input #" header, such as an error message or the empty string from
            // a failed launch, is dropped, so callers get either a report or empty text.
            return text.Contains("Input #") ? text : string.Empty;
        }

        /// <summary>
        /// 最初の音声ストリームのコーデックから音楽フォーマットを判定する
        /// </summary>
        internal static MusicFormat GetMusicFormat(string profileText)
        {
            // Only the first audio stream counts. The lazy .*? skips stream ids such as
            // "[0x1](und)" before ": Audio:", and it stays on one line because . does not match a
            // newline.
            var match = regexAudioStream.Match(profileText);
            if (!match.Success)
            {
                return MusicFormat.NONE;
            }

            string codec = match.Groups["codec"].Value;
            switch (codec)
            {
                case "mp3":
                    return MusicFormat.MP3;
                case "flac":
                    return MusicFormat.FLAC;
                case "aac":
                    return MusicFormat.AAC;
                case "alac":
                    return MusicFormat.ALAC;
                default:
                    // Every PCM variant, for example pcm_s16le, counts as WAV; any other codec is
                    // OTHER.
                    return codec.StartsWith("pcm_") ? MusicFormat.WAV : MusicFormat.OTHER;
            }
        }

        /// <summary>
        /// 映像ストリームから、アートワークの有無と画像形式、または動画かを判定する
        /// </summary>
        internal static (PicVideoStatus, PicFormat) GetPicVideoFormat(string profileText, MusicFormat musicFormat)
        {
            // Empty text or a file with no audio stream cannot be judged.
            if (string.IsNullOrEmpty(profileText) || musicFormat == MusicFormat.NONE)
            {
                return (PicVideoStatus.Error, PicFormat.None);
            }

            var videoStreams = regexVideoStream.Matches(profileText);
            // A real video stream makes the file a video, even when it also has a picture.
            if (videoStreams.Any(m => !m.Groups["rest"].Value.Contains("(attached pic)")))
            {
                return (PicVideoStatus.Video, PicFormat.None);
            }
            // This check comes after the video test, which is false for an empty collection, so a
            // file with no video stream lands here.
            if (videoStreams.Count == 0)
            {
                return (PicVideoStatus.ContainsNoPic, PicFormat.None);
            }

            // Only the first video stream decides the picture format; a codec other than mjpeg or
            // png gives Other, which the export re-encodes to PNG.
            switch (videoStreams[0].Groups["codec"].Value)
            {
                case "mjpeg":
                    return (PicVideoStatus.ContainsPic, PicFormat.Jpg);
                case "png":
                    return (PicVideoStatus.ContainsPic, PicFormat.Png);
                default:
                    return (PicVideoStatus.ContainsPic, PicFormat.Other);
            }
        }

        /// <summary>
        /// プロパティ表示用の1行（コーデック, サンプルレート, チャンネル, ビットレート, 再生時間）
        /// </summary>
        internal static string GetAudioInfo(string profileText)
        {
            var match = regexAudioStream.Match(profileText);
            if (!match.Success)
            {
                return string.Empty;
            }

            // The rest group runs to the end of the line, so with Windows line ends it keeps a
            // trailing \r; the Trim below removes it along with the spaces after each comma.
            var items = new List<string> { match.Groups["codec"].Value };
            // e.g. ", 44100 Hz, stereo, fltp, 128 kb/s (default)"
            var parts = match.Groups["rest"].Value.Split(',').Select(p => p.Trim()).ToList();
            // For ", 44100 Hz, stereo, fltp, 128 kb/s" the parts are "", "44100 Hz", "stereo",
            // "fltp" and "128 kb/s". hz is 1, so that part and the next one (the channel layout)
            // are kept, and fltp is left out.
            int hz = parts.FindIndex(p => p.EndsWith(" Hz"));
            if (hz >= 0)
            {
                items.Add(parts[hz]);
                if (hz + 1 < parts.Count)
                {
                    items.Add(parts[hz + 1]);
                }
            }

            var duration = regexDuration.Match(profileText);
            // A stream bitrate wins over the file bitrate. Cutting at IndexOf + 5 ends at " kb/s",
            // so "128 kb/s (default)" becomes "128 kb/s".
            string bitrate = parts.FirstOrDefault(p => p.Contains(" kb/s"));
            if (bitrate != null)
            {
                items.Add(bitrate.Substring(0, bitrate.IndexOf(" kb/s") + 5));
            }
            else if (duration.Groups["bitrate"].Success)
            {
                // FLAC and WAV give the bitrate only for the whole file.
                items.Add(duration.Groups["bitrate"].Value);
            }

            // When a duration is present, it is the last item.
            if (duration.Success)
            {
                items.Add(duration.Groups["duration"].Value);
            }

            return string.Join(", ", items);
        }

        /// <summary>
        /// 書き出しの工程（引数, その工程が書き出すファイル）を作成する
        /// 1工程: 音声のみ変換 / 2工程: WAVへ変換してメタデータ削除 / 3工程: アートワーク取り出し, 変換, アートワーク書き込み
        /// </summary>
        internal static List<(string Arguments, string OutputPath)> MakeFFmpegArguments(MusicFormat musicFormat, PicFormat picFormat, string convertFormat, (bool IsFileChecked, string SourceFolder, string SourceFile, string SourceFileExt, string DestFolder, string DestFile, bool IsRowValid) info)
        {
            var steps = new List<(string Arguments, string OutputPath)>();
            // A null or unknown target format yields no steps.
            if (convertFormat == null || !CodecDic.ContainsKey(convertFormat))
            {
                return steps;
            }

            string sourcePath = info.SourceFolder + info.SourceFile;
            string destPath = info.DestFolder + info.DestFile;
            string destExt = Path.GetExtension(destPath).ToLower();

            string codec = CodecDic[convertFormat];
            if (convertFormat == "MP3" || convertFormat == "AAC")
            {
                // With a MusicBitrate of 256, MP3 gives "-c:a libmp3lame -b:a 256k".
                codec += $" -b:a {ParamService.pStrage.MusicBitrate}k";
            }
            // TagLib# writes mp3 tags as ID3v2.3 (see ExportService.WriteMetadata), and so does ffmpeg here.
            string id3 = destExt == ".mp3" ? " -id3v2_version 3" : string.Empty;
            // -y lets ffmpeg overwrite an existing output without asking, and -nostdin stops it
            // from reading console input, so no step waits for a reply.
            const string head = "-hide_banner -nostdin -y";

            Directory.CreateDirectory(Setting.WorkFolder);
            // A fresh GUID in N form names this call's work files, so they do not clash with those
            // of another call.
            string workBase = Path.Combine(Setting.WorkFolder, Guid.NewGuid().ToString("N"));

            if (destExt == ".wav")
            {
                // WAVにはタグを書かないので、変換後にメタデータを削除する
                string workWav = workBase + ".wav";
                // Step one converts the audio to a work WAV. Step two copies it to the destination
                // and drops all tags with -map_metadata -1. Because step two quotes the work WAV,
                // the cleanup after it deletes that file.
                steps.Add(($"{head} -i \"{sourcePath}\" -map 0:a {codec} \"{workWav}\"", workWav));
                steps.Add(($"{head} -i \"{workWav}\" -map 0:a -c:a copy -map_metadata -1 \"{destPath}\"", destPath));
            }
            else if (ParamService.pStrage.ExportArtWork && picFormat != PicFormat.None)
            {
                // (1) アートワークを取り出す（JPEG・PNGはそのまま、それ以外はPNGに変換）
                string picPath = workBase + (picFormat == PicFormat.Jpg ? ".jpg" : ".png");
                // JPEG and PNG covers are copied unchanged; any other format is re-encoded to PNG,
                // which matches the .png extension chosen above.
                string picCodec = picFormat == PicFormat.Other ? "png" : "copy";
                // -map 0:v:0 takes the first video stream, and -frames:v 1 with -update 1 writes a
                // single frame to one image file.
                steps.Add(($"{head} -i \"{sourcePath}\" -map 0:v:0 -c:v {picCodec} -frames:v 1 -update 1 \"{picPath}\"", picPath));

                // (2) 音声を変換する（タグはこの工程のファイルに書き込まれる）
                string audioPath = destExt == ".m4a" ? destPath : workBase + destExt;
                // For .m4a the audio goes straight to the destination, which mp4art then edits in
                // place; other types go to a work file that step three merges.
                steps.Add(($"{head} -i \"{sourcePath}\" -map 0:a {codec}{id3} \"{audioPath}\"", audioPath));

                // (3) アートワークを書き込む
                if (destExt == ".m4a")
                {
                    // mp4art writes the picture into the file in place.
                    steps.Add(($" --add \"{picPath}\" \"{destPath}\"", destPath));
                }
                else
                {
                    // Merges the work audio and the picture without re-encoding and marks the
                    // picture as the cover. Both inputs are work files, so the cleanup deletes
                    // them after this step.
                    steps.Add(($"{head} -i \"{audioPath}\" -i \"{picPath}\" -map 0:a -map 1:v -c copy -disposition:v:0 attached_pic{id3} \"{destPath}\"", destPath));
                }
            }
            else
            {
                // Used for a non-WAV target when no cover is exported or the picture format is
                // None, which GetPicVideoFormat gives for video files and files without a cover.
                steps.Add(($"{head} -i \"{sourcePath}\" -map 0:a {codec}{id3} \"{destPath}\"", destPath));
            }

            return steps;
        }

        /// <summary>
        /// 工程の出力ファイルを確認し、その工程が読んだ作業ファイルを削除する
        /// </summary>
        /// <returns>出力ファイルがあり空でなければtrue</returns>
        internal static bool CheckAndCleanAfterProcess((string Arguments, string OutputPath) step)
        {
            string output = step.OutputPath;
            var outputInfo = new FileInfo(output);
            bool succeeded = outputInfo.Exists && outputInfo.Length > 0;

            foreach (Match match in regexQuoted.Matches(step.Arguments))
            {
                string path = match.Groups["path"].Value;
                // Only inputs inside the work folder are deleted; the step's own output and the
                // source file stay.
                if (path != output && path.StartsWith(Setting.WorkFolder, StringComparison.OrdinalIgnoreCase) && File.Exists(path))
                {
                    MyLib.DeleteFile(path);
                }
            }

            // An output that exists but is empty is removed.
            if (!succeeded && outputInfo.Exists)
            {
                MyLib.DeleteFile(output);
            }

            return succeeded;
        }
    }
}
