/*
 * Holds the application settings in the static pStrage together with the fixed tables and limits
 * the settings are checked against. LoadParameter reads pStrage from a JSON file under
 * Setting.AppFolder, and ValidateParameter must run afterwards because it creates pStrage when
 * loading left it null and replaces each out-of-range value with a default. SaveParameter writes
 * pStrage back as indented JSON. ValidateParameter reads the main window's minimum size, so
 * Application.Current.MainWindow has to exist when it is called. Errors while serializing or
 * deserializing are shown in a message box instead of reaching the caller.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace PLMusicFileCollecter
{
	public static class ParamService
	{
		#region 定数フィールド
		/// <summary>
		/// Minimum size applied to the metadata window rectangle.
		/// </summary>
		internal static Size windowMinimum = new Size(400d, 300d);

		/// <summary>
		/// Maps the overwrite choices shown to the user to OverWrite values; its keys are the only
		/// values OverWriteSelectedItem may keep.
		/// </summary>
		internal static Dictionary<string, OverWrite> OverWriteDic = new Dictionary<string, OverWrite>()
		{
			{"上書きしない", OverWrite.No },
			{"番号を付けた別名で書き込む", OverWrite.AddNum },
			{"上書きする", OverWrite.Yes }
		};

		/// <summary>
		/// Maps a format key to its display name; the no-conversion entry has an empty name.
		/// </summary>
		public static Dictionary<string, string> AudioFormatToStrDic = new Dictionary<string, string>()
		{
			{"変換しない","" },
			{"MP3","MP3" },
			{"FLAC","FLAC" },
			{"WAV","WAV" },
			{"AAC","AAC(m4a)" },
			{"ALAC","ALAC(m4a)" }
		};

		/// <summary>
		/// Maps the same keys to the output file extension; AAC and ALAC both produce ".m4a".
		/// </summary>
		public static Dictionary<string, string> AudioFormatToExtDic = new Dictionary<string, string>()
		{
			{"変換しない",string.Empty },
			{"MP3",".mp3" },
			{"FLAC",".flac" },
			{"WAV",".wav" },
			{"AAC",".m4a" },
			{"ALAC",".m4a" }
		};

		/// <summary>
		/// Extensions accepted as audio input, written with the leading dot.
		/// </summary>
		public static HashSet<string> ReadableAudioFileExt = new HashSet<string>()
		{
			".mp3",".flac",".wav",".m4a",".mp4"
		};

		/// <summary>
		/// The only bitrates a stored value may hold; any other value is reset to
		/// MusicBitrateDefault.
		/// </summary>
		public static List<int> MusicBitrateList = new List<int>()
		{
			32,40,48,56,64,80,96,112,128,160,192,224,256,320
		};

		public static readonly string OverWriteDefault = "上書きしない";
		public static string MusicConvertFormatDefault = "変換しない";
		public static int MusicBitrateDefault = 256;
		public static string AltFilenameChar1Default = "_";
		/// <summary>
		/// The default length equals the maximum of the allowed range.
		/// </summary>
		public static int MetadataMaxLengthDefault = 150;
		public static int MetadataMaxLengthMin = 10;
		public static int MetadataMaxLengthMax = 150;
		#endregion

		#region 変数フィールド
		/// <summary>
		/// Null until LoadParameter succeeds or ValidateParameter creates a default instance.
		/// </summary>
		public static ParamStrage pStrage = null;
		#endregion

		#region メソド
		/// <summary>
		/// インスタンスのシリアライズして、ファイルに保存する
		/// </summary>
		public static void SaveParameter()
		{
			// The file is replaced rather than appended to, and written as UTF-8.
			using (var sw = new StreamWriter(Path.Combine(Setting.AppFolder, Setting.InfFileName), false,Encoding.UTF8))
			using (var writer = new JsonTextWriter(sw))
			{
				try
				{
					var serializer = new JsonSerializer
					{
						Formatting = Formatting.Indented
					};

					serializer.Serialize(writer, pStrage);
					writer.Flush();
					writer.Close();
				}
				catch (Exception e)
				{
					// The main window is used as the owner of the message box.
					CustomMsgBox.Show(Application.Current.MainWindow, "設定ファイルの保存に失敗しました。\n\n" + e.Message, Setting.AppName);
				}
			}
		}
		/// <summary>
		/// ファイルを逆シリアライズして、インスタンスに格納する
		/// </summary>
		public static void LoadParameter()
		{
			var p = Path.Combine(Setting.AppFolder, Setting.InfFileName);
			// A missing file leaves pStrage unchanged, which ValidateParameter then handles.
			if (File.Exists(p))
			{
				using (var fs = new FileStream(p, FileMode.Open))
				using (var sr = new StreamReader(fs, Encoding.UTF8))
				using (var reader = new JsonTextReader(sr))
				{
					try
					{
						var serializer = new JsonSerializer();
						// When deserialization throws, the assignment does not happen and pStrage
						// keeps its previous value.
						pStrage = serializer.Deserialize<ParamStrage>(reader);
					}
					catch (Exception e)
					{
						CustomMsgBox.Show(Application.Current.MainWindow, "設定ファイルの読み込みに失敗しました。\n\n" + e.Message, Setting.AppName);
					}
				}
			}
		}


		/// <summary>
		/// 設定ファイルが読み込めない時と、各設定パラメータが不正な時は初期値とする
		/// </summary>
		public static void ValidateParameter()
		{
			if (pStrage == null)
			{
				pStrage = new ParamStrage();
			}

			// The main window rectangle is checked against the main window's own minimum size, the
			// metadata window against windowMinimum.
			pStrage.MainWindowRect = ValidateWindowRectangle(pStrage.MainWindowRect, new Size(Application.Current.MainWindow.MinWidth, Application.Current.MainWindow.MinHeight));
			pStrage.OptionWindowLeftTop = ValidateWindowLeftTop(pStrage.OptionWindowLeftTop);
			pStrage.MetadataWindowRect = ValidateWindowRectangle(pStrage.MetadataWindowRect, windowMinimum);

			// Any source type other than the two known names, including a blank one, becomes the
			// playlist type.
			if (!string.IsNullOrWhiteSpace(pStrage.SourceType))
			{
				if (pStrage.SourceType != "プレイリスト" && pStrage.SourceType != "フォルダー")
				{
					pStrage.SourceType = "プレイリスト";
				}
			}
			else
			{
				pStrage.SourceType = "プレイリスト";
			}

			pStrage.SourcePlaylists = ValidateList(pStrage.SourcePlaylists);
			//リストにない項目を入れておくとエラーになる
			if (string.IsNullOrWhiteSpace(pStrage.SourcePlaylistsSelectedItem) || !pStrage.SourcePlaylists.Contains(pStrage.SourcePlaylistsSelectedItem))
			{
				// A blank selection, or one absent from its validated list, becomes null.
				pStrage.SourcePlaylistsSelectedItem = null;
			}
			pStrage.SourceFolders = ValidateList(pStrage.SourceFolders);
			if (string.IsNullOrWhiteSpace(pStrage.SourceFoldersSelectedItem) || !pStrage.SourceFolders.Contains(pStrage.SourceFoldersSelectedItem))
			{
				pStrage.SourceFoldersSelectedItem = null;
			}
			pStrage.DestFolderBases = ValidateList(pStrage.DestFolderBases);
			if (string.IsNullOrWhiteSpace(pStrage.DestFolderBasesSelectedItem) || !pStrage.DestFolderBases.Contains(pStrage.DestFolderBasesSelectedItem))
			{
				pStrage.DestFolderBasesSelectedItem = null;
			}

			if (string.IsNullOrWhiteSpace(pStrage.OverWriteSelectedItem) || !OverWriteDic.Keys.Contains(pStrage.OverWriteSelectedItem))
			{
				pStrage.OverWriteSelectedItem = OverWriteDefault;
			}
			pStrage.FilenameDefs = ValidateList(pStrage.FilenameDefs);
			if (string.IsNullOrWhiteSpace(pStrage.FilenameDefsSelectedItem) || !pStrage.FilenameDefs.Contains(pStrage.FilenameDefsSelectedItem))
			{
				pStrage.FilenameDefsSelectedItem = null;
			}

			// A width of 10 or less is replaced: 5 becomes 30 here, 40 for the index column and 90
			// for the other columns.
			pStrage.IsFileSelectedColWidth = pStrage.IsFileSelectedColWidth <= 10d ? 30d : pStrage.IsFileSelectedColWidth;
			pStrage.IndexColWidth = pStrage.IndexColWidth <= 10d ? 40d : pStrage.IndexColWidth;
			pStrage.SourceFolderColWidth = pStrage.SourceFolderColWidth <= 10d ? 90d : pStrage.SourceFolderColWidth;
			pStrage.SourceFileColWidth = pStrage.SourceFileColWidth <= 10d ? 90d : pStrage.SourceFileColWidth;
			pStrage.DestFolderColWidth = pStrage.DestFolderColWidth <= 10d ? 90d : pStrage.DestFolderColWidth;
			pStrage.DestFileColWidth = pStrage.DestFileColWidth <= 10d ? 90d : pStrage.DestFileColWidth;
			pStrage.CommentColWidth = pStrage.CommentColWidth <= 10d ? 90d : pStrage.CommentColWidth;

			if (pStrage.MusicConvertFormat == null || !AudioFormatToExtDic.Keys.Contains(pStrage.MusicConvertFormat))
				pStrage.MusicConvertFormat = MusicConvertFormatDefault;

			if (!MusicBitrateList.Contains(pStrage.MusicBitrate))
				pStrage.MusicBitrate = MusicBitrateDefault;
			// Substitute texts matching Setting.regexNotForFilename are rejected; the metadata
			// substitute falls back to empty, the filename character to "_".
			if (pStrage.AltMetadataStr == null || Setting.regexNotForFilename.IsMatch(pStrage.AltMetadataStr))
				pStrage.AltMetadataStr = string.Empty;
			// Example: 5 or 200 lie outside 10 to 150 and both become 150.
			if (pStrage.MetadataMaxLength < MetadataMaxLengthMin || pStrage.MetadataMaxLength > MetadataMaxLengthMax)
				pStrage.MetadataMaxLength = MetadataMaxLengthDefault;
			if (pStrage.AltFilenameChar1 == null || Setting.regexNotForFilename.IsMatch(pStrage.AltFilenameChar1))
				pStrage.AltFilenameChar1 = AltFilenameChar1Default;
		}

		/// <summary>
		/// A coordinate below 0 or beyond the work area size is moved to 2, so left -50 becomes 2;
		/// a width or height below the minimum is raised to it and never lowered. The tuple is
		/// passed by value, so the caller must store the returned copy.
		/// </summary>
		public static (double left, double top, double width, double height) ValidateWindowRectangle((double left, double top, double width, double height) windowRect, Size minimum)
		{
			//位置
			if (windowRect.left < 0 || windowRect.left > SystemParameters.WorkArea.Width)
			{
				windowRect.left = 2d;
			}
			if (windowRect.top < 0 || windowRect.top > SystemParameters.WorkArea.Height)
			{
				windowRect.top = 2d;
			}
			//サイズ
			if (windowRect.width < minimum.Width)
			{
				windowRect.width = minimum.Width;
			}
			if (windowRect.height < minimum.Height)
			{
				windowRect.height = minimum.Height;
			}

			return windowRect;
		}

		/// <summary>
		/// Same position check as ValidateWindowRectangle, without a size.
		/// </summary>
		public static (double left, double top) ValidateWindowLeftTop((double left, double top) windowPos)
		{
			if (windowPos.left < 0 || windowPos.left > SystemParameters.WorkArea.Width)
			{
				windowPos.left = 2d;
			}
			if (windowPos.top < 0 || windowPos.top > SystemParameters.WorkArea.Height)
			{
				windowPos.top = 2d;
			}

			return windowPos;
		}

		public static List<string> ValidateList(List<string> list)
		{
			// A single null or empty entry discards the whole list rather than only that entry.
			if(list == null) { return new List<string>(); }

			if(list.Any(text => string.IsNullOrEmpty(text)))
			{
				return new List<string>();
			}

			if(list.Count == 0)
			{
				return list;
			}

			//重複している場合は1つだけにする
			list = list.Distinct().ToList();

			return list;
		}
		#endregion メソド
	}
}
