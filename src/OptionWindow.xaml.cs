/*
 * Dialog that edits the conversion and file-naming options held in ParamService.pStrage. The
 * constructor fixes input limits, Window_Loaded fills the controls from the stored settings and
 * only then attaches the change handlers that keep the hint labels current, and ButtonOK_Click
 * checks the texts and writes the controls back into pStrage. Every way of closing passes through
 * Window_Closing, which stores the window position and turns dialogResultFlag into DialogResult,
 * so the caller sees true only after a successful OK.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PLMusicFileCollecter
{
	public partial class OptionWindow : Window
	{
		#region 変数フィールド
		/// <summary>
		/// Stays false unless OK succeeded, so closing by the title bar button, Escape or Cancel
		/// all report false.
		/// </summary>
		bool dialogResultFlag = false;
		#endregion

		#region 構築
		public OptionWindow(MainWindow mainWindow)
		{
			InitializeComponent();

			Owner = mainWindow;

			// The replacement character is limited to one character and the metadata substitute
			// text to twenty.
			TextBoxAltFilenameChar.MaxLength = 1;
			TextBoxAltMetadataStr.MaxLength = 20;
			SliderMetadataMaxLength.Minimum = ParamService.MetadataMaxLengthMin;
			SliderMetadataMaxLength.Maximum = ParamService.MetadataMaxLengthMax;
		}
		#endregion 構築

		#region ウィンドウイベント
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			(Left, Top) = ParamService.pStrage.OptionWindowLeftTop;

			// The combo lists the keys of AudioFormatToExtDic, and each key is later looked up in
			// AudioFormatToStrDic, so both dictionaries must share the same keys.
			foreach (var item in ParamService.AudioFormatToExtDic.Keys)
			{
				ComboConvertType.Items.Add(item);
				if (item == ParamService.pStrage.MusicConvertFormat)
				{
					ComboConvertType.SelectedItem = item;
				}
			}

			foreach (var item in ParamService.MusicBitrateList)
			{
				// The default bitrate gets a suffix marking it as the default, for example
				// "256k（既定）" for 256; ButtonOK_Click strips these suffixes to read the number
				// back.
				var txt = item == ParamService.MusicBitrateDefault ? item.ToString() + "k（既定）" : item.ToString() + "k";
				ComboBitrate.Items.Add(txt);

				if (item == ParamService.pStrage.MusicBitrate)
				{
					ComboBitrate.SelectedItem = txt;
				}
			}

			CheckBoxExportArtWork.IsChecked = ParamService.pStrage.ExportArtWork;
			CheckBoxIsSameTimeStamp.IsChecked = ParamService.pStrage.IsSameTimeStamp;
			TextBoxAltMetadataStr.Text = ParamService.pStrage.AltMetadataStr;
			SliderMetadataMaxLength.Value = ParamService.pStrage.MetadataMaxLength;
			TextBoxAltFilenameChar.Text = ParamService.pStrage.AltFilenameChar1;

			if (ParamService.pStrage.MusicConvertFormat == ParamService.MusicConvertFormatDefault)
				LabelConvertType.Content = string.Empty;
			else
				LabelConvertType.Content = ParamService.AudioFormatToStrDic[ParamService.pStrage.MusicConvertFormat] + "に一括変換";

			if (ParamService.pStrage.AltMetadataStr == string.Empty)
				LabelAltMetadataStr.Content = "なし";
			else
				LabelAltMetadataStr.Content = string.Empty;

			LabelMetadataMaxLength.Content = ParamService.pStrage.MetadataMaxLength.ToString();

			if (ParamService.pStrage.AltFilenameChar1 == string.Empty)
				LabelAltFilenameChar.Content = "なし";
			else
				LabelAltFilenameChar.Content = string.Empty;

			// The bitrate controls apply only to the formats whose display names are MP3 and
			// AAC(m4a); the keys are found by value, which gives "MP3" and "AAC".
			if (ParamService.pStrage.MusicConvertFormat != ParamService.AudioFormatToStrDic.First(f => f.Value == "MP3").Key && ParamService.pStrage.MusicConvertFormat != ParamService.AudioFormatToStrDic.First(f => f.Value == "AAC(m4a)").Key)
			{
				LabelBitrateTitle.Visibility = Visibility.Collapsed;
				ComboBitrate.Visibility = Visibility.Collapsed;
			}

			// Handlers are attached after the initial values are set, so filling the controls does
			// not fire them; that is why the labels above are set directly.
			ComboConvertType.SelectionChanged += (s, ev) =>
			{
				var str = (string)ComboConvertType.SelectedItem;
				LabelConvertType.Content = str == ParamService.MusicConvertFormatDefault ? string.Empty : ParamService.AudioFormatToStrDic[str] + "に一括変換";

				if (str == ParamService.AudioFormatToStrDic.First(f => f.Value == "MP3").Key || str == ParamService.AudioFormatToStrDic.First(f => f.Value == "AAC(m4a)").Key)
				{
					LabelBitrateTitle.Visibility = Visibility.Visible;
					ComboBitrate.Visibility = Visibility.Visible;
				}
				else
				{
					LabelBitrateTitle.Visibility = Visibility.Collapsed;
					ComboBitrate.Visibility = Visibility.Collapsed;
				}
			};

			TextBoxAltFilenameChar.TextChanged += (s, ev) =>
			{
				if (TextBoxAltFilenameChar.Text == string.Empty)
					LabelAltFilenameChar.Content = "なし";
				else
					LabelAltFilenameChar.Content = string.Empty;
			};

			TextBoxAltMetadataStr.TextChanged += (s, ev) =>
			{
				if (TextBoxAltMetadataStr.Text == string.Empty)
					LabelAltMetadataStr.Content = "なし";
				else
					LabelAltMetadataStr.Content = string.Empty;
			};

			SliderMetadataMaxLength.ValueChanged += (s, ev) =>
			{
				// The slider value is truncated to a whole number for display.
				LabelMetadataMaxLength.Content = (int)SliderMetadataMaxLength.Value;
			};

			ButtonMetadataMaxLengthLeft.Click += (s, ev) =>
			{
				// Each button moves the slider by one and stops at the limits taken from
				// ParamService.
				if ((int)SliderMetadataMaxLength.Value > SliderMetadataMaxLength.Minimum)
					SliderMetadataMaxLength.Value -= 1d;
			};

			ButtonMetadataMaxLengthRight.Click += (s, ev) =>
			{
				if ((int)SliderMetadataMaxLength.Value < SliderMetadataMaxLength.Maximum)
					SliderMetadataMaxLength.Value += 1d;
			};
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			ParamService.pStrage.OptionWindowLeftTop = (Left, Top);

			// Setting DialogResult is only valid for a window opened with ShowDialog.
			DialogResult = dialogResultFlag;
		}
		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			// Escape behaves like Cancel.
			if (e.Key == Key.Escape)
			{
				dialogResultFlag = false;
				Close();
				return;
			}

		}
		#endregion ウィンドウイベント

		private void ButtonOK_Click(object sender, RoutedEventArgs e)
		{
			// Both texts are checked before any setting is written, so a dialog that stays open
			// and is then cancelled leaves every setting as it was.
			//その他のメタデータが存在しない場合、使用する文字列
			if (Setting.regexNotForFilename.IsMatch(TextBoxAltMetadataStr.Text))
			{
				// The dialog stays open and focus moves to the rejected box so the text can be
				// corrected.
				CustomMsgBox.Show(this, "\"各メタデータが存在しなかった場合に代用する文字列\"が不正です。", Setting.AppName);
				TextBoxAltMetadataStr.Focus();
				return;
			}

			//使用できない文字をこの文字で置換する
			if (Setting.regexNotForFilename.IsMatch(TextBoxAltFilenameChar.Text))
			{
				CustomMsgBox.Show(this, "\"ファイル名に使用できない文字を置換する文字\"が不正です。", Setting.AppName);
				TextBoxAltFilenameChar.Focus();
				return;
			}

			// The selected format key is stored as is; ValidateParameter accepts only keys of
			// AudioFormatToExtDic.
			ParamService.pStrage.MusicConvertFormat = (string)ComboConvertType.SelectedItem;

			int bitrate;
			if (ComboBitrate.Text.Contains("既定"))
			{
				// The default entry loses its five-character suffix "k（既定）": "256k（既定）" has eight
				// characters, leaving "256"; other entries lose only the trailing "k", so "128k"
				// gives 128.
				bitrate = int.Parse(ComboBitrate.Text.Substring(0, ComboBitrate.Text.Length - 5));
			}
			else
			{
				bitrate = int.Parse(ComboBitrate.Text.Substring(0, ComboBitrate.Text.Length - 1));
			}

			if (ParamService.pStrage.MusicBitrate != bitrate)
			{
				ParamService.pStrage.MusicBitrate = bitrate;
			}

			// IsChecked is nullable, and an indeterminate state counts as unchecked.
			ParamService.pStrage.ExportArtWork = CheckBoxExportArtWork.IsChecked == true;
			ParamService.pStrage.IsSameTimeStamp = CheckBoxIsSameTimeStamp.IsChecked == true;

			if (ParamService.pStrage.AltMetadataStr != TextBoxAltMetadataStr.Text)
			{
				ParamService.pStrage.AltMetadataStr = TextBoxAltMetadataStr.Text;
			}

			if (ParamService.pStrage.MetadataMaxLength != (int)SliderMetadataMaxLength.Value)
			{
				ParamService.pStrage.MetadataMaxLength = (int)SliderMetadataMaxLength.Value;
			}

			if (ParamService.pStrage.AltFilenameChar1 != TextBoxAltFilenameChar.Text)
			{
				ParamService.pStrage.AltFilenameChar1 = TextBoxAltFilenameChar.Text;
			}

			dialogResultFlag = true;
			Close();
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			dialogResultFlag = false;
			Close();
		}
	}
}
