/*
 * Loads and shows the metadata of one music file in a window whose position and size are kept in
 * ParamService.pStrage. ShowEx is the entry point: it fills the path box, sets the ID3v2 write
 * version for .mp3 files, brings the window up, and then fills the property box from
 * FFmpegService. It then reads the file with TagLib and fills the tag boxes through the
 * TagLibService helpers. Window_Loaded restores the saved rectangle but forces a fixed height, and
 * Window_Closing saves the rectangle back after returning the window to its normal state. If
 * reading the tags throws, the boxes are cleared, a message is shown and the window closes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using TagLib;
using TagLib.Id3v2;
using File = TagLib.File;
using Tag = TagLib.Id3v2.Tag;

namespace PLMusicFileCollecter
{
    /// <summary>
    /// メタデータ編集画面クラス
    /// </summary>
    public partial class MetadataWindow : Window
    {
        #region---------- 定数 ----------

        /// <summary>
        /// Applied on every load in place of the stored height, so only the position and width come
        /// from the saved rectangle.
        /// </summary>
        private const int MetadataFixedHeight = 370;

        #endregion

        #region---------- コンストラクタ ----------

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MetadataWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region---------- イベント ----------

        /// <summary>
        /// 読み込み完了時
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 位置とサイズ
            var (x, y, width, height) = ParamService.pStrage.MetadataWindowRect;
            Left = x;
            Top = y;
            Width = width;
            // This is overwritten just below by MetadataFixedHeight, so a stored height never
            // takes effect.
            Height = height;

            // 可変対象のサイズは固定値
            Height = MetadataFixedHeight;
        }

        /// <summary>
        /// 閉じる直前
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // ウィンドウ状態を変更
            if (WindowState == WindowState.Minimized || WindowState == WindowState.Maximized)
            {
                // Switching back to Normal first means the rectangle saved below comes from the
                // normal-state window rather than a minimized or maximized one.
                WindowState = WindowState.Normal;
            }

            // 位置とサイズを記憶
            ParamService.pStrage.MetadataWindowRect = (Left, Top, Width, Height);
        }

        #endregion

        #region---------- 拡張メソッド ----------

        /// <summary>
        /// 表示(追加引数あり)
        /// </summary>
        public void ShowEx(string filePath)
        {
            TextBoxMusicFilePath.Text = filePath;

            // mp3ファイルであれば、ID3v2.3.0で書き出す
            var extension = System.IO.Path.GetExtension(filePath).ToLower();
            // The extension was lowercased, so ".MP3" matches too, and the same value is passed to
            // the TagLibService helpers below.
            if (extension == ".mp3")
            {
                // These are static TagLib settings, so they stay in effect for later tag writes of
                // any file in the process, not only this one.
                TagLib.Id3v2.Tag.DefaultVersion = 3;
                TagLib.Id3v2.Tag.ForceDefaultVersion = true;
            }

            // 表示
            if (IsVisible == false || IsVisible && WindowState != WindowState.Normal)
            {
                // A hidden, minimized or maximized window goes through Show, while a visible
                // normal window only receives focus.
                Show();
            }
            else
            {
                Focus();
            }

            // 音楽ファイルのプロパティ
            var profileText = FFmpegService.GetProfileText(filePath);
            TextBoxMusicFileProperty.Text = FFmpegService.GetAudioInfo(profileText);

            // 音楽ファイルのメタデータ
            try
            {
                // The using block disposes the TagLib file before any exception reaches the catch
                // below.
                using (var tagFile = File.Create(filePath))
                {
                    TextBoxTitle.Text = TagLibService.ValidateString(tagFile.Tag.Title);
                    TextBoxAlbum.Text = TagLibService.ValidateString(tagFile.Tag.Album);
                    // Multi-value tags are cleaned by TrimPluralTag and shown comma-separated; for
                    // example, performers A and B give "A, B".
                    TextBoxArtist.Text = string.Join(", ",TagLibService.TrimPluralTag(tagFile.Tag.Performers));
                    TextBoxAlbumArtist.Text = string.Join(", ",TagLibService.TrimPluralTag(tagFile.Tag.AlbumArtists));
                    TextBoxComposer.Text = string.Join(", ",TagLibService.TrimPluralTag(tagFile.Tag.Composers));
                    // Joining a one-element array yields just the comment, and string.Join renders
                    // a null element as empty.
                    TextBoxComment.Text = string.Join(", ",new[]{TagLibService.GetComment(tagFile, extension)});
                    // Genres are joined with ';' and shown with ','; "Rock;Pop" becomes
                    // "Rock,Pop". JoinedGenres is null when there is no genre.
                    TextBoxGenre.Text = (tagFile.Tag.JoinedGenres ?? string.Empty).Replace(';', ',');
                    var year = TagLibService.GetYear(tagFile, extension);
                    // A year of 0 means no year and shows an empty box, the same rule ValidateNum
                    // applies to the track and disc numbers.
                    TextBoxYear.Text = year == 0 ? string.Empty : year.ToString();
                    TextBoxTrackNumber.Text = ValidateNum(tagFile.Tag.Track);
                    // true selects the track total here; the call below passes false for the disc
                    // total.
                    var trackTotal = TagLibService.GetTotal(true, tagFile, extension);
                    TextBoxTrackTotal.Text = trackTotal == 0 ? string.Empty : trackTotal.ToString();
                    TextBoxDiscNumber.Text = ValidateNum(tagFile.Tag.Disc);
                    var discTotal = TagLibService.GetTotal(false, tagFile, extension);
                    TextBoxDiscTotal.Text = discTotal == 0 ? string.Empty : discTotal.ToString();
                }
            }
            catch (Exception)
            {
                // Clears the boxes filled before the failure, along with any left from a file
                // shown earlier.
                ClearMetaData();
                CustomMsgBox.Show(this, "メタデータが取得できませんでした", Setting.AppName);
                Close();
            }
        }

        /// <summary>
        /// 0は表示しない
        /// </summary>
        private string ValidateNum(uint value)
        {
            // In TagLib, 0 means the number is unset, so it yields an empty string; for example, 7
            // gives "7" and 0 gives "".
            return value > 0 ? value.ToString() : string.Empty;
        }

        /// <summary>
        /// メタデータを空にする
        /// </summary>
        private void ClearMetaData()
        {
            TextBoxTitle.Text = string.Empty;
            TextBoxAlbum.Text = string.Empty;
            TextBoxArtist.Text = string.Empty;
            TextBoxAlbumArtist.Text = string.Empty;
            TextBoxComposer.Text = string.Empty;
            TextBoxComment.Text = string.Empty;
            TextBoxGenre.Text = string.Empty;
            TextBoxYear.Text = string.Empty;
            TextBoxTrackNumber.Text = string.Empty;
            TextBoxTrackTotal.Text = string.Empty;
            TextBoxDiscNumber.Text = string.Empty;
            TextBoxDiscTotal.Text = string.Empty;
        }
        #endregion
    }
}
