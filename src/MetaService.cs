/*
 * Reads tags from an audio file with TagLib# into a MetaInfo record and returns it. GetMetaInfo
 * drives the flow: it opens the file, passes each raw tag value through the TagLibService helpers,
 * and then adds the file's last write time in a separate step. The helpers trim strings and drop
 * blank list entries. They also fill gaps by format: for ".mp3" they read ID3v2 frames such as
 * TXXX, and for ".flac" they read Xiph fields for the year and the track and disc totals. SetTotal
 * writes those totals back in memory. StoredMetaInfoDic is a static, process-wide dictionary from
 * string keys to MetaInfo records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace PLMusicFileCollecter
{
    /// <summary>
    /// TagLibから取得したメタタグ情報格納クラス
    /// </summary>
    internal class MetaInfo
    {
        /// <summary>
        /// Stores every value as given. GetMetaInfo passes the same fixed date as the parameterless
        /// constructor for lastWriteTime and then overwrites it with the file's real timestamp.
        /// </summary>
        public MetaInfo(string title, string album, string[] performers, string[] albumArtists, string[] composers, string comment, string joinedGenres, uint year, uint track, uint trackCount, uint disc, uint discCount, DateTime lastWriteTime)
        {
            Title = title;
            Album = album;
            Performers = performers;
            AlbumArtists = albumArtists;
            Composers = composers;
            Comment = comment;
            JoinedGenres = joinedGenres;
            Year = year;
            Track = track;
            TrackCount = trackCount;
            Disc = disc;
            DiscCount = discCount;
            LastWriteTime = lastWriteTime;
        }

        /// <summary>
        /// Used when tags cannot be read. Every string is empty, every array is empty rather than
        /// null, and every number is 0, so callers can read any field without null checks.
        /// </summary>
        public MetaInfo()
        {
            Title = string.Empty;
            Album = string.Empty;
            Performers = new string[0];
            AlbumArtists = new string[0];
            Composers = new string[0];
            Comment = string.Empty;
            JoinedGenres = string.Empty;
            Year = 0;
            Track = 0;
            TrackCount = 0;
            Disc = 0;
            DiscCount = 0;
            LastWriteTime = new DateTime(1900, 01, 01);
        }

        /// <summary>
        /// These are mutable fields, not properties. GetMetaInfo assigns LastWriteTime after
        /// construction.
        /// </summary>
        internal string Title;
        internal string Album;
        internal string[] Performers;
        internal string[] AlbumArtists;
        internal string[] Composers;
        internal string Comment;
        internal string JoinedGenres;
        /// <summary>
        /// A value of 0 in Year, the track and disc numbers and the two totals means absent.
        /// GetYear and GetTotal also return 0 when no usable value is found.
        /// </summary>
        internal uint Year;
        internal uint Track;
        internal uint TrackCount;
        internal uint Disc;
        internal uint DiscCount;
        internal DateTime LastWriteTime;
    }

    /// <summary>
    /// メタタグ情報から種々の情報を取得するサービスクラス
    /// </summary>
    static class MetaService
    {
        /// <summary>
        /// 指定された音声ファイルからメタタグ情報を取得する
        /// </summary>
        /// <param name="filePath">指定された音声ファイルのパス</param>
        /// <returns>メタタグ情報格納クラスオブジェクト</returns>
        internal static MetaInfo GetMetaInfo(string filePath)
        {
            TagLib.File tFile;
            MetaInfo metaInfo = null;
            // The extension is lower-cased so that files named ".MP3" or ".FLAC" still take the
            // format-specific branches in TagLibService.
            string extension = Path.GetExtension(filePath).ToLower();

            try
            {
                // TagLib.File.Create throws for unreadable or unsupported files. The using block
                // disposes the file once every value has been copied into MetaInfo.
                using(tFile=TagLib.File.Create(filePath))
                {
                    // Title and Album are trimmed. The three name lists are trimmed and their
                    // blank entries are dropped. Comment, year and totals go through the
                    // format-aware helpers, while genres and the track and disc numbers come
                    // straight from the generic tag.
                    metaInfo = new MetaInfo(TagLibService.ValidateString(tFile.Tag.Title),
                                            TagLibService.ValidateString(tFile.Tag.Album),
                                            TagLibService.TrimPluralTag(tFile.Tag.Performers),
                                            TagLibService.TrimPluralTag(tFile.Tag.AlbumArtists),
                                            TagLibService.TrimPluralTag(tFile.Tag.Composers),
                                            string.Join("; ", new string[] { TagLibService.GetComment(tFile, extension) }),
                                            tFile.Tag.JoinedGenres,
                                            TagLibService.GetYear(tFile, extension),
                                            tFile.Tag.Track,
                                            TagLibService.GetTotal(true, tFile, extension),
                                            tFile.Tag.Disc,
                                            TagLibService.GetTotal(false, tFile, extension),
                                            new DateTime(1900, 01, 01));
                }
            }
            catch (Exception ex)
            {
                // Any exception during opening or reading, including one from a helper, replaces
                // the whole result with defaults, so a half-filled record is never returned.
                metaInfo = new MetaInfo();
            }

            // This try block is separate from the first, so the timestamp is filled in even when
            // the tags failed to load.
            try
            {
                FileInfo fileInfo = new FileInfo(filePath);
                // Refresh makes FileInfo read the file's current attributes now instead of on
                // first access.
                fileInfo.Refresh();
                metaInfo.LastWriteTime = fileInfo.LastWriteTime;
            }
            catch(Exception ex)
            {
                // If the timestamp cannot be read, the constructor's fixed date is restored.
                metaInfo.LastWriteTime = new DateTime(1900, 01, 01);
            }
            return metaInfo;
        }
        //主要処理ではないので一時的にこのファイルに格納しておく
        internal static Dictionary<string, MetaInfo> StoredMetaInfoDic = new Dictionary<string, MetaInfo>();
    }

    /// <summary>
    /// TagLibを利用してメタタグ情報を操作するサービスクラス
    /// </summary>
    static class TagLibService
    {
        /// <summary>
        /// For ".mp3", a non-blank generic comment wins. Otherwise the method looks for a TXXX
        /// frame whose description is "comment" in any letter case and that holds exactly one
        /// value. Other extensions return Tag.Comment unchanged, which can be null.
        /// </summary>
        internal static string GetComment(TagLib.File tFile, string extension)
        {
            if (extension == ".mp3")
            {
                if (!string.IsNullOrWhiteSpace(tFile.Tag.Comment))
                {
                    return tFile.Tag.Comment;
                }
                //非公式でTXXXフレームの"comment"に格納されているタグをコメントとして取得する
                TagLib.Id3v2.Tag tag = (TagLib.Id3v2.Tag)tFile.GetTag(TagLib.TagTypes.Id3v2);
                try
                {
                    // The TXXX frame id is built as raw bytes by GetByteArray. Any exception while
                    // reading the frames, including one from a null tag, is caught below and gives
                    // an empty string.
                    foreach (TagLib.Id3v2.UserTextInformationFrame frame in tag.GetFrames<TagLib.Id3v2.UserTextInformationFrame>(new TagLib.ByteVector(TagLibService.GetByteArray("TXXX"))))
                    {
                        // A matching frame with several values is skipped, not joined, so the
                        // search moves on to the next frame.
                        if (frame.Description.ToLower() == "comment" && frame.Text.Length == 1)
                        {
                            return frame.Text[0];
                        }
                    }
                    return string.Empty;
                }
                catch (Exception ex)
                {
                    return string.Empty;
                }
            }
            else
            {
                return tFile.Tag.Comment;
            }
        }

        /// <summary>
        /// For ".flac", a generic year above 1000 is taken. Otherwise the Xiph YEAR field must hold
        /// exactly one value that parses to above 1000: "1998" gives 1998, while "98" parses but
        /// gives 0. Other formats return Tag.Year as is, even when it is small.
        /// </summary>
        internal static uint GetYear(TagLib.File tFile, string extension)
        {
            if (extension == ".flac")
            {
                if (tFile.Tag.Year > 1000)
                {
                    return tFile.Tag.Year;
                }
                else
                {
                    // GetTag returns null when the file has no Xiph comment, and that case is
                    // handled just below.
                    TagLib.Ogg.XiphComment xiphComment = (TagLib.Ogg.XiphComment)tFile.GetTag(TagLib.TagTypes.Xiph);
                    if (xiphComment == null)
                    {
                        return 0;
                    }
                    else
                    {
                        string[] yearArr = xiphComment.GetField("YEAR");
                        if (yearArr != null && yearArr.Length == 1)
                        {
                            if (uint.TryParse(yearArr[0], out uint year) && year > 1000)
                            {
                                return year;
                            }
                            else
                            {
                                return 0;
                            }
                        }
                        else
                        {
                            return 0;
                        }
                    }
                }
            }
            else
            {
                return tFile.Tag.Year;
            }
        }

        /// <summary>
        /// The generic TrackCount or DiscCount is used when it is above 0. For ".flac", the Xiph
        /// fields come next: TOTALTRACKS or TOTALDISCS is tried before TRACKTOTAL or DISCTOTAL, and
        /// each must hold exactly one value. For example, with DiscCount 0, no TOTALDISCS field and
        /// DISCTOTAL "2", the result is 2.
        /// </summary>
        internal static uint GetTotal(bool isTrackTotal, TagLib.File tFile, string extension)
        {
            // The word is spliced into the field names, so a track total looks up TOTALTRACKS and
            // TRACKTOTAL.
            string discOrTrack = isTrackTotal ? "TRACK" : "DISC";

            if (isTrackTotal && tFile.Tag.TrackCount > 0)
            {
                return tFile.Tag.TrackCount;
            }
            else if (!isTrackTotal && tFile.Tag.DiscCount > 0)
            {
                return tFile.Tag.DiscCount;
            }
            else
            {
                if (extension == ".flac")
                {
                    TagLib.Ogg.XiphComment xiphComment = (TagLib.Ogg.XiphComment)tFile.GetTag(TagLib.TagTypes.Xiph);
                    if (xiphComment == null)
                    {
                        return 0;
                    }
                    else
                    {
                        string[] TOTALTracks_Discs = xiphComment.GetField("TOTAL" + discOrTrack + "S");
                        string[] Tracks_Discs_TOTAL = xiphComment.GetField(discOrTrack + "TOTAL");
                        if (TOTALTracks_Discs != null && TOTALTracks_Discs.Length == 1)
                        {
                            // If the preferred field exists but does not parse, the result is 0.
                            // The other field name is not tried in that case.
                            if (uint.TryParse(TOTALTracks_Discs[0], out uint count))
                            {
                                return count;
                            }
                            else
                            {
                                return 0;
                            }
                        }
                        else if (Tracks_Discs_TOTAL != null && Tracks_Discs_TOTAL.Length == 1)
                        {
                            if (uint.TryParse(Tracks_Discs_TOTAL[0], out uint count))
                            {
                                return count;
                            }
                            else
                            {
                                return 0;
                            }
                        }
                        else
                        {
                            return 0;
                        }
                    }
                }
                else
                {
                    return 0;
                }
            }
        }


        /// <summary>
        /// A value of 0 writes nothing and leaves any existing total alone. For ".flac" only the
        /// Xiph comment is changed; for other formats only the generic count is set. Nothing
        /// reaches the disk until the caller saves the TagLib file.
        /// </summary>
        internal static void SetTotal(uint value, bool isTrackTotal, TagLib.File tFile, string extension)
        {
            if (value == 0)
            {
                return;
            }
            else
            {
                if (extension == ".flac")
                {
                    TagLib.Ogg.XiphComment xiphComment = (TagLib.Ogg.XiphComment)tFile.GetTag(TagLib.TagTypes.Xiph);
                    if (xiphComment == null)
                    {
                        return;
                    }
                    else
                    {
                        string discOrTrack = isTrackTotal ? "TRACK" : "DISC";
                        string[] TOTALTracks_Discs = xiphComment.GetField("TOTAL" + discOrTrack + "S");
                        string[] Tracks_Discs_TOTAL = xiphComment.GetField(discOrTrack + "TOTAL");
                        // The branches choose the field name to keep. When only TRACKTOTAL or
                        // DISCTOTAL is present, the value is written under that name. In every
                        // other case the value ends up under TOTALTRACKS or TOTALDISCS, and a
                        // TRACKTOTAL or DISCTOTAL field is removed when both names are present.
                        if(TOTALTracks_Discs == null)
                        {
                            if(Tracks_Discs_TOTAL == null)
                            {
                                xiphComment.SetField("TOTAL" + discOrTrack + "S", value);
                            }
                            else
                            {
                                xiphComment.RemoveField(discOrTrack + "TOTAL");
                                xiphComment.SetField(discOrTrack + "TOTAL", value);
                            }
                        }
                        else
                        {
                            if(Tracks_Discs_TOTAL == null)
                            {
                                xiphComment.RemoveField("TOTAL" + discOrTrack + "S");
                                xiphComment.SetField("TOTAL" + discOrTrack + "S", value);
                            }
                            else
                            {
                                xiphComment.RemoveField(discOrTrack + "TOTAL");
                                xiphComment.RemoveField("TOTAL" + discOrTrack + "S");
                                xiphComment.SetField("TOTAL" + discOrTrack + "S", value);
                            }
                        }
                    }
                }
                else
                {
                    if (isTrackTotal)
                    {
                        tFile.Tag.TrackCount = value;
                    }
                    else
                    {
                        tFile.Tag.DiscCount = value;
                    }
                }
            }
        }

        /// <summary>
        /// Null or whitespace-only input becomes an empty string, so the result is never null.
        /// Other input has whatever Setting's head and tail patterns match stripped from both ends.
        /// </summary>
        internal static string ValidateString(string value)
        {
            if(string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }
            else
            {
                value = Setting.regexWhiteSpaceHead.Replace(value, string.Empty);
                value = Setting.regexWhiteSpaceTail.Replace(value, string.Empty);
                return value;
            }
        }

        /// <summary>
        /// A null array gives an empty array. Each element is stripped like ValidateString, and any
        /// element that ends up empty or whitespace-only is dropped; order is kept, so {"A", "  ",
        /// "B"} becomes {"A", "B"}.
        /// </summary>
        internal static string[] TrimPluralTag(string[] values)
        {
            List<string> trimmedValueList = new List<string>();
            if(values == null)
            {
                return trimmedValueList.ToArray();
            }
            else
            {
                foreach(string value in values)
                {
                    string trimmedValue = Setting.regexWhiteSpaceHead.Replace(value, string.Empty);
                    trimmedValue = Setting.regexWhiteSpaceTail.Replace(trimmedValue, string.Empty);

                    if (!string.IsNullOrWhiteSpace(trimmedValue))
                    {
                        trimmedValueList.Add(trimmedValue);
                    }
                }

                return trimmedValueList.ToArray();
            }
        }

        /// <summary>
        /// For ".mp3", the ID3v2 frame id for tagEnum is looked up in Setting.TagCodeDic and the
        /// frame's values are split into an array. Other formats return TagLib's generic arrays
        /// untrimmed. Enum values other than the three listed give an empty array.
        /// </summary>
        internal static string[] GetPluralTag(TagEnum tagEnum, TagLib.File tFile, string extension)
        {
            if (extension == ".mp3")
            {
                // The false argument asks TagLib not to create a missing ID3v2 tag, but TagLib#
                // gives every MPEG file one when it opens it, so the tag is not null here.
                TagLib.Id3v2.Tag tag = (TagLib.Id3v2.Tag)tFile.GetTag(TagLib.TagTypes.Id3v2,false);

                IEnumerable<TagLib.Id3v2.Frame> frames = tag.GetFrames(new TagLib.ByteVector(TagLibService.GetByteArray(Setting.TagCodeDic[tagEnum])));
                // Both a missing frame and several frames with the same id give an empty result
                // instead of picking one of them.
                if (frames == null || frames.Count() != 1)
                {
                    return new string[0];
                }
                else
                {
                    // ToString joins the values with "; ", so the values are joined with NUL here.
                    return SplitFrameContent(string.Join("\u0000", ((TagLib.Id3v2.TextInformationFrame)frames.First()).Text));
                }
            }
            else
            {
                switch(tagEnum)
                {
                    case TagEnum.Artists:
                        return tFile.Tag.Performers;

                    case TagEnum.AlbumArtists:
                        return tFile.Tag.AlbumArtists;

                    case TagEnum.Composers:
                        return tFile.Tag.Composers;

                    default:
                        return new string[0];
                }
            }
        }

        /// <summary>
        /// The text is split on NUL, and segments that are empty or whitespace-only are dropped, so
        /// "A\0\0B" gives {"A", "B"}. Kept segments are not trimmed.
        /// </summary>
        private static string[] SplitFrameContent(string contentText)
        {
            if(string.IsNullOrWhiteSpace(contentText))
            {
                    return new string[0];
            }
            else
            {
                string[] contents = contentText.Split('\u0000');
                List<string> distilledContents = new List<string>();
                foreach(string content in contents)
                {
                    if(!string.IsNullOrWhiteSpace(content))
                    {
                        distilledContents.Add(content);
                    }
                }
                return distilledContents.Count > 0 ? distilledContents.ToArray() : new string[0];
            }
        }

        /// <summary>
        /// Each character becomes one byte, so "TXXX" gives four bytes. Convert.ToByte throws
        /// OverflowException for any character above 255, so only single-byte ids can be built.
        /// </summary>
        internal static byte[] GetByteArray(string tagName)
        {
            byte[] byteArr = new byte[tagName.Length];
            for (int i = 0; i < tagName.Length; i++)
            {
                byteArr[i] = System.Convert.ToByte(tagName[i]);
            }
            return byteArr;
        }
    }
}
