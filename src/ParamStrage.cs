/*
 * Holds the settings kept between runs: source and destination choices, list column widths, window
 * positions, and the conversion and metadata options that the naming code reads through
 * ParamService.pStrage. Each property has a public getter and setter and starts from the default
 * shown, so a new instance is usable before any saved values are applied.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PLMusicFileCollecter
{
    public class ParamStrage
    {
        #region Variables

        #endregion

        #region Properties
        public string SourceType { get; set; } = "プレイリスト";
        public List<string> SourcePlaylists { get; set; } = new List<string>();
        public string SourcePlaylistsSelectedItem { get; set; } = string.Empty;
        public List<string> SourceFolders { get; set; } = new List<string>();
        public string SourceFoldersSelectedItem { get; set; } = string.Empty;
        public List<string> DestFolderBases { get; set; } = new List<string>();
        public string DestFolderBasesSelectedItem { get; set; } = string.Empty;
        public string OverWriteSelectedItem { get; set; } = string.Empty;
        public List<string> FilenameDefs { get; set; } = new List<string>();
        public string FilenameDefsSelectedItem { get; set; } = string.Empty;

        public double IsFileSelectedColWidth { get; set; } = 30;
        public double IndexColWidth { get; set; } = 40;
        public double SourceFolderColWidth { get; set; } = 90;
        public double SourceFileColWidth { get; set; } = 90;
        public double DestFolderColWidth { get; set; } = 90;
        public double DestFileColWidth { get; set; } = 90;
        public double CommentColWidth { get; set; } = 90;
        public bool DisplayAllFiles { get; set; }
        public bool IncludeSubFolder { get; set; }
        public bool IsSameTimeStamp { get; set; }
        /// <summary>
        /// Left, top, width and height are kept together as one value tuple.
        /// </summary>
        public (double RectLeft, double RectTop, double RectWidth, double RectHeight) MainWindowRect { get; set; } = (0, 0, 0, 0);
        /// <summary>
        /// Compared with ParamService.MusicConvertFormatDefault when names are built; any other
        /// value must be a key of AudioFormatToExtDic.
        /// </summary>
        public string MusicConvertFormat { get; set; } = "";
        public int MusicBitrate { get; set; } = ParamService.MusicBitrateDefault;
        public bool ExportArtWork { get; set; } = true;
        public (double RectLeft, double RectTop) OptionWindowLeftTop { get; set; } = (10, 10);
        /// <summary>
        /// Written in place of missing metadata; while it is empty, missing values add no text and
        /// the note only says the value is unknown.
        /// </summary>
        public string AltMetadataStr { get; set; } = "";
        /// <summary>
        /// Maximum number of characters kept from each text metadata value after cleaning.
        /// </summary>
        public int MetadataMaxLength { get; set; } = ParamService.MetadataMaxLengthDefault;
        /// <summary>
        /// Replaces characters not allowed in file names; an empty string deletes them instead.
        /// </summary>
        public string AltFilenameChar1 { get; set; } = "_";
        public (double RectLeft, double RectTop, double RectWidth, double RectHeight) MetadataWindowRect { get; set; } = (10, 10, 400, 400);
        public (double RectLeft, double RectTop, double RectWidth, double RectHeight) UsageWindowRect { get; set; } = (10, 10, 400, 300);

        #endregion

        #region Constructor
        #endregion

    }
}
