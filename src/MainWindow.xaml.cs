/*
 * Builds and runs the main window of a tool that lists music files from a playlist or a folder,
 * shows the destination path each one would get from a filename definition, and writes them under
 * a destination base folder, with an undo of the last writes. Handlers bracket their work with a
 * UIEventBegin/UIEventEnd pair; the pair flips the shared Setting.UIEventEnable flag, and every
 * other guarded handler returns early until the pair closes. All list rebuilds go through
 * MakeMusicFileListViewPool, which merges overlapping requests through Setting.LatestUpdatePart,
 * runs MusicFileInfoService.MakeMusicFilePreInfos on a worker thread, and then turns the static
 * pre-infos into the bound MusicFileInfos rows. Export and undo hand copied values to
 * ExportService on a worker thread and report back through Progress callbacks, which restore the
 * controls when they receive "Break" or "End". Settings are read from ParamService.pStrage into
 * the controls in the constructor and written back in MainWindow_Closing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using static PLMusicFileCollecter.MusicFileInfoService;
using static PLMusicFileCollecter.ExportService;

namespace PLMusicFileCollecter
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Owns the bound row collection MusicFileInfos; the pre-infos that rows are rebuilt from
        /// are static members of MusicFileInfoService, reached here through the using static
        /// import.
        /// </summary>
        MusicFileInfoService musicFileInfoService = new MusicFileInfoService();

        /// <summary>
        /// Metadata window reused across double-clicks; ShowMetadataLogSub replaces it with a new
        /// one once it has been closed.
        /// </summary>
        private MetadataWindow metadataWindow;
        /// <summary>
        /// Inner TextBox of the editable ComboFilenameDef. It is assigned only in
        /// ComboFilenameDef_Loaded and is null until that event runs.
        /// </summary>
        public TextBox FilenameDefTextBox;
        /// <summary>
        /// ScrollViewer inside MusicFileListView, found in MusicFileListView_Loaded;
        /// MakeMusicFileListViewPool reads its offsets before a partial rebuild.
        /// </summary>
        private ScrollViewer ListViewScrollViewer;
        /// <summary>
        /// Offsets saved before a partial rebuild and applied again by RestoreScrollPosition; a
        /// full rebuild sets both to 0.
        /// </summary>
        private double currentScrollPositionV;
        private double currentScrollPositionH;
        /// <summary>
        /// Status text shown from the start of the window until the first list build reports its
        /// result.
        /// </summary>
        readonly string pleaseWaitStr = "しばらくお待ちください...";
        /// <summary>
        /// Caption of ButtonExec while no export runs; ButtonExec_Click compares the button content
        /// with this text to decide between starting and stopping an export.
        /// </summary>
        readonly string execWriteStr = "ファイル書き出し...";
        /// <summary>
        /// Caption of ButtonExec while an export runs; a click then sets Setting.BreakWriteProcess
        /// instead of starting a second export.
        /// </summary>
        readonly string cancelWriteStr = "書き出し中断";


        // 【MainWindow】コンストラクタ
        public MainWindow()
        {
            // InitializeComponent must run first, because every named control used below is
            // created by it.
            InitializeComponent();

            // Stores this window in the static Setting.mainWindow before any setting is applied.
            Setting.mainWindow = this;

            // パラメータ設定
            ParamService.LoadParameter();
            // Parameters are loaded and then validated before any pStrage value is copied into the
            // controls below.
            ParamService.ValidateParameter();

            // リストビューにデータソース(_musicFileInfos)を格納
            MusicFileListView.DataContext = musicFileInfoService.MusicFileInfos;


            // メインウィンドウ領域
            Left = ParamService.pStrage.MainWindowRect.RectLeft;
            // The stored rectangle is applied as the window's position and size before the window
            // is shown.
            Top = ParamService.pStrage.MainWindowRect.RectTop;
            Width = ParamService.pStrage.MainWindowRect.RectWidth;
            Height = ParamService.pStrage.MainWindowRect.RectHeight;

            // UI操作イベント発生
            Setting.UIEventEnable = false;

            // 転送元種別
            ComboSourceType.Items.Clear();
            // The two items are the exact strings that every comparison in this file tests
            // against, so their text must stay identical. Setting.UIEventEnable was just cleared,
            // so the SelectionChanged handlers raised while items are added and selected here
            // return at once instead of rebuilding the list.
            ComboSourceType.Items.Add("プレイリスト");
            ComboSourceType.Items.Add("フォルダー");
            // Assigning a SelectedItem that is not among the items leaves the combo without a
            // selection, so an unknown stored value simply selects nothing.
            ComboSourceType.SelectedItem = ParamService.pStrage.SourceType;

            // 転送元
            if (ParamService.pStrage.SourceType == "プレイリスト")
            {
                // Only the list for the stored source type is loaded into ComboSource; the other
                // type's list stays in pStrage until ComboSourceType_SelectionChanged swaps it in.
                ComboSource.Items.Clear();
                foreach (string item in ParamService.pStrage.SourcePlaylists)
                {
                    ComboSource.Items.Add(item);
                }
                ComboSource.SelectedItem = ParamService.pStrage.SourcePlaylistsSelectedItem;
            }
            else // ParamService.pStrage.SelectedItem == "フォルダー"
            {
                ComboSource.Items.Clear();
                foreach (string item in ParamService.pStrage.SourceFolders)
                {
                    ComboSource.Items.Add(item);
                }
                ComboSource.SelectedItem = ParamService.pStrage.SourceFoldersSelectedItem;
            }

            // 転送先基本フォルダー
            ComboDestFolderBase.Items.Clear();
            foreach (string item in ParamService.pStrage.DestFolderBases)
            {
                ComboDestFolderBase.Items.Add(item);
            }
            ComboDestFolderBase.SelectedItem = ParamService.pStrage.DestFolderBasesSelectedItem;

            // 転送先に同じファイルがある時
            ComboOverwrite.Items.Clear();
            // The overwrite choices are the keys of ParamService.OverWriteDic, so the selected
            // text can later be looked up in that dictionary to get an OverWrite value.
            foreach (string ow in ParamService.OverWriteDic.Keys)
            {
                this.ComboOverwrite.Items.Add(ow);
            }
            ComboOverwrite.SelectedItem = ParamService.pStrage.OverWriteSelectedItem;

            // ファイル名定義
            ComboFilenameDef.Items.Clear();
            foreach (string item in ParamService.pStrage.FilenameDefs)
            {
                ComboFilenameDef.Items.Add(item);
            }
            ComboFilenameDef.SelectedItem = ParamService.pStrage.FilenameDefsSelectedItem;

            // リストビュー各カラム幅
            IsFileSelectedCol.Width = ParamService.pStrage.IsFileSelectedColWidth;
            IndexCol.Width = ParamService.pStrage.IndexColWidth;
            SourceFolderCol.Width = ParamService.pStrage.SourceFolderColWidth;
            SourceFileCol.Width = ParamService.pStrage.SourceFileColWidth;
            DestFolderCol.Width = ParamService.pStrage.DestFolderColWidth;
            DestFileCol.Width = ParamService.pStrage.DestFileColWidth;
            CommentCol.Width = ParamService.pStrage.CommentColWidth;

            // チェックボックス類
            CheckBoxDisplayAll.IsChecked = ParamService.pStrage.DisplayAllFiles;
            CheckBoxIncludeSubFolder.IsChecked = ParamService.pStrage.IncludeSubFolder;
            // The subfolder checkbox only matters for folder sources, so it is collapsed when the
            // stored type is a playlist.
            if (ParamService.pStrage.SourceType == "フォルダー")
            {
                CheckBoxIncludeSubFolder.Visibility = Visibility.Visible;
            }
            else // ParamService.pParam.SelectedItem == "プレイリスト"
            {
                CheckBoxIncludeSubFolder.Visibility = Visibility.Collapsed;
            }
            // ステータスバー・行数
            StatusBlockMain.Text = pleaseWaitStr;
            // The conversion label stays empty when the stored format equals
            // ParamService.MusicConvertFormatDefault; otherwise it shows the format's text from
            // AudioFormatToStrDic followed by "へ変換".
            StatusBlockConvert.Text = ParamService.pStrage.MusicConvertFormat == ParamService.MusicConvertFormatDefault ? string.Empty : ParamService.AudioFormatToStrDic[ParamService.pStrage.MusicConvertFormat] + "へ変換";
            // The row count stays empty until the first build in MainWindow_Loaded reports through
            // ShowErrorAndCount.
            StatusBlockRowCount.Text = string.Empty;

            // UI操作イベント終了
            Setting.UIEventEnable = true;
        }


        // 【MainWindow】ロード開始時
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // 使い方HTMLファイルが残っていれば削除
            if (File.Exists(Setting.UsageHtmlPath))
            {
                // A usage HTML file found at Setting.UsageHtmlPath is removed before anything else
                // runs.
                File.Delete(Setting.UsageHtmlPath);
            }


            // While Setting.Loading is true, MakeMusicFileListViewPool reads the filename
            // definition from ComboFilenameDef.Text instead of FilenameDefTextBox, which is
            // assigned only when the combo's Loaded event has run.
            Setting.Loading = true; // 更新判定をしない

            // 音楽ファイルリストビューのメタデータを初期化して、すべて作成する
            await MakeMusicFileListViewPool(MakeListView.All);

            // Loading ends once the first full build has returned, so later builds take the
            // definition from FilenameDefTextBox.
            Setting.Loading = false;

            // これ以降、更新判定をする

        }


        // 【MainWindow】終了開始時
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // UI操作イベント発生を確認する (作成途中で終了しないため)
            if (!Setting.UIEventEnable)
            {
                // Closing is refused while any operation holds UIEventEnable false; the window
                // stays open until that operation calls its UIEventEnd variant.
                e.Cancel = true;
                return;
            }

            // 音楽ファイルリストビュー作成中は、メインウィンドウを終了しない
            if (Setting.makingPreInfos)
            {
                // Closing is also refused while pre-infos are being built, because the build still
                // has to write rows and status text when its worker returns.
                e.Cancel = true;
                return;
            }

            // ファイル名定義をコンボボックスのドロップリストに追加
            if (Setting.IsValidDefinition)
            {
                // A definition marked valid is put into the drop list before the combo items are
                // saved further down.
                MyLib.AddComboBoxItem(this.ComboFilenameDef, this.FilenameDefTextBox.Text, Setting.ComboBoxDropListMaxCount);
            }


            // 文字列検索ウィンドウを閉じる
            this.CloseMetadataWindow();

            // 使い方ウィンドウを閉じる
            if (Setting.usageWindow != null)
            {
                // The usage window is closed together with the main window.
                Setting.usageWindow.Close();
            }


            // メインウィンドウが最大化・最小化ならば、ノーマルにする
            if (WindowState == WindowState.Minimized || WindowState == WindowState.Maximized)
            {
                // The window is returned to normal first, so that the Left, Top, Width and Height
                // saved below are taken from the normal window rather than from the minimized or
                // maximized one.
                WindowState = WindowState.Normal;
            }


            // パラメータ設定
            // メインウィンドウ領域
            ParamService.pStrage.MainWindowRect = (Left, Top, Width, Height);

            // 転送元種別
            ParamService.pStrage.SourceType = (string)ComboSourceType.SelectedItem;

            // 転送元
            if ((string)ComboSourceType.SelectedItem == "プレイリスト")
            {
                // Only the list for the current source type is written here; the other type's list
                // is whatever pStrage already holds, which ComboSourceType_SelectionChanged
                // updates each time the type changes.
                ParamService.pStrage.SourcePlaylists.Clear();
                foreach (string item in ComboSource.Items)
                {
                    ParamService.pStrage.SourcePlaylists.Add(item);
                }
                // An empty selection is stored as null rather than as text.
                ParamService.pStrage.SourcePlaylistsSelectedItem = ComboSource.SelectedItem == null ? null : ComboSource.SelectedItem.ToString();
            }
            else // ComboSourceType.SelectedItem == "フォルダー"
            {
                ParamService.pStrage.SourceFolders.Clear();
                foreach (string item in this.ComboSource.Items)
                {
                    ParamService.pStrage.SourceFolders.Add(item);
                }
                ParamService.pStrage.SourceFoldersSelectedItem = this.ComboSource.SelectedItem == null ? null : this.ComboSource.SelectedItem.ToString();
            }

            // 転送先基本フォルダー
            ParamService.pStrage.DestFolderBases.Clear();
            foreach (string item in this.ComboDestFolderBase.Items)
            {
                ParamService.pStrage.DestFolderBases.Add(item);
            }
            ParamService.pStrage.DestFolderBasesSelectedItem = ComboDestFolderBase.SelectedItem == null ? null : ComboDestFolderBase.SelectedItem.ToString();

            // 転送先に同じファイルがある時
            ParamService.pStrage.OverWriteSelectedItem = this.ComboOverwrite.SelectedItem == null ? null : ComboOverwrite.SelectedItem.ToString();

            // ファイル名定義
            if (DefinitionService.CheckDefinition(FilenameDefTextBox.Text))
            {
                // The current TextBox text is checked with DefinitionService.CheckDefinition and
                // added if it passes, and then all combo items replace the stored definition list.
                MyLib.AddComboBoxItem(ComboFilenameDef, FilenameDefTextBox.Text, Setting.ComboBoxDropListMaxCount);
            }
            ParamService.pStrage.FilenameDefs.Clear();
            foreach (var item in ComboFilenameDef.Items)
            {
                ParamService.pStrage.FilenameDefs.Add(item.ToString());
            }
            ParamService.pStrage.FilenameDefsSelectedItem = ComboFilenameDef.SelectedItem == null ? null : ComboFilenameDef.SelectedItem.ToString();

            // リストビュー各カラム幅
            ParamService.pStrage.IsFileSelectedColWidth = IsFileSelectedCol.ActualWidth;
            ParamService.pStrage.IndexColWidth = IndexCol.Width;
            ParamService.pStrage.SourceFolderColWidth = SourceFolderCol.ActualWidth;
            ParamService.pStrage.SourceFileColWidth = SourceFileCol.ActualWidth;
            ParamService.pStrage.DestFolderColWidth = DestFolderCol.ActualWidth;
            ParamService.pStrage.DestFileColWidth = DestFileCol.ActualWidth;
            ParamService.pStrage.CommentColWidth = CommentCol.ActualWidth;

            // チェックボックス類
            ParamService.pStrage.DisplayAllFiles = CheckBoxDisplayAll.IsChecked == true;
            // IsChecked is a nullable bool, so comparing it with true stores false for both false
            // and null.
            ParamService.pStrage.IncludeSubFolder = CheckBoxIncludeSubFolder.IsChecked == true;

            // パラメータ保存
            ParamService.SaveParameter();
        }


        // 【MainWindow】キーダウン
        private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // [Esc]
            if (e.Key == Key.Escape)
            {
                // 元に戻す開始
                if (Setting.RunningUndo)
                {
                    // Esc only raises break flags; nothing is stopped here directly, and the
                    // status text shows that a stop was requested.
                    Setting.BreakUndoProcess = true;
                    StatusBlockMain.Text = "中断しています...";
                }

                // 音楽ファイルリストビューのメタデータ作成中ならば ((Setting.LatestUpdate == MakeListView.All)ならば、常にキャンセル可能)
                if (Setting.makingPreInfos && Setting.CurrentUpdatePart == MakeListView.All)
                {
                    // A list build can be broken only while the pass now running is a full build,
                    // that is while CurrentUpdatePart is All; partial passes are left to finish.
                    MusicFileInfoService.BreakMakingMusicFile = true;
                    StatusBlockMain.Text = "中断しています...";
                }
            }
        }


        // メニュー「ファイル」がサブメニュー表示
        private void MenuFile_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // Each top menu refreshes the enabled state of its items every time it opens, so the
            // state reflects the moment of opening.
            SetSubMenuAbility(MenuFile);
        }
        // メニュー「編集」がサブメニュー表示
        private void MenuEdit_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            SetSubMenuAbility(MenuEdit);
        }
        // メニュー「ツール」がサブメニュー表示
        private void MenuTool_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            SetSubMenuAbility(MenuTool);
        }
        // サブメニュー「活性・非活性」
        private void SetSubMenuAbility(MenuItem menu)
        {
            // While an operation holds UIEventEnable false, every item of the menu is disabled.
            if (!Setting.UIEventEnable)
            {
                foreach (object item in menu.Items)
                {
                    // Separators are not MenuItems, so they are skipped before the cast to
                    // MenuItem.
                    if (item is Separator)
                    {
                        continue;
                    }

                    ((MenuItem)item).IsEnabled = false;
                }
            }
            else
            {
                foreach (object item in menu.Items)
                {
                    if (item is Separator)
                    {
                        continue;
                    }

                    // 書き出しを元に戻す は、書き出し履歴があれば活性
                    if (item == MenuUndoFileWrite)
                    {
                        // Undo of file writes is enabled only while ExportService.ExportHistory
                        // has at least one entry; every other item is enabled.
                        if (ExportService.ExportHistory.Count == 0)
                        {
                            MenuUndoFileWrite.IsEnabled = false;
                        }
                        else
                        {
                            MenuUndoFileWrite.IsEnabled = true;
                        }
                    }
                    else
                    {
                        ((MenuItem)item).IsEnabled = true;
                    }
                }
            }
        }


        // UI操作イベントの始点
        // 文字列検索ウィンドウ・オプションウィンドウからメタデータ更新を除く
        private void UIEventBegin(object control)
        {
            // Clearing UIEventEnable makes every guarded handler in this file return early, which
            // also blocks re-entry from SelectionChanged events raised by the handler's own
            // changes to the combos. Clicks from the list view or one of its rows keep the
            // metadata window open, so a double-click can update it. ComboFilenameDef and the list
            // view are not disabled here, so the filename definition can still be edited.
            Setting.UIEventEnable = false;

            // ListViewまたはその行は除外する
            if (!(control is ListView || control is ListViewItem))
            {
                // 文字列検索ウィンドウを閉じる
                CloseMetadataWindow();
            }



            // メニュー
            MenuFile.IsEnabled = false;
            MenuEdit.IsEnabled = false;
            MenuTool.IsEnabled = false;

            // 2行目
            ComboSourceType.IsEnabled = false;
            ComboSource.IsEnabled = false;
            ButtonSourcePick.IsEnabled = false;
            ComboDestFolderBase.IsEnabled = false;
            ButtonDestFolderBasePick.IsEnabled = false;
            ComboOverwrite.IsEnabled = false;

            // 3行目 上下移動ボタン
            ButtonUp.IsEnabled = false;
            ButtonDown.IsEnabled = false;

            // 3行目 コンテキストメニューチェックボックス類
            PanelCheck.IsEnabled = false;

            // 3行目 右端ボタン
            ButtonOption.IsEnabled = false;
            ButtonReMake.IsEnabled = false;
            ButtonExec.IsEnabled = false;
        }


        // UI操作イベントの止点
        // 文字列検索ウィンドウ・オプションウィンドウからメタデータ更新を除く
        private void UIEventEnd()
        {
            // メニュー
            MenuFile.IsEnabled = true;
            // Re-enables exactly the controls UIEventBegin disabled, and sets UIEventEnable back
            // only at the end, so guarded handlers stay blocked until every control is back.
            MenuEdit.IsEnabled = true;
            MenuTool.IsEnabled = true;

            // 2行目
            ComboSourceType.IsEnabled = true;
            ComboSource.IsEnabled = true;
            ButtonSourcePick.IsEnabled = true;
            ComboDestFolderBase.IsEnabled = true;
            ButtonDestFolderBasePick.IsEnabled = true;
            ComboOverwrite.IsEnabled = true;

            // 3行目 上下移動ボタン
            ButtonUp.IsEnabled = true;
            ButtonDown.IsEnabled = true;

            // 3行目 コンテキストメニューチェックボックス類
            PanelCheck.IsEnabled = true;

            // 3行目 右端ボタン
            ButtonOption.IsEnabled = true;
            ButtonReMake.IsEnabled = true;
            ButtonExec.IsEnabled = true;

            Setting.UIEventEnable = true;
        }


        // UI操作イベントの始点(特別)
        private void UIEventBeginEx()
        {
            // Same as UIEventBegin, except that it always closes the metadata window, also
            // disables ComboFilenameDef, and leaves ButtonExec enabled.
            Setting.UIEventEnable = false;


            // 文字列検索ウィンドウを閉じる
            CloseMetadataWindow();



            // メニュー
            MenuFile.IsEnabled = false;
            MenuEdit.IsEnabled = false;
            MenuTool.IsEnabled = false;

            // 2行目
            ComboSourceType.IsEnabled = false;
            ComboSource.IsEnabled = false;
            ButtonSourcePick.IsEnabled = false;
            ComboDestFolderBase.IsEnabled = false;
            ButtonDestFolderBasePick.IsEnabled = false;
            ComboOverwrite.IsEnabled = false;

            // 3行目 ファイル名定義
            ComboFilenameDef.IsEnabled = false;

            // 3行目 上下移動ボタン
            ButtonUp.IsEnabled = false;
            ButtonDown.IsEnabled = false;

            // 3行目 コンテキストメニューチェックボックス類
            PanelCheck.IsEnabled = false;

            // 3行目 右端ボタン
            ButtonOption.IsEnabled = false;
            ButtonReMake.IsEnabled = false;
            // ButtonExec stays enabled because during an export its caption is cancelWriteStr, and
            // clicking it then requests a stop.
            ButtonExec.IsEnabled = true;
        }


        // UI操作イベントの止点(特別)
        private void UIEventEndEx()
        {
            // メニュー
            MenuFile.IsEnabled = true;
            // Counterpart of UIEventBeginEx; it also re-enables ComboFilenameDef and sets
            // UIEventEnable last.
            MenuEdit.IsEnabled = true;
            MenuTool.IsEnabled = true;

            // 2行目
            ComboSourceType.IsEnabled = true;
            ComboSource.IsEnabled = true;
            ButtonSourcePick.IsEnabled = true;
            ComboDestFolderBase.IsEnabled = true;
            ButtonDestFolderBasePick.IsEnabled = true;
            ComboOverwrite.IsEnabled = true;

            // 3行目 ファイル名定義
            ComboFilenameDef.IsEnabled = true;

            // 3行目 上下移動ボタン
            ButtonUp.IsEnabled = true;
            ButtonDown.IsEnabled = true;

            // 3行目 コンテキストメニューチェックボックス類
            PanelCheck.IsEnabled = true;

            // 3行目 右端ボタン
            ButtonOption.IsEnabled = true;
            ButtonReMake.IsEnabled = true;
            ButtonExec.IsEnabled = true;

            Setting.UIEventEnable = true;
        }

        // UI操作イベントの始点(特別)
        internal void UIEventBeginExSp()
        {
            // Like UIEventBeginEx, but it also disables MusicFileListView and ButtonExec and does
            // not close the metadata window; being internal, it can be called from other classes
            // of the assembly.
            Setting.UIEventEnable = false;



            // メニュー
            MenuFile.IsEnabled = false;
            MenuEdit.IsEnabled = false;
            MenuTool.IsEnabled = false;

            // 2行目
            ComboSourceType.IsEnabled = false;
            ComboSource.IsEnabled = false;
            ButtonSourcePick.IsEnabled = false;
            ComboDestFolderBase.IsEnabled = false;
            ButtonDestFolderBasePick.IsEnabled = false;
            ComboOverwrite.IsEnabled = false;

            // 3行目 ファイル名定義
            ComboFilenameDef.IsEnabled = false;
            MusicFileListView.IsEnabled = false; // ソート実行中 要素がない場合などのため

            // 3行目 上下移動ボタン
            ButtonUp.IsEnabled = false;
            ButtonDown.IsEnabled = false;

            // 3行目 コンテキストメニューチェックボックス類
            PanelCheck.IsEnabled = false;

            // 3行目 右端ボタン
            ButtonOption.IsEnabled = false;
            ButtonReMake.IsEnabled = false;
            ButtonExec.IsEnabled = false;
        }

        // UI操作イベントの止点(特別)
        internal void UIEventEndExSp()
        {
            // メニュー
            MenuFile.IsEnabled = true;
            // Counterpart of UIEventBeginExSp; it also re-enables the list view and sets
            // UIEventEnable last.
            MenuEdit.IsEnabled = true;
            MenuTool.IsEnabled = true;

            // 2行目
            ComboSourceType.IsEnabled = true;
            ComboSource.IsEnabled = true;
            ButtonSourcePick.IsEnabled = true;
            ComboDestFolderBase.IsEnabled = true;
            ButtonDestFolderBasePick.IsEnabled = true;
            ComboOverwrite.IsEnabled = true;

            // 3行目 ファイル名定義
            ComboFilenameDef.IsEnabled = true;
            MusicFileListView.IsEnabled = true;

            // 3行目 上下移動ボタン
            ButtonUp.IsEnabled = true;
            ButtonDown.IsEnabled = true;

            // 3行目 コンテキストメニューチェックボックス類
            PanelCheck.IsEnabled = true;

            // 3行目 右端ボタン
            ButtonOption.IsEnabled = true;
            ButtonReMake.IsEnabled = true;
            ButtonExec.IsEnabled = true;

            Setting.UIEventEnable = true;
        }


        // メニュー「ファイル書き出し」クリック【書き出しを実行】
        private async void MenuExport_Click(object sender, RoutedEventArgs e)
        {
            // The menu item and ButtonExec_Click both start exports through ExecExport.
            await ExecExport();
        }
        // メニュー「終了」クリック
        private void MenuExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Validates the source, the destination base and the definition, refreshes the destination
        /// part of the list, asks for confirmation with the row count, and then exports a copied
        /// snapshot on a worker thread. The controls come back in the progress callback when it
        /// receives "Break" or "End", not at the end of this method.
        /// </summary>
        private async Task ExecExport()
        {
            // 音楽ファイルリストビューのメタデータ作成中ならば、何もしない
            if (Setting.makingPreInfos)
            {
                return;
            }

            // UI操作イベントが発生可能でなければ、何もしない
            if (!Setting.UIEventEnable)
            {
                return;
            }


            // From here on every early return must call UIEventEndEx; otherwise the controls stay
            // disabled and UIEventEnable stays false.
            UIEventBeginEx();


            // 転送元フォルダーが空/不正だった場合
            string error = ExistsSource((string)ComboSourceType.SelectedItem == "プレイリスト", ComboSource.Text);
            // ExistsSource and ExistsDestFolderBase return string.Empty on success and a message
            // otherwise, so any non-empty result stops the export.
            if (error != string.Empty)
            {
                _ = CustomMsgBox.Show(this, error, Setting.AppName);
                UIEventEndEx();
                return;
            }
            // 転送先基本フォルダーが空/不正だった場合
            error = ExistsDestFolderBase(ComboDestFolderBase.Text);
            if (error != string.Empty)
            {
                _ = CustomMsgBox.Show(this, error, Setting.AppName);
                UIEventEndEx();
                return;
            }
            // ファイル名定義が不正だった場合 ("*/" などが含まれているため)
            if (!Setting.IsValidDefinition)
            {
                // Setting.IsValidDefinition is read here as it stands; the definition is not
                // checked again.
                _ = CustomMsgBox.Show(this, "ファイル名定義が不正です。", Setting.AppName);
                UIEventEndEx();
                return;
            }

            // ファイル名定義をコンボボックスのドロップリストに追加
            MyLib.AddComboBoxItem(ComboFilenameDef, FilenameDefTextBox.Text, Setting.ComboBoxDropListMaxCount);

            // リストビューが未作成ならば、作成する (リストビューの更新が済むまで待つ)
            await MakeMusicFileListViewPool(MakeListView.DestPartDefinition);

            // すべての行が書き出し対象の件数取得
            var enumEx = musicFileInfoService.MusicFileInfos.Where(info => info.IsFileChecked && info.IsRowValid);
            // The rebuild awaited just above refreshes destination paths and validity before
            // counting. Only rows both checked and valid count: for example 10 rows with 8
            // checked, 1 of them invalid, give 7.
            int count = enumEx.Count();
            if (count == 0)
            {
                _ = CustomMsgBox.Show(this, "書き出すファイルがありません", Setting.AppName);
                StatusBlockMain.Text = string.Empty;
                UIEventEndEx();
                return;
            }

            MessageBoxResult result;
            // The selected overwrite text is mapped through OverWriteDic; only OverWrite.Yes adds
            // the warning that overwritten files cannot be restored. Both boxes make Cancel the
            // default button.
            if (ParamService.OverWriteDic[(string)ComboOverwrite.SelectedItem] == OverWrite.Yes)
            {
                result = CustomMsgBox.Show(this, $"ファイル書き出しを実行します。\n※上書きしたファイルは後で元に戻せません。\n\n書き出し数: {count}\n\nよろしいですか。", Setting.AppName, MessageBoxButton.OKCancel, MessageBoxImage.None, MessageBoxResult.Cancel);
            }
            else
            {
                result = CustomMsgBox.Show(this, $"ファイル書き出しを実行します。\n\n書き出し数: {count}\n\nよろしいですか。", Setting.AppName, MessageBoxButton.OKCancel, MessageBoxImage.None, MessageBoxResult.Cancel);
            }
            if (result == MessageBoxResult.Cancel)
            {
                StatusBlockMain.Text = string.Empty;
                UIEventEndEx();
                return;
            }

            // 作成結果メッセージを空にする
            foreach (MusicFileInfo info in musicFileInfoService.MusicFileInfos)
            {
                // Every row comment is cleared first, so after the export each comment comes only
                // from this run's reports.
                info.Comment = string.Empty;
            }

            // 書き出し中...で実行を中断できる
            ButtonExec.Content = cancelWriteStr;
            // The caption change turns the next ButtonExec click into a stop request, and the
            // break flag is reset so a stop requested in an earlier run does not end this one.
            Setting.BreakWriteProcess = false;

            // 単一項目書き出し進捗状況通知
            IProgress<(int RowIndex, string RowMessage, string Status)> progress = new Progress<(int RowIndex, string RowMessage, string Status)>(tupleResult =>
            {
                // A Progress created here on the UI thread posts each report back to that thread,
                // so the callback may touch controls and the bound rows. A negative RowIndex means
                // the report carries no row comment; otherwise RowIndex is used directly as a
                // position in MusicFileInfos.
                if (tupleResult.RowIndex >= 0) // 単一項目移動作成結果コメント
                {
                    musicFileInfoService.MusicFileInfos[tupleResult.RowIndex].Comment = tupleResult.RowMessage;
                }

                // An empty Status means a row-only report. "Break" and "End" are final reports:
                // they restore the caption, clear the status and call UIEventEndEx, which is where
                // the controls come back after an export. Any other text is shown in the status
                // bar.
                if (tupleResult.Status.Length > 0)
                {
                    if (tupleResult.Status == "Break")
                    {
                        // メインウィンドウがアクティブになる
                        WindowState = WindowState.Normal;

                        // The caption goes back to execWriteStr, so the next click starts a new
                        // export.
                        ButtonExec.Content = execWriteStr;
                        StatusBlockMain.Text = string.Empty;
                        _ = CustomMsgBox.Show(this, "ファイル書き出しを中断しました", Setting.AppName, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);

                        UIEventEndEx();
                    }
                    else if (tupleResult.Status == "End")
                    {
                        WindowState = WindowState.Normal;

                        ButtonExec.Content = execWriteStr;
                        StatusBlockMain.Text = string.Empty;
                        _ = CustomMsgBox.Show(this, "ファイル書き出しを終了しました", Setting.AppName);

                        UIEventEndEx();
                    }
                    else // ステータスバーにメッセージを表示する
                    {
                        StatusBlockMain.Text = tupleResult.Status;
                    }
                }
            });


            // The worker is handed value tuples copied from the rows in row order instead of the
            // bound rows themselves.
            var MusicFileInfosSlim = new List<(bool IsFileChecked, string SourceFolder, string SourceFile, string SourceFileExt, string DestFolder, string DestFile, bool IsRowValid)>();
            foreach (MusicFileInfo item in musicFileInfoService.MusicFileInfos)
            {
                MusicFileInfosSlim.Add((item.IsFileChecked, item.SourceFolder, item.SourceFile, item.SourceFileExt, item.DestFolder, item.DestFile, item.IsRowValid));
            }

            // The base folder is taken from the combo text on the UI thread before the worker
            // starts.
            string destFolderBase = string.Copy(this.ComboDestFolderBase.Text);
            // This await ends when ExportMusicFile returns; the controls are restored by the
            // callback, not here.
            await Task.Run(() =>
            {
                ExportService.ExportMusicFile(MusicFileInfosSlim, destFolderBase, progress);
            });
        }


        // メニュー「ファイル書き出しを元に戻す」
        private async void MenuUndoFileWrite_Click(object sender, RoutedEventArgs e)
        {
            await UndoFileWrite();
        }
        // ファイル書き出しを元に戻す
        private async Task UndoFileWrite()
        {
            // 音楽ファイルリストビューのメタデータ作成中ならば、何もしない
            if (Setting.makingPreInfos)
            {
                return;
            }

            // UI操作イベントが発生可能でなければ、何もしない
            if (!Setting.UIEventEnable)
            {
                return;
            }


            // Same pattern as ExecExport: every early return below must call UIEventEndEx.
            UIEventBeginEx();


            // 元に戻す履歴が存在しない場合
            if (ExportService.ExportHistory.Count == 0)
            {
                // With no export history there is nothing to undo.
                _ = CustomMsgBox.Show(this, "書き出しを元に戻すファイルがありません。", Setting.AppName);
                UIEventEndEx();
                return;
            }

            MessageBoxResult result = CustomMsgBox.Show(this, "ファイル書き出しを元に戻します（上書きしたファイルは元に戻りません）。\n\nよろしいですか？", Setting.AppName, MessageBoxButton.OKCancel, MessageBoxImage.None, MessageBoxResult.Cancel);
            // Any result other than OK, including closing the box, ends the undo before it starts.
            if (result != MessageBoxResult.OK)
            {
                UIEventEndEx();
                return;
            }


            // 作成結果メッセージを空にする
            StatusBlockMain.Text = string.Empty;
            foreach (MusicFileInfo item in musicFileInfoService.MusicFileInfos)
            {
                item.Comment = string.Empty;
            }

            // 元に戻す処理を中断できる
            Setting.BreakUndoProcess = false;

            // 単一項目書き出し進捗状況通知
            IProgress<string> progress = new Progress<string>(statusText =>
            {
                // "Break" and "End" show a modal LogWindow whose text adds a pointer to the log
                // when ExportService.UndoErrorLog is not empty, and then call UIEventEndEx; any
                // other report is shown in the status bar.
                if (statusText == "Break")
                {
                    // メインウィンドウがアクティブになる
                    WindowState = WindowState.Normal;

                    StatusBlockMain.Text = string.Empty;
                    if (ExportService.UndoErrorLog.Length == 0)
                    {
                        _ = new LogWindow(this, "元に戻す処理を中断しました").ShowDialog();
                    }
                    else
                    {
                        _ = new LogWindow(this, "元に戻す処理を中断しました。\n以下にログを表示します").ShowDialog();
                    }
                    UIEventEndEx();
                }
                else if (statusText == "End")
                {
                    WindowState = WindowState.Normal;

                    StatusBlockMain.Text = string.Empty;
                    if (ExportService.UndoErrorLog.Length == 0)
                    {
                        _ = new LogWindow(this, "元に戻す処理を終了しました").ShowDialog();
                    }
                    else
                    {
                        _ = new LogWindow(this, "元に戻す処理を終了しました。\n以下にログを表示します").ShowDialog();
                    }
                    UIEventEndEx();
                }
                else // ステータスバーにメッセージを表示する
                {
                    StatusBlockMain.Text = statusText;
                }
            });

            // The undo works on the base folder text, as the export does.
            string destFolderBaseText = string.Copy(ComboDestFolderBase.Text);
            // ButtonExec keeps its caption during undo, so Esc in MainWindow_PreviewKeyDown is the
            // way to stop it.
            await Task.Run(() =>
            {
                ExportService.UndoFileWrite(destFolderBaseText, progress);
            });
        }


        // メニュー「オプション」クリック
        private async void MenuOption_Click(object sender, RoutedEventArgs e)
        {
            // UI操作イベントが発生可能でなければ、何もしない
            if (!Setting.UIEventEnable)
            {
                return;
            }

            UIEventBegin(sender);

            await ShowOption(this);

            UIEventEnd();
        }


        // メニュー「使い方」クリック
        private void MenuUsage_Click(object sender, RoutedEventArgs e)
        {
            // 文字列検索ウィンドウを閉じる
            this.CloseMetadataWindow();

            if (Setting.usageWindow == null)
            {
                // A new usage window is created only when none is stored, and the wait cursor is
                // shown while it is built; an existing one is restored and brought to the front
                // instead.
                Mouse.OverrideCursor = Cursors.Wait; // マウスカーソルを砂時計にする

                Setting.usageWindow = new UsageWindow();
                Setting.usageWindow.Show();
            }
            else
            {
                Setting.usageWindow.WindowState = WindowState.Normal;
                Setting.usageWindow.Activate();
            }
        }


        // メニュー「アプリケーションの場所」クリック
        private void MenuApplicationPath_Click(object sender, RoutedEventArgs e)
        {
            // 文字列検索ウィンドウを閉じる
            this.CloseMetadataWindow();

            try
            {
                // 実行プログラムの絶対パスを指定する (拡張子はexeとしておく)
                string applicationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Setting.AppName + ".exe");

                // The path is the application base directory joined with AppName plus ".exe"; if
                // no file exists there, a not-found message is shown.
                if (!File.Exists(applicationPath))
                {
                    CustomMsgBox.Show(this, Setting.AppName + "のパスが見つかりません。", Setting.AppName, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                    return;
                }

                CustomMsgBox.Show(this, "このアプリケーションの場所：\n\n" + applicationPath, Setting.AppName);
            }
            catch (Exception ex)
            {
                // Any exception from building or checking the path is shown with its message.
                CustomMsgBox.Show(this, Setting.AppName + "のパスが見つかりません。\n\n" + ex.Message, Setting.AppName, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
            }
        }


        // メニュー「バージョン情報」クリック
        private void Version_Click(object sender, RoutedEventArgs e)
        {
            // 文字列検索ウィンドウを閉じる
            this.CloseMetadataWindow();

            // The version window is modal and owned by this window.
            _ = new VersionWindow(this).ShowDialog();
        }


        // 文字列検索ウィンドウを閉じる
        private void CloseMetadataWindow()
        {
            // The field is kept after closing; ShowMetadataLogSub recognizes the closed window and
            // makes a new one.
            if (this.metadataWindow != null)
            {
                this.metadataWindow.Close();
            }
        }


        // 音楽ファイルリストビューのメタデータ更新処理
        internal async Task MakeMusicFileListViewPool(MakeListView updatePart)
        {
            // The request is recorded before the busy check, so a call made during a running build
            // is not lost: it widens Setting.LatestUpdatePart and returns at once, and the while
            // loop of the running build picks it up. A caller awaiting such a call does not wait
            // for that later pass.
            SetLatestUpdatePart(updatePart);

            // 更新中に、呼び出されたら抜ける
            if (Setting.makingPreInfos)
            {
                return;
            }
            // 更新中
            Setting.makingPreInfos = true;


            // Only the result of the last pass of the loop below is shown.
            string errorMessage = string.Empty;
            bool showErrorDialog = false;


            // 複数項目作成処理進捗報告
            IProgress<string> progressBar = new Progress<string>(statusText =>
            {
                // Created on the UI thread, so status texts reported by the worker are applied on
                // that thread.
                StatusBlockMain.Text = statusText;
            });


            // リストビューカラム名を、降順・昇順記号なしとする
            ResetListViewColumnNames();

            // 音楽ファイルの出力パスとコメントの再作成 (ファイル名定義のみ、基本フォルダーのみの更新時)
            if (Setting.LatestUpdatePart == MakeListView.DestPartBase || Setting.LatestUpdatePart == MakeListView.DestPartDefinition)
            {
                // For partial updates, the check and selection states are first copied from the
                // visible rows into the pre-infos, because the rows are cleared below and rebuilt
                // from the pre-infos. Which of the two branches runs is decided once, from the
                // request pending now; later passes of the loop do not revisit it.
                await SynchronizeInfos();

                // スクロールバーの位置を記憶しておく
                Setting.NeedScrollPosition = true;
                // The offsets are captured before the rows are cleared, while they still describe
                // the old list.
                this.currentScrollPositionV = this.ListViewScrollViewer.VerticalOffset;
                this.currentScrollPositionH = this.ListViewScrollViewer.HorizontalOffset;
            }
            else // すべて作り直す時
            {
                // 新規で作るため、以前の項目はクリアする
                MusicFileInfoService.MusicFilePreInfos.Clear();

                // A full rebuild starts at the top, so no offset is restored afterwards.
                Setting.NeedScrollPosition = false;
                this.currentScrollPositionV = 0;
                this.currentScrollPositionH = 0;
            }

            // Rows are cleared in both cases; they are rebuilt from MusicFilePreInfos after the
            // loop.
            musicFileInfoService.MusicFileInfos.Clear();


            StatusBlockMain.Text = pleaseWaitStr;
            StatusBlockRowCount.Text = string.Empty;

            this.Cursor = Cursors.Wait;
            MyLib.DoEvents();


            // Each pass moves LatestUpdatePart into CurrentUpdatePart and resets it to None, so
            // requests arriving during the await set it again and cause one more pass. For
            // example, with a full pass running and EnumeratePreInfo set and existsFolderBase
            // true, two keystrokes in the definition both merge into DestPartDefinition and give
            // exactly one extra pass.
            while (Setting.LatestUpdatePart != MakeListView.None)
            {
                // 処理前に内容を複写しておく
                Setting.CurrentUpdatePart = Setting.LatestUpdatePart;
                Setting.LatestUpdatePart = MakeListView.None;
                // The control values are read on the UI thread at the start of each pass and
                // copied into locals, so the worker gets the values current at that moment and
                // never reads a control.
                var contentType = (string)this.ComboSourceType.SelectedItem == "プレイリスト" ? ContentType.Playlist : ContentType.Folder;
                var sourceContainerPath = this.ComboSource.SelectedItem == null ? null : string.Copy((string)this.ComboSource.SelectedItem);
                var destFolderBase = this.ComboDestFolderBase.SelectedItem == null ? null : string.Copy((string)this.ComboDestFolderBase.SelectedItem);

                string filePathDefText;
                if (Setting.Loading)
                {
                    filePathDefText = this.ComboFilenameDef.Text == null ? null : string.Copy(this.ComboFilenameDef.Text);
                }
                else
                {
                    filePathDefText = this.FilenameDefTextBox.Text == null ? null : string.Copy(this.FilenameDefTextBox.Text);
                }

                // The overwrite text is turned into an OverWrite value here, before the worker
                // starts.
                var overWrite = ParamService.OverWriteDic[(string)this.ComboOverwrite.SelectedItem];

                (errorMessage, showErrorDialog) = await Task.Run(() =>
                {
                    // The worker fills MusicFilePreInfos and returns an error message together
                    // with whether it should be shown as a dialog.
                    return MusicFileInfoService.MakeMusicFilePreInfos(contentType, sourceContainerPath, destFolderBase, filePathDefText, overWrite, Setting.CurrentUpdatePart, progressBar);
                });
            }


            // 作成項目情報に変換し、リストビューを完成させる
            if (MusicFilePreInfos.Count > 0)
            {
                // Comment is the concatenation of the source, dest-folder and dest-file comments.
                foreach (MusicFilePreInfo preInfo in MusicFilePreInfos)
                {
                    // Rows are added in pre-info list order. SynchronizeInfos reads the row at
                    // each pre-info's Order, so Order has to equal the pre-info's position in this
                    // list; the sort handler resets Order after sorting for that reason.
                    musicFileInfoService.MusicFileInfos.Add(new MusicFileInfo(
                        preInfo.IsFileChecked,
                        preInfo.IndexNum,
                        preInfo.IndexStr,
                        preInfo.SourceFolder,
                        preInfo.SourceFile,
                        preInfo.SourceFileExt,
                        preInfo.SourceFileSize,
                        preInfo.DestFolder,
                        preInfo.DestFile,
                        preInfo.CommentSource + preInfo.CommentDestFolder + preInfo.CommentDestFile,
                        preInfo.IsRowValid,
                        preInfo.IsRowSelected
                    ));
                }
            }



            // The count shown is the number of pre-infos, which equals the number of rows just
            // added.
            ShowErrorAndCount(errorMessage, showErrorDialog, MusicFilePreInfos.Count);


            this.Cursor = Cursors.Arrow;

            // 更新作業が終了
            Setting.makingPreInfos = false;

            // The scroll restore runs on a thread-pool task so this method can return while
            // rendering is pending; RestoreScrollPosition goes back to the UI thread through the
            // Dispatcher.
            _ = Task.Run(() =>
            {
                RestoreScrollPosition();
            });
        }


        // 記憶しておいたスクロールの位置に戻す
        private void RestoreScrollPosition()
        {
            // After a full rebuild NeedScrollPosition is false and the list stays at the top.
            if (!Setting.NeedScrollPosition)
            {
                return;
            }


            // 描画が済むまで待つ
            this.Dispatcher.Invoke(new Action(() =>
                {
                    // 何もしない
                }), System.Windows.Threading.DispatcherPriority.Render
            );

            // The empty Invoke at Render priority above blocks this worker until the dispatcher
            // has processed queued work of Render priority and higher, so the new rows are laid
            // out before the saved offsets are applied here.
            this.Dispatcher.Invoke(new Action(() =>
                {
                    this.ListViewScrollViewer.ScrollToVerticalOffset(this.currentScrollPositionV);
                    this.ListViewScrollViewer.ScrollToHorizontalOffset(this.currentScrollPositionH);
                })
            );
        }


        // 最新の更新箇所をセットする
        private void SetLatestUpdatePart(MakeListView updatedPart)
        {
            // Merges a new request into the pending one by width: All covers DestPartBase, which
            // covers DestPartDefinition, and None means nothing is pending. A narrower request
            // never replaces a wider pending one.
            if (updatedPart == MakeListView.All)
            {
                Setting.LatestUpdatePart = MakeListView.All;
            }
            else if (updatedPart == MakeListView.DestPartBase)
            {
                // A base-folder request becomes All when MusicFileInfoService.EnumeratePreInfo is
                // null. Example: pending None with EnumeratePreInfo set gives DestPartBase;
                // pending DestPartDefinition also becomes DestPartBase; pending All stays All.
                if (MusicFileInfoService.EnumeratePreInfo == null)
                {
                    Setting.LatestUpdatePart = MakeListView.All;
                }

                if (Setting.LatestUpdatePart == MakeListView.DestPartDefinition || Setting.LatestUpdatePart == MakeListView.None)
                {
                    Setting.LatestUpdatePart = MakeListView.DestPartBase;
                }
            }
            else if (updatedPart == MakeListView.DestPartDefinition)
            {
                // A definition request becomes All when EnumeratePreInfo is null, becomes
                // DestPartBase when existsFolderBase is false and All is not pending, and
                // otherwise is stored only if nothing is pending. Example: pending DestPartBase
                // plus a definition request stays DestPartBase.
                if (MusicFileInfoService.EnumeratePreInfo == null)
                {
                    Setting.LatestUpdatePart = MakeListView.All;
                }
                else if (!MusicFileInfoService.existsFolderBase && Setting.LatestUpdatePart != MakeListView.All)
                {
                    Setting.LatestUpdatePart = MakeListView.DestPartBase;
                }

                if (Setting.LatestUpdatePart == MakeListView.None)
                {
                    Setting.LatestUpdatePart = MakeListView.DestPartDefinition;
                }
            }
            else
            {
                // Any other value clears the pending request and shows an error message.
                Setting.LatestUpdatePart = MakeListView.None;
                _ = CustomMsgBox.Show(this, "MakeMusicFileListViewPool()のエラー", Setting.AppName);
            }
        }


        // 転送元フォルダーが存在しない時
        internal string ExistsSource(bool isPlaylist, string sourcePath)
        {
            // Returns string.Empty when the source can be used, or the first failure's message;
            // the checks run in the order empty, extension, existence.
            if (isPlaylist)
            {
                if (string.IsNullOrEmpty(sourcePath))
                {
                    return "プレイリストが選択されていません。";
                }


                // プレイリストの拡張子が不正ならば
                string ext = Path.GetExtension(sourcePath).ToLower();
                // The extension is lowered first, so "List.M3U8" passes as ".m3u8".
                if (ext != ".m3u" && ext != ".m3u8")
                {
                    return "プレイリストの拡張子が.m3uまたは.m3u8ではありません。";
                }


                // プレイリストが存在するかどうか
                if (!File.Exists(sourcePath))
                {
                    return "プレイリストにアクセスできません。";
                }
            }
            else
            {
                if (string.IsNullOrEmpty(sourcePath))
                {
                    return "転送元フォルダーが選択されていません。";
                }


                // 転送元フォルダーが存在するかどうか
                if (!Directory.Exists(sourcePath))
                {
                    return "転送元フォルダーにアクセスできません。";
                }
            }

            return string.Empty;
        }


        // 転送先フォルダーが存在しない時
        internal string ExistsDestFolderBase(string destFolderBasePath)
        {
            // Same contract for the destination base: string.Empty when it exists as a folder,
            // otherwise a message for an empty or inaccessible path.
            if (string.IsNullOrEmpty(destFolderBasePath))
            {
                return "転送先基本フォルダーが選択されていません。";
            }


            if (!Directory.Exists(destFolderBasePath))
            {
                return "転送先基本フォルダーにアクセスできません。";
            }

            return string.Empty;
        }


        // チェック・行選択の位置情報の同期(先行してファイル名定義・基本フォルダー部分を作成するため)
        private async Task SynchronizeInfos()
        {
            // With no pre-infos there is nothing to copy states into.
            if (MusicFilePreInfos.Count == 0)
            {
                return;
            }

            // リストビューの作成直後は、まだ this.musicFileInfos.Count == 0
            bool shown = false;
            // Waits in 20 ms steps, calling MyLib.DoEvents once, until at least one row exists,
            // since the rows may not yet have been filled after a build.
            while (musicFileInfoService.MusicFileInfos.Count == 0)
            {
                if (!shown)
                {
                    MyLib.DoEvents();
                    shown = true;
                }

                await Task.Delay(20);
            }


            // 引数の preInfosのプロパティのうち、IsFileChecked, IsRowSelectedを同期させる
            foreach (MusicFilePreInfo preInfo in MusicFilePreInfos)
            {
                // Order is used as a row index, so it must name a valid position in MusicFileInfos
                // that holds the same file as this pre-info.
                preInfo.IsFileChecked = this.musicFileInfoService.MusicFileInfos[preInfo.Order].IsFileChecked;
                preInfo.IsRowSelected = this.musicFileInfoService.MusicFileInfos[preInfo.Order].IsRowSelected;
            }
        }


        // 作成状況表示
        private void ShowErrorAndCount(string errorMessage, bool showErrorDialog, int count)
        {
            // Four cases: an error shown only in the status bar, an error shown in a dialog with
            // the status cleared, no error and no rows, and a normal result. Every case shows the
            // count and adds " (中断)" when BreakToMakeMusicFileOngoing is set; for example 42 rows
            // after a stop show "表示項目数: 42 (中断)".
            if (errorMessage.Length > 0)
            {
                if (!showErrorDialog) // ステータスバーのみにエラーを表示
                {
                    StatusBlockMain.Text = errorMessage;
                    StatusBlockRowCount.Text = $"表示項目数: {count}" + (BreakToMakeMusicFileOngoing ? " (中断)" : string.Empty);
                }
                else
                {
                    _ = CustomMsgBox.Show(this, errorMessage, Setting.AppName);
                    StatusBlockMain.Text = string.Empty;
                    StatusBlockRowCount.Text = $"表示項目数: {count}" + (BreakToMakeMusicFileOngoing ? " (中断)" : string.Empty);
                }
            }
            else
            {
                if (count == 0)
                {
                    StatusBlockMain.Text = "表示する音楽ファイルがありません";
                    StatusBlockRowCount.Text = $"表示項目数: {count}" + (BreakToMakeMusicFileOngoing ? " (中断)" : string.Empty);
                }
                else
                {
                    StatusBlockMain.Text = string.Empty;
                    StatusBlockRowCount.Text = $"表示項目数: {count}" + (BreakToMakeMusicFileOngoing ? " (中断)" : string.Empty);
                }
            }
        }


        // (プレイリスト選択用コンボボックスの)端の項目を削除する
        private void ComboSource_Loaded(object sender, RoutedEventArgs e)
        {
            // The editable combo's text part is a TextBox inside its template, found with
            // MyLib.GetChildVisual; the delete menu and the Delete key are attached to that
            // TextBox.
            if (MyLib.GetChildVisual<TextBox>(this.ComboSource) is TextBox tbox)
            {
                ContextMenu contextMenu = new ContextMenu();
                contextMenu.Opened += (s, ev) =>
                {
                    // The single menu item is disabled when the list is empty.
                    if (this.ComboSource.Items.Count == 0)
                    {
                        ((MenuItem)((ContextMenu)s).Items[0]).IsEnabled = false;
                        return;
                    }
                    ((MenuItem)((ContextMenu)s).Items[0]).IsEnabled = true;
                };

                MenuItem menuItemClear = new MenuItem
                {
                    Header = "リストから削除　(Delete)"
                };
                menuItemClear.Click += async (s, ev) =>
                {
                    if (!Setting.UIEventEnable)
                    {
                        return;
                    }
                    UIEventBegin(s);

                    // DeleteComboBoxItem is given ShowConfirm for its confirmation and returns
                    // whether an item was removed; only then is the whole list rebuilt, because
                    // the source may have changed.
                    if (MyLib.DeleteComboBoxItem(this.ComboSource, ShowConfirm))
                    {
                        await MakeMusicFileListViewPool(MakeListView.All);
                    }

                    UIEventEnd();
                };
                _ = contextMenu.Items.Add(menuItemClear);

                tbox.ContextMenu = contextMenu;

                // The Delete key takes the same path as the menu item, with the same UIEventEnable
                // guard.
                tbox.KeyUp += async (s, ev) =>
                {
                    // [Delete]
                    if (ev.Key == Key.Delete)
                    {
                        if (!Setting.UIEventEnable)
                        {
                            return;
                        }
                        UIEventBegin(s);

                        if (MyLib.DeleteComboBoxItem(this.ComboSource, ShowConfirm))
                        {
                            await MakeMusicFileListViewPool(MakeListView.All);
                        }

                        UIEventEnd();
                    }
                };
            }
            else
            {
                _ = MessageBox.Show("プレイリストComboBoxのコンテキストメニューが取得できない");
            }
        }
        private MessageBoxResult ShowConfirm(string message, string title)
        {
            // Confirmation used by DeleteComboBoxItem: OK and Cancel, Cancel as default, owned by
            // this window.
            return CustomMsgBox.Show(this, message, title, MessageBoxButton.OKCancel, MessageBoxImage.None, MessageBoxResult.Cancel);
        }


        // 転送元種別の変更時
        private async void ComboSourceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The guard also stops the calls raised while the constructor and this handler change
            // ComboSourceType themselves.
            if (!Setting.UIEventEnable)
            {
                return;
            }

            UIEventBegin(sender);

            // ファイル名定義をコンボボックスのドロップリストに追加
            if (Setting.IsValidDefinition)
            {
                MyLib.AddComboBoxItem(this.ComboFilenameDef, this.FilenameDefTextBox.Text, Setting.ComboBoxDropListMaxCount);
            }


            // インデックスが変わる直前のインデックス
            string beforeSelected = (string)this.ComboSourceType.SelectedItem == "プレイリスト" ? "フォルダー" : "プレイリスト";

            // 変更前インデックスと、現在値(変更後値)の内容が合致すれば、コンボボックスに既にあるので、先頭に持っていく
            string curValue = (string)ComboSource.SelectedItem;
            // When this handler runs, SelectedItem already holds the new type, so the type before
            // the change is the other of the two values. The current source entry is moved to the
            // top of its list only if it exists as a file under the old type プレイリスト or as a folder
            // under フォルダー.
            if (!string.IsNullOrWhiteSpace(curValue))
            {
                // 変わる直前のインデックスがプレイリストで、かつ、現在値のプレイリストが存在
                // または、変わる直前のインデックスがフォルダーで、かつ、現在値のフォルダーが存在
                if (beforeSelected == "プレイリスト" && File.Exists(curValue)
                    || beforeSelected == "フォルダー" && Directory.Exists(curValue))
                {
                    // Remove, Insert and SelectedIndex = 0 raise SelectionChanged on ComboSource;
                    // UIEventEnable is false here, so that handler returns without rebuilding.
                    string strCopy = string.Copy(curValue); // 取り出すときにうまくいかない
                    ComboSource.Items.Remove(ComboSource.SelectedItem);
                    ComboSource.Items.Insert(0, strCopy);
                    ComboSource.SelectedIndex = 0;
                }
            }


            // 変わる直前のインデックス分のリストを保存する
            if (beforeSelected == "プレイリスト")
            {
                // ComboSource still shows the old type's items, so they are saved under the old
                // type's list in pStrage before being replaced.
                ParamService.pStrage.SourcePlaylists.Clear();
                foreach (string item in this.ComboSource.Items)
                {
                    ParamService.pStrage.SourcePlaylists.Add(item);
                }
                ParamService.pStrage.SourcePlaylistsSelectedItem = ComboSource.SelectedItem == null ? null : ComboSource.SelectedItem.ToString();
            }
            else // ParamService.pStrage.SelectedItem == "フォルダー"
            {
                ParamService.pStrage.SourceFolders.Clear();
                foreach (string item in this.ComboSource.Items)
                {
                    ParamService.pStrage.SourceFolders.Add(item);
                }
                ParamService.pStrage.SourceFoldersSelectedItem = ComboSource.SelectedItem == null ? null : ComboSource.SelectedItem.ToString();
            }

            ParamService.pStrage.SourceType = (string)this.ComboSourceType.SelectedItem;

            // コンボボックスを値に応じて再設定する
            if ((string)this.ComboSourceType.SelectedItem == "プレイリスト")
            {
                // The new type's list is loaded with no selection, and its stored selection is
                // cleared too, so the full rebuild below starts with no source chosen.
                this.ComboSource.Items.Clear();
                foreach (string item in ParamService.pStrage.SourcePlaylists)
                {
                    this.ComboSource.Items.Add(item);
                }

                ParamService.pStrage.SourcePlaylistsSelectedItem = null;
                this.ComboSource.SelectedItem = null;
            }
            else // this.ComboSourceType.SelectedItem == "フォルダー"
            {
                this.ComboSource.Items.Clear();
                foreach (string item in ParamService.pStrage.SourceFolders)
                {
                    this.ComboSource.Items.Add(item);
                }

                ParamService.pStrage.SourceFoldersSelectedItem = null;
                this.ComboSource.SelectedItem = null;
            }

            // サブフォルダーを含むチェックボックスの見え方を変える
            if ((string)this.ComboSourceType.SelectedItem == "プレイリスト")
            {
                CheckBoxIncludeSubFolder.Visibility = Visibility.Collapsed;
            }
            else // (string)this.ComboSourceType.SelectedItem == "フォルダー"
            {
                CheckBoxIncludeSubFolder.Visibility = Visibility.Visible;
            }


            // Changing the type always rebuilds the whole list.
            await MakeMusicFileListViewPool(MakeListView.All);

            UIEventEnd();
        }


        // 転送元コンボボックスの変更時
        private async void ComboSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!Setting.UIEventEnable)
            {
                return;
            }
            UIEventBegin(sender);


            // ファイル名定義をコンボボックスのドロップリストに追加
            if (Setting.IsValidDefinition)
            {
                MyLib.AddComboBoxItem(this.ComboFilenameDef, this.FilenameDefTextBox.Text, Setting.ComboBoxDropListMaxCount);
            }


            // 変更値と、現在値(変更後値)の内容が合致すれば、コンボボックスに既にあるので、先頭に持っていく
            string beforeSelected = (string)this.ComboSourceType.SelectedItem;
            string curValue = (string)ComboSource.SelectedItem;
            // The entry moves to the top only when the selected path exists as the kind the
            // current type needs: a file for プレイリスト, a folder for フォルダー. Paths that do not exist
            // stay where they are.
            if (!string.IsNullOrWhiteSpace(curValue))
            {
                // 選択種別とパスが合致しないならば、する必要なし
                if ((beforeSelected != "プレイリスト" || File.Exists(curValue))
                    && (beforeSelected != "フォルダー" || Directory.Exists(curValue)))
                {
                    string strCopy = string.Copy(curValue); // 取り出すときにうまくいかない
                    ComboSource.Items.Remove(ComboSource.SelectedItem);
                    ComboSource.Items.Insert(0, strCopy);
                    ComboSource.SelectedIndex = 0;
                }
            }


            // Any change of source rebuilds the whole list.
            await MakeMusicFileListViewPool(MakeListView.All);

            UIEventEnd();
        }


        // 転送元Pickクリック時
        private async void ButtonSourcePick_Click(object sender, RoutedEventArgs e)
        {
            if (!Setting.UIEventEnable)
            {
                return;
            }
            UIEventBegin(sender);


            // ファイル名定義をコンボボックスのドロップリストに追加
            if (Setting.IsValidDefinition)
            {
                MyLib.AddComboBoxItem(this.ComboFilenameDef, this.FilenameDefTextBox.Text, Setting.ComboBoxDropListMaxCount);
            }


            // 転送元がプレイリストだった場合
            if ((string)this.ComboSourceType.SelectedItem == "プレイリスト")
            {
                // 選択したファイルがなければ、戻る
                string filePath = FileSystemPickService.PickPlaylist((string)this.ComboSource.SelectedItem);
                // The pick service returns string.Empty when nothing was chosen; this early return
                // still calls UIEventEnd.
                if (filePath == string.Empty)
                {
                    UIEventEnd();
                    return;
                }

                // プレイリストの拡張子が不正ならば
                string ext = Path.GetExtension(filePath).ToLower();
                // A picked file whose extension is not .m3u or .m3u8, in any case, is rejected
                // before it reaches the list.
                if (ext != ".m3u" && ext != ".m3u8")
                {
                    _ = CustomMsgBox.Show(this, "選択ファイルの拡張子が.m3uまたは.m3u8ではありません", Setting.AppName);
                    UIEventEnd();
                    return;
                }


                if (!File.Exists(filePath))
                {
                    MyLib.AddComboBoxItem(this.ComboSource, filePath, Setting.ComboBoxDropListMaxCount);
                    await MakeMusicFileListViewPool(MakeListView.All);
                }
                else
                {
                    MyLib.AddComboBoxItem(this.ComboSource, filePath, Setting.ComboBoxDropListMaxCount);
                    await MakeMusicFileListViewPool(MakeListView.All);
                }

            }
            else // ComboSourceType.SelectedItem == "フォルダー"
            {
                // 選択したフォルダーがなければ、戻る
                string folderPath = FileSystemPickService.PickFolder((string)this.ComboSource.SelectedItem);
                if (folderPath == string.Empty)
                {
                    UIEventEnd();
                    return;
                }
                // A trailing backslash is added before the folder is put into the list; for
                // example "C:\Music" becomes "C:\Music\".
                if (!folderPath.EndsWith("\\"))
                {
                    folderPath += "\\";
                }

                if (!Directory.Exists(folderPath))
                {
                    MyLib.AddComboBoxItem(this.ComboSource, folderPath, Setting.ComboBoxDropListMaxCount);
                    await MakeMusicFileListViewPool(MakeListView.All);
                }
                else
                {
                    MyLib.AddComboBoxItem(this.ComboSource, folderPath, Setting.ComboBoxDropListMaxCount);
                    await MakeMusicFileListViewPool(MakeListView.All);
                }

            }

            UIEventEnd();
        }


        // 転送元Browseクリック時
        private void ButtonSourceBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Opens the source location without changing any state, so it has no UIEventEnable
            // guard.
            string sourceType = (string)ComboSourceType.SelectedItem;

            if (string.IsNullOrWhiteSpace(ComboSource.Text))
            {
                string msg = sourceType == "プレイリスト" ? "プレイリストが指定されていません" : "転送元フォルダーが指定されていません";
                _ = CustomMsgBox.Show(this, msg, Setting.AppName);
                return;
            }

            // The selected item wins over the typed text; the typed text is used only when nothing
            // is selected.
            string pathForOpen = (string)ComboSource.SelectedItem ?? ComboSource.Text;
            if (sourceType == "プレイリスト")
            {
                string fileName = System.IO.Path.GetFileName(pathForOpen);
                // The folder is the path with the file name cut off its end, keeping the
                // separator: "C:\a\b.m3u" gives the file "b.m3u" and the folder "C:\a\".
                string folderName = pathForOpen.Remove(pathForOpen.Length - fileName.Length);
                MyLib.OpenFolder(this, folderName, fileName);
            }
            else
            {
                MyLib.OpenFolder(this, pathForOpen, "");
            }
        }


        // 【転送先基本フォルダー】(プレイリスト選択用コンボボックスの)端の項目を削除する
        private void ComboDestFolderBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Same pattern as ComboSource_Loaded, but a deletion rebuilds only from DestPartBase,
            // since the sources stay the same.
            if (MyLib.GetChildVisual<TextBox>(ComboDestFolderBase) is TextBox tbox)
            {
                ContextMenu contextMenu = new ContextMenu();
                contextMenu.Opened += (s, ev) =>
                {
                    if (!Setting.UIEventEnable)
                    {
                        return;
                    }
                    // The Opened handler also brackets itself with UIEventBegin and UIEventEnd, so
                    // opening this menu closes the metadata window; while another operation runs
                    // it returns without updating the item.
                    UIEventBegin(s);


                    if (ComboDestFolderBase.Items.Count == 0)
                    {
                        ((MenuItem)((ContextMenu)s).Items[0]).IsEnabled = false;
                    }
                    else
                    {
                        ((MenuItem)((ContextMenu)s).Items[0]).IsEnabled = true;
                    }

                    UIEventEnd();
                };

                MenuItem menuItemClear = new MenuItem
                {
                    Header = "リストから削除　(Delete)"
                };
                menuItemClear.Click += async (s, ev) =>
                 {
                     if (!Setting.UIEventEnable)
                     {
                         return;
                     }
                     UIEventBegin(s);

                     if (MyLib.DeleteComboBoxItem(this.ComboDestFolderBase, ShowConfirm))
                     {
                         await MakeMusicFileListViewPool(MakeListView.DestPartBase);
                     }

                     UIEventEnd();
                 };
                _ = contextMenu.Items.Add(menuItemClear);

                tbox.ContextMenu = contextMenu;

                tbox.KeyUp += async (s, ev) =>
                 {
                     // [Delete]
                     if (ev.Key == Key.Delete)
                     {
                         if (!Setting.UIEventEnable)
                         {
                             return;
                         }
                         UIEventBegin(s);

                         if (MyLib.DeleteComboBoxItem(this.ComboDestFolderBase, ShowConfirm))
                         {
                             await MakeMusicFileListViewPool(MakeListView.DestPartBase);
                         }

                         UIEventEnd();
                     }
                 };
            }
            else
            {
                _ = MessageBox.Show("転送先フォルダーComboBoxのコンテキストメニューが取得できない");
            }
        }


        // 【転送先基本フォルダー】コンボボックスの選択値変更時
        private async void ComboDestFolderBase_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!Setting.UIEventEnable)
            {
                return;
            }
            UIEventBegin(sender);


            // ファイル名定義をコンボボックスのドロップリストに追加
            if (Setting.IsValidDefinition)
            {
                MyLib.AddComboBoxItem(this.ComboFilenameDef, this.FilenameDefTextBox.Text, Setting.ComboBoxDropListMaxCount);
            }


            // 現在値の内容が合致すれば、コンボボックスに既にあるので、先頭に持っていく
            if (this.ComboDestFolderBase.SelectedItem != null)
            {
                // Moves the selection to the top; the SelectionChanged raised by these changes
                // returns early because UIEventEnable is false.
                var strCopy = string.Copy((string)this.ComboDestFolderBase.SelectedItem); // 取り出すときにうまくいかない
                ComboDestFolderBase.Items.Remove(this.ComboDestFolderBase.SelectedItem);
                ComboDestFolderBase.Items.Insert(0, strCopy);
                ComboDestFolderBase.SelectedIndex = 0;
            }


            // A base-folder change keeps the sources and recalculates only the destination part.
            await MakeMusicFileListViewPool(MakeListView.DestPartBase);

            UIEventEnd();
        }


        // 転送先基本フォルダーPickクリック時
        private async void ButtonDestFolderBasePick_Click(object sender, RoutedEventArgs e)
        {
            if (!Setting.UIEventEnable)
            {
                return;
            }
            UIEventBegin(sender);


            // ファイル名定義をコンボボックスのドロップリストに追加
            if (Setting.IsValidDefinition)
            {
                MyLib.AddComboBoxItem(this.ComboFilenameDef, this.FilenameDefTextBox.Text, Setting.ComboBoxDropListMaxCount);
            }
            // 選択したフォルダーがなければ、更新する必要がない
            string folderPath = FileSystemPickService.PickFolder(this.ComboDestFolderBase.Text);
            // The current combo text is passed as the starting folder; an empty result means the
            // picker was closed without a choice.
            if (folderPath == string.Empty)
            {
                UIEventEnd();
                return;
            }


            MyLib.AddComboBoxItem(this.ComboDestFolderBase, folderPath, Setting.ComboBoxDropListMaxCount);
            await MakeMusicFileListViewPool(MakeListView.DestPartBase);

            UIEventEnd();
        }


        // 転送先基本フォルダーBrowseクリック時
        private void ButtonDestFolderBaseBrowse_Click(object sender, RoutedEventArgs e)
        {
            // ファイル or フォルダーのパスが不正な時は処理不要
            if (string.IsNullOrWhiteSpace(ComboDestFolderBase.Text))
            {
                CustomMsgBox.Show(this, "転送先フォルダーが選択されていません", Setting.AppName);
                return;
            }

            MyLib.OpenFolder(this, ComboDestFolderBase.Text, "");
        }


        // 転送先に同名ファイルがあった場合
        private async void ComboOverwrite_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!Setting.UIEventEnable)
            {
                return;
            }
            UIEventBegin(sender);


            // ファイル名定義をコンボボックスのドロップリストに追加
            if (Setting.IsValidDefinition)
            {
                MyLib.AddComboBoxItem(this.ComboFilenameDef, this.FilenameDefTextBox.Text, Setting.ComboBoxDropListMaxCount);
            }


            // Changing the overwrite rule rebuilds from DestPartBase, so the destination results
            // are recalculated with the OverWrite value read in MakeMusicFileListViewPool.
            await MakeMusicFileListViewPool(MakeListView.DestPartBase);

            UIEventEnd();
        }


        // 【PreviewMouseRightButtonUpをハンドル済みへ】(コンテキストメニューイベントが乗っ取られてメニューが表示されないため)
        private void ComboOverwrite_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }


        // 【ファイル名定義】再構築用処理
        private void ComboFilenameDef_Loaded(object sender, RoutedEventArgs e)
        {
            if (MyLib.GetChildVisual<TextBox>(ComboFilenameDef) is TextBox tbBox)
            {
                // This is the only assignment of FilenameDefTextBox.
                FilenameDefTextBox = tbBox;

                ContextMenu contextMenu = new ContextMenu();

                contextMenu.Opened += (s, ev) =>
                {
                    // The Opened handler first enables every MenuItem and then disables items by
                    // fixed position, matching the order they are added below: 0 delete, 2 to 5
                    // the token submenus, 7 cut, 8 copy, 9 paste, with separators at 1 and 6.
                    // Changing the order of the Add calls requires changing these indexes.
                    ContextMenu menu = (ContextMenu)s;

                    // Separatorはここで活性化を行わない
                    for (int i = 0; i < menu.Items.Count; i++)
                    {
                        if (menu.Items[i] is MenuItem)
                        {
                            ((MenuItem)menu.Items[i]).IsEnabled = true;
                        }
                    }


                    // 定義を削除  選択項目がなければ、非活性化
                    if (ComboFilenameDef.Items.Count == 0 || ComboFilenameDef.SelectedIndex < 0)
                    {
                        ((MenuItem)((ContextMenu)s).Items[0]).IsEnabled = false;
                    }


                    // ファイル名定義TextBoxで文字列が選択されていなければ、非活性化
                    if (FilenameDefTextBox.SelectionLength <= 0)
                    {
                        ((MenuItem)((ContextMenu)s).Items[7]).IsEnabled = false;// 切り取り
                        ((MenuItem)((ContextMenu)s).Items[8]).IsEnabled = false;// コピー
                    }

                    // 貼り付け   コピーされた文字列がなければ、非活性化
                    if (!Clipboard.ContainsText())
                    {
                        ((MenuItem)((ContextMenu)s).Items[9]).IsEnabled = false;
                    }
                };


                // Deleting a definition rebuilds the destination part only when DeleteComboBoxItem
                // reports that an item was removed.
                MenuItem menuItemClear = new MenuItem
                {
                    Header = "定義を削除"
                };
                menuItemClear.Click += async (s, ev) =>
                {
                    if (!Setting.UIEventEnable)
                    {
                        return;
                    }
                    UIEventBegin(s);

                    // 定義を削除
                    if (MyLib.DeleteComboBoxItem(this.ComboFilenameDef, ShowConfirm))
                    {
                        await MakeMusicFileListViewPool(MakeListView.DestPartDefinition);
                    }

                    UIEventEnd();
                };


                // メタデータ
                MenuItem menuItemMetadataList = MakeMenuItemMetadata(FilenameDefTextBox);

                // ファイル
                MenuItem menuItemFile = MakeMenuItemFile(FilenameDefTextBox);

                // 日付時刻
                MenuItem menuItemNow = MakeMenuItemNow(FilenameDefTextBox);

                // 連番
                MenuItem menuItemSerialNum = MakeMenuItemSerialNum(FilenameDefTextBox);


                // 切り取り
                MenuItem menuItemCut = new MenuItem()
                {
                    Header = "切り取り　(Ctrl+X)"
                };
                // Cut and paste change the text, which also raises TextChanged below; both rebuild
                // requests merge in MakeMusicFileListViewPool.
                menuItemCut.Click += async (s, ev) =>
                {
                    if (!Setting.UIEventEnable)
                    {
                        return;
                    }
                    UIEventBegin(s);
                    FilenameDefTextBox.Cut();
                    await MakeMusicFileListViewPool(MakeListView.DestPartDefinition);
                    UIEventEnd();
                };

                // コピー
                MenuItem menuItemCopy = new MenuItem()
                {
                    Header = "コピー　　(Ctrl+C)"
                };
                menuItemCopy.Click += async (s, ev) =>
                {
                    if (!Setting.UIEventEnable)
                    {
                        return;
                    }
                    UIEventBegin(s);
                    FilenameDefTextBox.Copy();
                    await MakeMusicFileListViewPool(MakeListView.DestPartDefinition);
                    UIEventEnd();
                };

                // 貼り付け
                MenuItem menuItemPaste = new MenuItem()
                {
                    Header = "貼り付け　(Ctrl+V)"
                };
                menuItemPaste.Click += async (s, ev) =>
                {
                    if (!Setting.UIEventEnable)
                    {
                        return;
                    }
                    UIEventBegin(s);
                    FilenameDefTextBox.Paste();
                    await MakeMusicFileListViewPool(MakeListView.DestPartDefinition);
                    UIEventEnd();
                };


                // The order of these Add calls fixes the item indexes used in the Opened handler
                // above.
                _ = contextMenu.Items.Add(menuItemClear);
                _ = contextMenu.Items.Add(new Separator());

                _ = contextMenu.Items.Add(menuItemMetadataList);
                _ = contextMenu.Items.Add(menuItemFile);
                _ = contextMenu.Items.Add(menuItemNow);
                _ = contextMenu.Items.Add(menuItemSerialNum);
                _ = contextMenu.Items.Add(new Separator());

                _ = contextMenu.Items.Add(menuItemCut);
                _ = contextMenu.Items.Add(menuItemCopy);
                _ = contextMenu.Items.Add(menuItemPaste);


                FilenameDefTextBox.ContextMenu = contextMenu;
                // MaxLength limits only what the user types; text set from code is not cut to
                // Setting.FilenameDefMaxLength.
                FilenameDefTextBox.MaxLength = Setting.FilenameDefMaxLength;
                // Every text change, typed or set from code, requests a DestPartDefinition
                // rebuild. This handler has no UIEventEnable check, so changes made during another
                // operation still request a rebuild, and while a build runs they merge into the
                // pending request.
                FilenameDefTextBox.TextChanged += async (s, ev) =>
                {
                    // 重い 【テキストボックスに入力時】
                    await this.MakeMusicFileListViewPool(MakeListView.DestPartDefinition);
                };
            }
            else
            {
                _ = MessageBox.Show("ファイル名定義ComboBoxのTextBoxが取得できません");
            }
        }
        // メタデータの項目リスト
        private MenuItem MakeMenuItemMetadata(TextBox textBox)
        {
            // Builds a submenu whose items each insert one bracketed metadata token at the caret
            // through InsertTextBoxText; each header shows the token it inserts.
            MenuItem menuItemMetadataList = new MenuItem
            {
                Header = "メタデータ"
            };

            // タイトル [title]
            MenuItem menuItem1 = new MenuItem()
            {
                Header = "タイトル [title]" // [DefinitionToStrDic]にも
            };
            menuItem1.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[title]");
            };

            // アルバム [album]
            MenuItem menuItem2 = new MenuItem()
            {
                Header = "アルバム [album]" // [DefinitionToStrDic]にも
            };
            menuItem2.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[album]");
            };

            // アーティスト [artist]
            MenuItem menuItem3 = new MenuItem()
            {
                Header = "アーティスト [artist]" // [DefinitionToStrDic]にも
            };
            menuItem3.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[artist]");
            };

            // アルバムアーティスト [albumartist]
            MenuItem menuItem4 = new MenuItem()
            {
                Header = "アルバムアーティスト [albumartist]" // [DefinitionToStrDic]にも
            };
            menuItem4.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[albumartist]");
            };

            // 作曲者 [composer]
            MenuItem menuItem5 = new MenuItem()
            {
                Header = "作曲者 [composer]" // [DefinitionToStrDic]にも
            };
            menuItem5.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[composer]");
            };

            // コメント [comment]
            MenuItem menuItem6 = new MenuItem()
            {
                Header = "コメント [comment]" // [DefinitionToStrDic]にも
            };
            menuItem6.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[comment]");
            };

            // ジャンル [genre]
            MenuItem menuItem7 = new MenuItem()
            {
                Header = "ジャンル [genre]" // [DefinitionToStrDic]にも
            };
            menuItem7.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[genre]");
            };

            // 年 [year;yyyy]
            MenuItem menuItem8 = new MenuItem()
            {
                Header = "年 [year;yyyy]" // [DefinitionToStrDic]にも
            };
            menuItem8.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[year;yyyy]");
            };

            // トラック番号 [tracknum;nn]
            MenuItem menuItem9 = new MenuItem()
            {
                Header = "トラック番号 [tracknum;nn]" // [DefinitionToStrDic]にも
            };
            menuItem9.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[tracknum;nn]");
            };

            // トラック数 [tracktotal;nn]
            MenuItem menuItem10 = new MenuItem()
            {
                Header = "トラック数 [tracktotal;nn]" // [DefinitionToStrDic]にも
            };
            menuItem10.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[tracktotal;nn]");
            };

            // ディスク番号 [discnum;nn]
            MenuItem menuItem11 = new MenuItem()
            {
                Header = "ディスク番号 [discnum;nn]" // [DefinitionToStrDic]にも
            };
            menuItem11.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[discnum;nn]");
            };

            // ディスク数 [disctotal;nn]
            MenuItem menuItem12 = new MenuItem()
            {
                Header = "ディスク数 [disctotal;nn]" // [DefinitionToStrDic]にも
            };
            menuItem12.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[disctotal;nn]");
            };

            menuItemMetadataList.Items.Add(menuItem1);
            menuItemMetadataList.Items.Add(menuItem2);
            menuItemMetadataList.Items.Add(menuItem3);
            menuItemMetadataList.Items.Add(menuItem4);
            menuItemMetadataList.Items.Add(menuItem5);
            menuItemMetadataList.Items.Add(menuItem6);
            menuItemMetadataList.Items.Add(menuItem7);
            menuItemMetadataList.Items.Add(menuItem8);
            menuItemMetadataList.Items.Add(menuItem9);
            menuItemMetadataList.Items.Add(menuItem10);
            menuItemMetadataList.Items.Add(menuItem11);
            menuItemMetadataList.Items.Add(menuItem12);

            return menuItemMetadataList;
        }


        // ファイルの項目リスト
        private MenuItem MakeMenuItemFile(TextBox textBox)
        {
            // Builds the same kind of submenu for file-name, extension and file-update-time
            // tokens.
            MenuItem menuItemFile = new MenuItem
            {
                Header = "ファイル"
            };

            // 転送元ファイル名 [filename]
            MenuItem menuItem1 = new MenuItem()
            {
                Header = "ファイル名 [filename]" // [DefinitionToStrDic]にも
            };
            menuItem1.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[filename]");
            };

            // 拡張子 [extension]
            MenuItem menuItem2 = new MenuItem()
            {
                Header = "拡張子 [extension]" // [DefinitionToStrDic]にも
            };
            menuItem2.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[extension]");
            };

            // ファイル更新年 [fileupdate;yyyy]
            MenuItem menuItem3 = new MenuItem()
            {
                Header = "ファイル更新年 [fileupdate;yyyy]" // [DefinitionToStrDic]にも
            };
            menuItem3.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[fileupdate;yyyy]");
            };

            // ファイル更新月 [fileupdate;MM]
            MenuItem menuItem4 = new MenuItem()
            {
                Header = "ファイル更新月 [fileupdate;MM]" // [DefinitionToStrDic]にも
            };
            menuItem4.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[fileupdate;MM]");
            };

            // ファイル更新日 [fileupdate;dd]
            MenuItem menuItem5 = new MenuItem()
            {
                Header = "ファイル更新日 [fileupdate;dd]" // [DefinitionToStrDic]にも
            };
            menuItem5.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[fileupdate;dd]");
            };

            // ファイル更新時 [fileupdate;hh]
            MenuItem menuItem6 = new MenuItem()
            {
                Header = "ファイル更新時 [fileupdate;hh]" // [DefinitionToStrDic]にも
            };
            menuItem6.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[fileupdate;hh]");
            };

            // ファイル更新分 [fileupdate;mm]
            MenuItem menuItem7 = new MenuItem()
            {
                Header = "ファイル更新分 [fileupdate;mm]" // [DefinitionToStrDic]にも
            };
            menuItem7.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[fileupdate;mm]");
            };

            // ファイル更新秒 [fileupdate;ss]
            MenuItem menuItem8 = new MenuItem()
            {
                Header = "ファイル更新秒 [fileupdate;ss]" // [DefinitionToStrDic]にも
            };
            menuItem8.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[fileupdate;ss]");
            };

            menuItemFile.Items.Add(menuItem1);
            menuItemFile.Items.Add(menuItem2);
            menuItemFile.Items.Add(menuItem3);
            menuItemFile.Items.Add(menuItem4);
            menuItemFile.Items.Add(menuItem5);
            menuItemFile.Items.Add(menuItem6);
            menuItemFile.Items.Add(menuItem7);
            menuItemFile.Items.Add(menuItem8);

            return menuItemFile;
        }


        // 現在日時の項目リスト
        private MenuItem MakeMenuItemNow(TextBox textBox)
        {
            // Builds the same kind of submenu for current date and time tokens.
            MenuItem menuItemNow = new MenuItem
            {
                Header = "日付時刻"
            };

            // 現在年 [now;yyyy]
            MenuItem menuItem1 = new MenuItem()
            {
                Header = "現在年 [now;yyyy]" // [DefinitionToStrDic]にも
            };
            menuItem1.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[now;yyyy]");
            };

            // 現在月 [now;MM]
            MenuItem menuItem2 = new MenuItem()
            {
                Header = "現在月 [now;MM]" // [DefinitionToStrDic]にも
            };
            menuItem2.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[now;MM]");
            };

            // 現在日 [now;dd]
            MenuItem menuItem3 = new MenuItem()
            {
                Header = "現在日 [now;dd]" // [DefinitionToStrDic]にも
            };
            menuItem3.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[now;dd]");
            };

            // 現在時 [now;hh]
            MenuItem menuItem4 = new MenuItem()
            {
                Header = "現在時 [now;hh]" // [DefinitionToStrDic]にも
            };
            menuItem4.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[now;hh]");
            };

            // 現在分 [now;mm]
            MenuItem menuItem5 = new MenuItem()
            {
                Header = "現在分 [now;mm]" // [DefinitionToStrDic]にも
            };
            menuItem5.Click += async (s, ev) =>
            {
                await InsertTextBoxText(textBox, "[now;mm]");
            };

            // 現在秒 [now;ss]
            MenuItem menuItem6 = new MenuItem()
            {
                Header = "現在秒 [now;ss]" // [DefinitionToStrDic]にも
            };
            menuItem6.Click += async (s, ev) => {
                await InsertTextBoxText(textBox, "[now;ss]");
            };

            menuItemNow.Items.Add(menuItem1);
            menuItemNow.Items.Add(menuItem2);
            menuItemNow.Items.Add(menuItem3);
            menuItemNow.Items.Add(menuItem4);
            menuItemNow.Items.Add(menuItem5);
            menuItemNow.Items.Add(menuItem6);

            return menuItemNow;
        }


        // 連番定義の項目リスト
        private MenuItem MakeMenuItemSerialNum(TextBox textBox)
        {
            // Builds a submenu with a single serial-number token.
            MenuItem menuItemSerialNum = new MenuItem
            {
                Header = "連番"
            };

            // 連番 [serial;nn;1]
            MenuItem menuItem1 = new MenuItem()
            {
                Header = "連番 [serial;nn;1]"
            };
            menuItem1.Click += async (s, ev) => {
                await InsertTextBoxText(textBox, "[serial;nn;1]");
            };

            menuItemSerialNum.Items.Add(menuItem1);

            return menuItemSerialNum;
        }


        // 文字列の挿入 (ファイル名定義)
        private async Task InsertTextBoxText(TextBox textBox, string text)
        {
            // While another operation runs, a click on a token item is ignored.
            if (!Setting.UIEventEnable)
            {
                return;
            }
            // The TextBox as control makes UIEventBegin close the metadata window.
            UIEventBegin(textBox);

            // Setting SelectedText replaces the selection, or inserts at the caret when nothing is
            // selected, and the caret is then put after the token. Example: caret at 4 and
            // "[title]" (7 characters) leave the caret at 11 with no selection.
            int start = textBox.SelectionStart;
            textBox.SelectedText = text;
            textBox.SelectionStart = start + text.Length;
            textBox.SelectionLength = 0;

            // Setting SelectedText also raised TextChanged, whose handler requests the same
            // rebuild; the two requests merge through LatestUpdatePart.
            await this.MakeMusicFileListViewPool(MakeListView.DestPartDefinition);

            UIEventEnd();
        }


        // ファイル名定義コンボボックスの選択値変更時
        private async void ComboFilenameDef_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ウィンドウロードより先にSetting.UIEventEnableを評価するのでNullを排除しておく
            if (this.FilenameDefTextBox == null)
            {
                // SelectionChanged can fire while the window is still being built, before
                // ComboFilenameDef_Loaded has set FilenameDefTextBox.
                return;
            }
            if (!Setting.UIEventEnable)
            {
                return;
            }

            UIEventBegin(sender);

            // 定義を削除後は、何もしない
            if (ComboFilenameDef.SelectedItem == null)
            {
                // After a definition is deleted there is no selection, and nothing more is done.
                UIEventEnd();
                return;
            }


            // 現在値の内容が合致すれば、コンボボックスに既にあるので、先頭に持っていく
            if (ComboFilenameDef.SelectedItem != null)
            {
                // Moves the chosen definition to the top; the SelectionChanged raised by these
                // changes returns early because UIEventEnable is false.
                var strCopy = string.Copy((string)ComboFilenameDef.SelectedItem); // 取り出すときにうまくいかない
                ComboFilenameDef.Items.Remove(ComboFilenameDef.SelectedItem);
                ComboFilenameDef.Items.Insert(0, strCopy);
                ComboFilenameDef.SelectedIndex = 0;
            }

            await MakeMusicFileListViewPool(MakeListView.DestPartDefinition);
            UIEventEnd();
        }


        // 音楽ファイルリストビューロード完了時
        private void MusicFileListView_Loaded(object sender, RoutedEventArgs e)
        {
            // With CanContentScroll false the ScrollViewer scrolls by pixels rather than by items,
            // so the offsets saved in MakeMusicFileListViewPool can be restored exactly by
            // RestoreScrollPosition.
            this.ListViewScrollViewer = MyLib.GetChildVisual<ScrollViewer>(MusicFileListView) as ScrollViewer;
            this.ListViewScrollViewer.CanContentScroll = false;
            this.ListViewScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.ListViewScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

            // Marking RequestBringIntoView handled stops the list from scrolling on its own to a
            // row that takes focus, for example when one of its controls is clicked.
            MusicFileListView.RequestBringIntoView += (s, ev) =>
            {
                ev.Handled = true;
            };
        }


        // リストビューのヘッダーがクリックされた時
        private async void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // Sorting is refused while a build is running, because it reorders both the rows and
            // the pre-infos.
            if (Setting.makingPreInfos)
            {
                return;
            }
            if (!Setting.UIEventEnable)
            {
                return;
            }

            UIEventBegin(sender);


            // ソートする列情報取得
            GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;
            string headerStr = "";


            // A click on a header that has no column is ignored.
            if (header?.Column == null)
            {
                UIEventEnd();
                return;
            }


            // ヘッダーの名前を取り出し、ソートする
            string currentName = header.Content.ToString();
            // The header text may carry a direction mark after the name, so the column is found as
            // the first name the text starts with; for example ColumnNames[3] followed by the
            // ascending mark gives index 3.
            int currentNameIndex = Setting.ColumnNames.FindIndex(name => currentName.IndexOf(name, StringComparison.CurrentCulture) == 0);

            // カラム名はすべて降順・昇順記号を取る
            ResetListViewColumnNames();

            // ソート
            // 名前の頭が同じなら
            var infoTmp = new List<MusicFileInfo>();
            // The marks were just removed from every header; the clicked one gets its new text
            // only after the rebuild, because MakeMusicFileListViewPool removes the marks again at
            // its start. A bare name or a descending mark switches to ascending, an ascending mark
            // to descending, so the first click on a column sorts ascending.
            for (int i = 0; i < Setting.ColumnNames.Count; i++)
            {
                if (currentName.IndexOf(Setting.ColumnNames[i], StringComparison.CurrentCulture) == 0)
                {
                    // "X"か、降順になっている
                    if (currentName == Setting.ColumnNames[i] || currentName == Setting.ColumnNames[i] + Setting.DirectionMark[Direction.Descending])
                    {
                        // 昇順に変更
                        headerStr = Setting.ColumnNames[i] + Setting.DirectionMark[Direction.Ascending];
                        switch (currentNameIndex)
                        {
                            case 0:
                                // The displayed rows and the pre-infos are sorted by the same key
                                // so that they stay in step. OrderBy is stable, so equal keys keep
                                // their relative order in both lists. Checks are set on the rows, so
                                // a pre-info takes its key from its row (Order).
                                infoTmp = musicFileInfoService.MusicFileInfos.OrderBy(info => info.IsFileChecked).ToList();
                                MusicFilePreInfos = MusicFilePreInfos.OrderBy(info => musicFileInfoService.MusicFileInfos[info.Order].IsFileChecked).ToList(); // プロパティの再代入なので必要
                                break;
                            case 1:
                                // Display numbers are parsed as int, so "10" sorts after "9"
                                // rather than after "1".
                                infoTmp = musicFileInfoService.MusicFileInfos.OrderBy(info => int.Parse(info.IndexStr)).ToList(); // 【表示番号】リストビュー文字列情報
                                MusicFilePreInfos = MusicFilePreInfos.OrderBy(info => int.Parse(info.IndexStr)).ToList(); // 【表示番号】項目作成用情報 プロパティの再代入なので必要
                                break;
                            case 2:
                                infoTmp = musicFileInfoService.MusicFileInfos.OrderBy(info => info.SourceFolder).ToList();
                                MusicFilePreInfos = MusicFilePreInfos.OrderBy(info => info.SourceFolder).ToList(); // プロパティの再代入なので必要
                                break;
                            case 3:
                                infoTmp = musicFileInfoService.MusicFileInfos.OrderBy(info => info.SourceFile).ToList();
                                MusicFilePreInfos = MusicFilePreInfos.OrderBy(info => info.SourceFile).ToList(); // プロパティの再代入なので必要
                                break;
                            case 4:
                                infoTmp = musicFileInfoService.MusicFileInfos.OrderBy(info => info.SourceFileExt).ToList();
                                MusicFilePreInfos = MusicFilePreInfos.OrderBy(info => info.SourceFileExt).ToList(); // プロパティの再代入なので必要
                                break;
                            case 5:
                                // The size text is turned into a number by dropping its last three
                                // characters and its commas: a text of "12,345" followed by three
                                // suffix characters sorts as 12345.
                                infoTmp = musicFileInfoService.MusicFileInfos.OrderBy(info => long.Parse(info.SourceFileSize.Substring(0, info.SourceFileSize.Length - 3).Replace(",", ""))).ToList(); // 表示用文字列を数値に変換してからソート
                                MusicFilePreInfos = MusicFilePreInfos.OrderBy(info => long.Parse(info.SourceFileSize.Substring(0, info.SourceFileSize.Length - 3).Replace(",", ""))).ToList(); // プロパティの再代入なので必要
                                break;
                            case 6:
                                infoTmp = musicFileInfoService.MusicFileInfos.OrderBy(info => info.DestFolder).ToList();
                                MusicFilePreInfos = MusicFilePreInfos.OrderBy(info => info.DestFolder).ToList(); // プロパティの再代入なので必要
                                break;
                            case 7:
                                infoTmp = musicFileInfoService.MusicFileInfos.OrderBy(info => info.DestFile).ToList();
                                MusicFilePreInfos = MusicFilePreInfos.OrderBy(info => info.DestFile).ToList(); // プロパティの再代入なので必要
                                break;
                            case 8:
                                infoTmp = musicFileInfoService.MusicFileInfos.OrderBy(info => info.Comment).ToList();
                                // An export replaces the row comments, so a pre-info takes the
                                // comment of its row (Order) as the key.
                                MusicFilePreInfos = MusicFilePreInfos.OrderBy(info => musicFileInfoService.MusicFileInfos[info.Order].Comment).ToList(); // プロパティの再代入なので必要
                                break;
                            // An index outside 0 to 8 ends the click without sorting and without
                            // changing the header text.
                            default:
                                UIEventEnd();
                                StatusBlockMain.Text = string.Empty;
                                return;
                        }
                        break;
                    }
                    else
                    {
                        // 降順に変更
                        headerStr = Setting.ColumnNames[i] + Setting.DirectionMark[Direction.Descending];
                        switch (currentNameIndex)
                        {
                            case 0:
                                // Descending uses the same keys as ascending. The key lookups
                                // through Order run inside ToList, before the rows are replaced
                                // below, so they still use the old positions.
                                infoTmp = musicFileInfoService.MusicFileInfos.OrderByDescending(info => info.IsFileChecked).ToList();
                                MusicFilePreInfos = MusicFilePreInfos.OrderByDescending(info => musicFileInfoService.MusicFileInfos[info.Order].IsFileChecked).ToList(); // プロパティの再代入なので必要
                                break;
                            case 1:
                                infoTmp = musicFileInfoService.MusicFileInfos.OrderByDescending(info => int.Parse(info.IndexStr)).ToList(); // 【表示番号】リストビュー文字列情報
                                MusicFilePreInfos = MusicFilePreInfos.OrderByDescending(info => int.Parse(info.IndexStr)).ToList(); // 【表示番号】項目作成用情報 プロパティの再代入なので必要
                                break;
                            case 2:
                                infoTmp = musicFileInfoService.MusicFileInfos.OrderByDescending(info => info.SourceFolder).ToList();
                                MusicFilePreInfos = MusicFilePreInfos.OrderByDescending(info => info.SourceFolder).ToList(); // プロパティの再代入なので必要
                                break;
                            case 3:
                                infoTmp = musicFileInfoService.MusicFileInfos.OrderByDescending(info => info.SourceFile).ToList();
                                MusicFilePreInfos = MusicFilePreInfos.OrderByDescending(info => info.SourceFile).ToList(); // プロパティの再代入なので必要
                                break;
                            case 4:
                                infoTmp = musicFileInfoService.MusicFileInfos.OrderByDescending(info => info.SourceFileExt).ToList();
                                MusicFilePreInfos = MusicFilePreInfos.OrderByDescending(info => info.SourceFileExt).ToList(); // プロパティの再代入なので必要
                                break;
                            case 5:
                                infoTmp = musicFileInfoService.MusicFileInfos.OrderByDescending(info => long.Parse(info.SourceFileSize.Substring(0, info.SourceFileSize.Length - 3).Replace(",", ""))).ToList(); // 表示用文字列を数値に変換してからソート
                                MusicFilePreInfos = MusicFilePreInfos.OrderByDescending(info => long.Parse(info.SourceFileSize.Substring(0, info.SourceFileSize.Length - 3).Replace(",", ""))).ToList(); // プロパティの再代入なので必要
                                break;
                            case 6:
                                infoTmp = musicFileInfoService.MusicFileInfos.OrderByDescending(info => info.DestFolder).ToList();
                                MusicFilePreInfos = MusicFilePreInfos.OrderByDescending(info => info.DestFolder).ToList(); // プロパティの再代入なので必要
                                break;
                            case 7:
                                infoTmp = musicFileInfoService.MusicFileInfos.OrderByDescending(info => info.DestFile).ToList();
                                MusicFilePreInfos = MusicFilePreInfos.OrderByDescending(info => info.DestFile).ToList(); // プロパティの再代入なので必要
                                break;
                            case 8:
                                infoTmp = musicFileInfoService.MusicFileInfos.OrderByDescending(info => info.Comment).ToList();
                                MusicFilePreInfos = MusicFilePreInfos.OrderByDescending(info => musicFileInfoService.MusicFileInfos[info.Order].Comment).ToList(); // プロパティの再代入なので必要
                                break;
                            default:
                                UIEventEnd();
                                StatusBlockMain.Text = string.Empty;
                                return;
                        }
                        break;
                    }
                }
            }


            // 移し変えて、すべての行を作り直す
            musicFileInfoService.MusicFileInfos.Clear();
            // The sorted rows replace the bound ones, and each pre-info's Order is set to its new
            // position, so that Order again names the row at that index. Example: the pre-info
            // that sorted to position 0 gets Order 0 and is paired with the first sorted row.
            foreach (var item in infoTmp)
            {
                musicFileInfoService.MusicFileInfos.Add(item);
            }
            infoTmp.Clear();


            // 番号をソート順に振り直す
            for (int i = 0; i < MusicFilePreInfos.Count; i++)
            {
                MusicFilePreInfos[i].Order = i;
            }


            // The destination part is rebuilt in the new order; SynchronizeInfos first reads the
            // sorted rows through the new Order values.
            await MakeMusicFileListViewPool(MakeListView.DestPartDefinition);


            // 降順・昇順記号を更新
            header.Content = headerStr;

            StatusBlockMain.Text = string.Empty;

            UIEventEnd();
        }


        // 音楽ファイルリストビューコンテキストメニューオープン時
        private void ContextMenu_Opening(object sender, ContextMenuEventArgs e)
        {
            if (!Setting.UIEventEnable)
            {
                // Setting Handled cancels the menu while another operation is running.
                e.Handled = true;
                return;
            }

            StatusBlockMain.Text = string.Empty;

            // [ファイル項目選択] は常に活性化
            ContextMenuSelectAll.IsEnabled = true;


            // 選択項目があるかどうか
            int selectedCount = musicFileInfoService.MusicFileInfos.Count(info => info.IsRowSelected);
            // With several rows selected, check-on is disabled when all selected rows are valid
            // and checked, and check-off when all are valid and unchecked; any other mix enables
            // both. Example: three selected rows with one invalid enable both. File actions need
            // exactly one selected row.
            if (selectedCount > 1) // 複数の場合
            {
                // [選択項目ON] [選択項目OFF] はチェック状態に応じて活性化
                if (musicFileInfoService.MusicFileInfos.Where(info => info.IsRowSelected).All(info => info.IsRowValid && info.IsFileChecked)) // 選択している有効項目が、すべてチェックされているならば
                {
                    ContextMenuCheck.IsEnabled = false;
                    ContextMenuUnCheck.IsEnabled = true;
                }
                else if (musicFileInfoService.MusicFileInfos.Where(info => info.IsRowSelected).All(info => info.IsRowValid && !info.IsFileChecked)) // 選択している有効項目が、すべてチェックされていないならば
                {
                    ContextMenuCheck.IsEnabled = true;
                    ContextMenuUnCheck.IsEnabled = false;
                }
                else
                {
                    ContextMenuCheck.IsEnabled = true;
                    ContextMenuUnCheck.IsEnabled = true;
                }


                // [その他の項目] はすべて非活性化
                ContextMenuSourceFileMetadata.IsEnabled = false;
                ContextMenuSourceFileProperty.IsEnabled = false;
                ContextMenuSourceFolderOpen.IsEnabled = false;
                ContextMenuSourceFilePlay.IsEnabled = false;
                ContextMenuDestFileMetadata.IsEnabled = false;
                ContextMenuDestFileProperty.IsEnabled = false;
                ContextMenuDestFolderOpen.IsEnabled = false;
                ContextMenuDestFilePlay.IsEnabled = false;
            }
            else if (selectedCount == 1)
            {
                // With one row selected, only the action that changes its current check state is
                // enabled.
                MusicFileInfo musicFileInfo = musicFileInfoService.MusicFileInfos.First(inf => inf.IsRowSelected);

                // [選択項目ON] [選択項目OFF] あるほうを活性化
                if (musicFileInfo.IsFileChecked)
                {
                    ContextMenuCheck.IsEnabled = false;
                    ContextMenuUnCheck.IsEnabled = true;
                }
                else
                {
                    ContextMenuCheck.IsEnabled = true;
                    ContextMenuUnCheck.IsEnabled = false;
                }

                // ソースフォルダーおよびソースファイルが空でなければ、活性化
                if (musicFileInfo.SourceFolder.Length > 0 && musicFileInfo.SourceFile.Length > 0)
                {
                    // Source actions need a non-empty source folder and file name; destination
                    // actions below need the same for the destination.
                    ContextMenuSourceFileMetadata.IsEnabled = true;
                    ContextMenuSourceFileProperty.IsEnabled = true;
                    ContextMenuSourceFolderOpen.IsEnabled = true;
                    ContextMenuSourceFilePlay.IsEnabled = true;
                }
                else
                {
                    ContextMenuSourceFileMetadata.IsEnabled = false;
                    ContextMenuSourceFileProperty.IsEnabled = false;
                    ContextMenuSourceFolderOpen.IsEnabled = false;
                    ContextMenuSourceFilePlay.IsEnabled = false;
                }


                // ディスティネーションフォルダーおよびディスティネーションファイルが空でなければ、活性化
                if (musicFileInfo.DestFolder.Length > 0 && musicFileInfo.DestFile.Length > 0)
                {
                    ContextMenuDestFileMetadata.IsEnabled = true;
                    ContextMenuDestFileProperty.IsEnabled = true;
                    ContextMenuDestFolderOpen.IsEnabled = true;
                    ContextMenuDestFilePlay.IsEnabled = true;
                }
                else
                {
                    ContextMenuDestFileMetadata.IsEnabled = false;
                    ContextMenuDestFileProperty.IsEnabled = false;
                    ContextMenuDestFolderOpen.IsEnabled = false;
                    ContextMenuDestFilePlay.IsEnabled = false;
                }
            }
            else // selectedCount == 0
            {
                // [選択項目ON] [選択項目OFF] は両方非活性化
                ContextMenuCheck.IsEnabled = false;
                ContextMenuUnCheck.IsEnabled = false;

                // [その他の項目] はすべて非活性化
                ContextMenuSourceFileMetadata.IsEnabled = false;
                ContextMenuSourceFileProperty.IsEnabled = false;
                ContextMenuSourceFolderOpen.IsEnabled = false;
                ContextMenuSourceFilePlay.IsEnabled = false;
                ContextMenuDestFileMetadata.IsEnabled = false;
                ContextMenuDestFileProperty.IsEnabled = false;
                ContextMenuDestFolderOpen.IsEnabled = false;
                ContextMenuDestFilePlay.IsEnabled = false;
            }
        }


        // 選択項目ONクリック時
        private async void ContextMenuCheck_Click(object sender, RoutedEventArgs e)
        {
            if (!Setting.UIEventEnable)
            {
                return;
            }

            UIEventBegin(sender);

            // Checks every selected row and then rebuilds the destination part; the rebuild's
            // SynchronizeInfos copies these checks into the pre-infos first.
            foreach (MusicFileInfo item in musicFileInfoService.MusicFileInfos)
            {
                if (item.IsRowSelected)
                {
                    item.IsFileChecked = true;
                }
            }


            await MakeMusicFileListViewPool(MakeListView.DestPartDefinition);

            UIEventEnd();
        }


        // 選択項目OFFクリック時
        private async void ContextMenuUnCheck_Click(object sender, RoutedEventArgs e)
        {
            if (!Setting.UIEventEnable)
            {
                return;
            }

            UIEventBegin(sender);

            foreach (MusicFileInfo item in musicFileInfoService.MusicFileInfos)
            {
                if (item.IsRowSelected)
                {
                    item.IsFileChecked = false;
                }
            }


            await MakeMusicFileListViewPool(MakeListView.DestPartDefinition);

            UIEventEnd();
        }


        // ファイル項目選択クリック時
        private void ContextMenuSelectAll_Click(object sender, RoutedEventArgs e)
        {
            if (!Setting.UIEventEnable)
            {
                return;
            }

            UIEventBegin(sender);

            // すべての行を選択する
            foreach (MusicFileInfo item in musicFileInfoService.MusicFileInfos)
            {
                // Only selection changes here, so no rebuild is requested.
                item.IsRowSelected = true;
            }

            UIEventEnd();
        }


        // 有効項目ONクリック時
        private async void ContextMenuCheckAll_Click(object sender, RoutedEventArgs e)
        {
            if (!Setting.UIEventEnable)
            {
                return;
            }

            UIEventBegin(sender);

            foreach (MusicFileInfo item in musicFileInfoService.MusicFileInfos)
            {
                // Only rows marked valid are checked; invalid rows keep their current state.
                if (item.IsRowValid)
                {
                    item.IsFileChecked = true;
                }
            }


            await MakeMusicFileListViewPool(MakeListView.DestPartDefinition);

            UIEventEnd();
        }


        // すべてのチェックOFFクリック時
        private async void ContextMenuUnCheckAll_Click(object sender, RoutedEventArgs e)
        {
            if (!Setting.UIEventEnable)
            {
                return;
            }

            UIEventBegin(sender);

            foreach (MusicFileInfo item in musicFileInfoService.MusicFileInfos)
            {
                // Every row is unchecked, valid or not.
                item.IsFileChecked = false;
            }


            await MakeMusicFileListViewPool(MakeListView.DestPartDefinition);

            UIEventEnd();
        }


        // 転送元メタデータ詳細クリック
        private void ContextMenuSourceFileMetadata_Click(object sender, RoutedEventArgs e)
        {
            ShowMetadataLog(true); // 引数は転送元=true / 転送先=false
        }


        // 転送先メタデータ詳細クリック
        private void ContextMenuDestFileMetadata_Click(object sender, RoutedEventArgs e)
        {
            ShowMetadataLog(false); // 引数は転送元=true / 転送先=false
        }


        // 転送元音楽ファイルプロパティクリック
        private void ContextMenuSourceFileProperty_Click(object sender, RoutedEventArgs e)
        {
            ShowProperty(true); // 引数は転送元=true / 転送先=false
        }


        // 転送先音楽ファイルプロパティクリック
        private void ContextMenuDestFileProperty_Click(object sender, RoutedEventArgs e)
        {
            ShowProperty(false); // 引数は転送元=true / 転送先=false
        }


        // 音楽ファイルプロパティ表示
        private void ShowProperty(bool isSource)
        {
            // First throws when no row is selected; the context menu enables this action only with
            // exactly one selected row.
            MusicFileInfo musicFileInfo = musicFileInfoService.MusicFileInfos.First(info => info.IsRowSelected);

            string filePath;
            if (isSource)
            {
                // The full path is the folder and the file name joined directly, with no separator
                // added here.
                filePath = musicFileInfo.SourceFolder + musicFileInfo.SourceFile;
            }
            else
            {
                filePath = musicFileInfo.DestFolder + musicFileInfo.DestFile;
            }

            // ファイルの存在確認
            if (File.Exists(filePath))
            {
                // SHObjectProperties with SHOP_FILEPATH asks the Windows shell to show the file's
                // property sheet; a false result is reported as a message.
                if (!NativeMethods.SHObjectProperties(IntPtr.Zero, NativeMethods.SHOP_FILEPATH, filePath, string.Empty))
                {
                    CustomMsgBox.Show(this, (isSource ? "転送元" : "転送先") + "ファイルのプロパティを表示できません。", Setting.AppName);
                }
            }
            else
            {
                CustomMsgBox.Show(this, (isSource ? "転送元" : "転送先") + "ファイルが存在しません。", Setting.AppName);
            }
        }


        // 転送元音楽ファイルのフォルダーを開くクリック
        private void ContextMenuSourceFolderOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenFolder(true); // 引数は転送元=true / 転送先=false
        }


        // 転送先音楽ファイルのフォルダーを開くクリック
        private void ContextMenuDestFolderOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenFolder(false); // 引数は転送元=true / 転送先=false
        }


        // 音楽ファイルのフォルダーを開く
        private void OpenFolder(bool isSource)
        {
            // Uses the first selected row, which is the only one when the menu enabled this
            // action.
            MusicFileInfo musicFileInfo = musicFileInfoService.MusicFileInfos.First(info => info.IsRowSelected);

            // 転送元・転送先情報取得
            string filePath = isSource ? musicFileInfo.SourceFolder : musicFileInfo.DestFolder;
            // MyLib.OpenFolder gets the folder and the file name separately; only the folder's
            // existence is checked first.
            string fileName = isSource ? musicFileInfo.SourceFile : musicFileInfo.DestFile;
            string pickType = isSource ? "転送元" : "転送先";


            try
            {
                if (Directory.Exists(filePath))
                {
                    MyLib.OpenFolder(this, filePath, fileName);
                }
                else
                {
                    CustomMsgBox.Show(this, pickType + "フォルダーが存在しません", Setting.AppName);
                }
            }
            catch (Exception)
            {
                CustomMsgBox.Show(this, pickType + "フォルダーが開けません", Setting.AppName);
            }
        }


        // 転送元音楽ファイルの再生クリック
        private void ContextMenuSourceFilePlay_Click(object sender, RoutedEventArgs e)
        {
            PlayFile(true); // 引数は転送元=true / 転送先=false
        }


        // 転送先音楽ファイルの再生クリック
        private void ContextMenuDestFilePlay_Click(object sender, RoutedEventArgs e)
        {
            PlayFile(false); // 引数は転送元=true / 転送先=false
        }


        // 転送元・転送先を再生する
        private void PlayFile(bool isSource)
        {
            MusicFileInfo musicFileInfo = musicFileInfoService.MusicFileInfos.First(inf => inf.IsRowSelected);

            // 転送元・転送先情報取得
            string filePath = isSource ? musicFileInfo.SourceFolder + musicFileInfo.SourceFile : musicFileInfo.DestFolder + musicFileInfo.DestFile;
            string pickType = isSource ? "転送元" : "転送先";


            // 拡張子があり、実行ファイルでなければ、ステータスバーを空にする
            string ext = Path.GetExtension(filePath).ToLower();
            // A file is played only when it has an extension that is not in
            // Setting.ExecutableExtensions; a path with no extension or an executable one gets
            // only a status message.
            if (!string.IsNullOrEmpty(ext) && !Setting.ExecutableExtensions.Contains(ext))
            {
                StatusBlockMain.Text = string.Empty;
            }
            else
            {
                // 再生できないファイルならば戻る
                StatusBlockMain.Text = pickType + "ファイルを再生できません";
                return;
            }


            try
            {
                if (File.Exists(filePath))
                {
                    // With UseShellExecute the file is opened by the application registered for
                    // its type.
                    _ = Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
                }
                else
                {
                    CustomMsgBox.Show(this, pickType + "ファイルが存在しません", Setting.AppName);
                }
            }
            catch (Exception ex)
            {
                CustomMsgBox.Show(this, pickType + "ファイルを再生できません\n\n" + ex.Message, Setting.AppName, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
            }
        }


        // リスト項目 IsChecked → チェックボックス操作
        private async void CheckIsFileSelected_Checked(object sender, RoutedEventArgs e)
        {
            if (!Setting.UIEventEnable)
            {
                return;
            }

            // A change of a row's check requests a DestPartDefinition rebuild, which copies the
            // new check into the pre-infos before recalculating.
            UIEventBegin(sender);

            // 転送作成結果メッセージ一覧、行数表示する
            await MakeMusicFileListViewPool(MakeListView.DestPartDefinition);

            UIEventEnd();
        }
        private async void CheckIsFileSelected_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!Setting.UIEventEnable)
            {
                return;
            }

            UIEventBegin(sender);

            // 転送作成結果メッセージ一覧、行数表示する
            await MakeMusicFileListViewPool(MakeListView.DestPartDefinition);

            UIEventEnd();
        }


        // リスト項目ダブルクリック時の音楽ファイルメタデータ表示
        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!Setting.UIEventEnable)
            {
                return;
            }

            // The sender is a ListViewItem, so UIEventBegin leaves the metadata window open and
            // ShowMetadataLog can update it in place.
            UIEventBegin(sender);


            // 音楽ファイルの情報を取得
            var lvi = (ListViewItem)sender;
            TextBlock indexTextBlock = MyLib.FindByName("TextBlockIndexStr", lvi) as TextBlock;
            // The row's number is read from the TextBlock named TextBlockIndexStr inside the row
            // and matched against IndexNum; null text gives 0.
            int indexNum = indexTextBlock.Text == null ? 0 : int.Parse(indexTextBlock.Text);


            // [Ctrl]キーならば、転送先、何も押されていない場合は、転送元
            if (((Keyboard.GetKeyStates(Key.LeftCtrl) & KeyStates.Down) == KeyStates.Down) ||
                ((Keyboard.GetKeyStates(Key.RightCtrl) & KeyStates.Down) == KeyStates.Down))
            {
                // 転送先に切り替え
                ShowMetadataLog(false, indexNum); // 引数は転送元=true / 転送先=false
            }
            else
            {
                // 転送元に切り替え
                ShowMetadataLog(true, indexNum); // 引数は転送元=true / 転送先=false
            }

            UIEventEnd();
        }


        // 音楽ファイルのメタデータログ画面作成 選択行が引数
        private void ShowMetadataLog(bool isSource)
        {
            // With no selected row this returns without any message.
            MusicFileInfo musicFileInfo = musicFileInfoService.MusicFileInfos.FirstOrDefault(info => info.IsRowSelected);

            if (musicFileInfo == null)
            {
                return;
            }

            ShowMetadataLogSub(isSource, musicFileInfo);
        }


        // 音楽ファイルのメタデータログ画面作成 番号が引数
        private void ShowMetadataLog(bool isSource, int indexNum)
        {
            // The row is looked up by IndexNum rather than by position, so it is still found after
            // sorting or moving rows.
            MusicFileInfo musicFileInfo = musicFileInfoService.MusicFileInfos.FirstOrDefault(info => info.IndexNum == indexNum);

            if (musicFileInfo == null)
            {
                return;
            }

            ShowMetadataLogSub(isSource, musicFileInfo);
        }


        // 音楽ファイルのメタデータログ画面作成 本体
        private void ShowMetadataLogSub(bool isSource, MusicFileInfo musicFileInfo)
        {
            string filePath;
            if (isSource)
            {
                filePath = musicFileInfo.SourceFolder + musicFileInfo.SourceFile;
            }
            else
            {
                filePath = musicFileInfo.DestFolder + musicFileInfo.DestFile;
            }


            // 読み込める音楽ファイルならば、ステータスバーを空にする
            string ext = Path.GetExtension(filePath).ToLower();
            // Only extensions listed in ParamService.ReadableAudioFileExt open the window; for
            // other files an open window is closed, so it no longer shows an earlier file.
            if (!string.IsNullOrEmpty(ext) && ParamService.ReadableAudioFileExt.Contains(ext))
            {
                StatusBlockMain.Text = string.Empty;
            }
            else
            {
                // 読めない音楽ファイルならば文字列検索ウィンドウを閉じて戻る
                if (this.metadataWindow != null && PresentationSource.FromVisual(this.metadataWindow) != null && !PresentationSource.FromVisual(this.metadataWindow).IsDisposed)
                {
                    this.metadataWindow.Close();
                }
                StatusBlockMain.Text = "対象ファイルではありません";
                return;
            }


            // 音楽ファイルが存在する
            if (File.Exists(filePath))
            {
                // 文字列検索ウィンドウが未作成 / 破棄済みならば作成する
                if (this.metadataWindow == null || PresentationSource.FromVisual(this.metadataWindow) == null || PresentationSource.FromVisual(this.metadataWindow).IsDisposed)
                {
                    // A closed window has no presentation source, or a disposed one, and cannot be
                    // shown again, so a new MetadataWindow is created in that case.
                    this.metadataWindow = new MetadataWindow();
                }

                // 常に更新
                this.metadataWindow.ShowEx(filePath); // ステータスバーの状態遷移は呼び出し先で行う
            }

            else // 音楽ファイル自体が存在しない
            {
                // 文字列検索ウィンドウを閉じる
                if (this.metadataWindow != null && PresentationSource.FromVisual(this.metadataWindow) != null && !PresentationSource.FromVisual(this.metadataWindow).IsDisposed)
                {
                    this.metadataWindow.Close();
                }


                string pickType = isSource ? "転送元" : "転送先";
                StatusBlockMain.Text = pickType + "ファイルにアクセスできません";
            }
        }


        // 選択移動(上に移動)ボタンクリック時
        private async void ButtonUp_Click(object sender, RoutedEventArgs e)
        {
            // 音楽ファイルリストビューのメタデータ作成中ならば、何もしない
            if (Setting.makingPreInfos)
            {
                return;
            }
            // UI操作イベント発生を確認する (作成途中で終了しないため)
            if (!Setting.UIEventEnable)
            {
                return;
            }

            // Same checks for both move buttons: no build running and no other operation holding
            // UIEventEnable false.
            UIEventBegin(sender);


            // ファイル名定義をコンボボックスのドロップリストに追加
            if (Setting.IsValidDefinition)
            {
                MyLib.AddComboBoxItem(this.ComboFilenameDef, this.FilenameDefTextBox.Text, Setting.ComboBoxDropListMaxCount);
            }


            // 配列が空ならば、戻る
            if (musicFileInfoService.MusicFileInfos.Count == 0)
            {
                UIEventEnd();
                return;
            }


            // Moving rows breaks any column sort order, so the direction marks are removed from
            // all headers.
            ResetListViewColumnNames();


            (bool hasSelection, int start, int count) = musicFileInfoService.GetConsecutiveIndex();
            // GetConsecutiveIndex returns whether any row is selected, plus the first index and
            // length of the selected block; a count of 0 is reported as a selection that is not
            // one contiguous block.
            if (!hasSelection)
            {
                _ = CustomMsgBox.Show(this, "行が選択されていません。", Setting.AppName);
                UIEventEnd();
                return;
            }
            if (count == 0)
            {
                _ = CustomMsgBox.Show(this, "連続した行を選択してください", Setting.AppName);
                UIEventEnd();
                return;
            }
            // A block that already starts at row 0 cannot move up, so only the status is cleared.
            if (start == 0) // 先頭行を選択していれば戻る
            {
                StatusBlockMain.Text = string.Empty; // エラーメッセージを消すだけ
                UIEventEnd();
                return;
            }


            // 項目を上に移動
            musicFileInfoService.MoveUpRows(start, count);


            // リストビューに反映する
            await MakeMusicFileListViewPool(MakeListView.DestPartDefinition);

            StatusBlockMain.Text = string.Empty;

            UIEventEnd();
        }


        // 選択移動(下に移動)ボタンクリック時
        private async void ButtonDown_Click(object sender, RoutedEventArgs e)
        {
            // 音楽ファイルリストビューのメタデータ作成中ならば、何もしない
            if (Setting.makingPreInfos)
            {
                return;
            }
            // UI操作イベント発生を確認する (作成途中で終了しないため)
            if (!Setting.UIEventEnable)
            {
                return;
            }

            UIEventBegin(sender);


            // ファイル名定義をコンボボックスのドロップリストに追加
            if (Setting.IsValidDefinition)
            {
                MyLib.AddComboBoxItem(this.ComboFilenameDef, this.FilenameDefTextBox.Text, Setting.ComboBoxDropListMaxCount);
            }


            // 配列が空ならば、戻る
            if (musicFileInfoService.MusicFileInfos.Count == 0)
            {
                UIEventEnd();
                return;
            }


            ResetListViewColumnNames();


            (bool hasSelection, int start, int count) = musicFileInfoService.GetConsecutiveIndex();
            if (!hasSelection)
            {
                _ = CustomMsgBox.Show(this, "行が選択されていません。または移動できません。", Setting.AppName);
                UIEventEnd();
                return;
            }
            if (count == 0)
            {
                _ = CustomMsgBox.Show(this, "連続した行を選択してください", Setting.AppName);
                UIEventEnd();
                return;
            }
            // The last row of the block is start + count - 1. For example, with 10 rows, start
            // 7 and count 3, the block ends at row 9, the last row, so it cannot move down.
            if (start + count - 1 == musicFileInfoService.MusicFileInfos.Count - 1) // 最終行を選択していれば戻る
            {
                StatusBlockMain.Text = string.Empty; // エラーメッセージを消すだけ
                UIEventEnd();
                return;
            }


            // 項目を下に移動
            musicFileInfoService.MoveDownRows(start, count);
            await MakeMusicFileListViewPool(MakeListView.DestPartDefinition);

            StatusBlockMain.Text = string.Empty;

            UIEventEnd();
        }


        // リストビューカラム名を、降順・昇順記号なしとする
        private void ResetListViewColumnNames()
        {
            // GridView does not offer its header controls publicly, so the non-public
            // HeaderRowPresenter of GridView and ActualColumnHeaders of GridViewHeaderRowPresenter
            // are read by reflection. Header i receives ColumnNames[i], so ColumnNames must list
            // the columns in header order with at least as many entries as there are headers.
            BindingFlags bindFlags = BindingFlags.Instance | BindingFlags.NonPublic;

            object headerRowPresenter = typeof(GridView).GetProperty("HeaderRowPresenter", bindFlags).GetValue(MusicFileListView.View);
            var columnHeaders = (List<GridViewColumnHeader>)typeof(GridViewHeaderRowPresenter).GetProperty("ActualColumnHeaders", bindFlags).GetValue(headerRowPresenter);
            for (int i = 0; i < columnHeaders.Count; i++)
            {
                columnHeaders[i].Content = Setting.ColumnNames[i];
            }
        }


        // Pick対象としないファイルも表示する 設定時
        private async void CheckBoxDisplayAllFiles_Checked(object sender, RoutedEventArgs e)
        {
            // The choice is written into pStrage at once, before the full rebuild that applies it.
            if (!Setting.UIEventEnable)
            {
                return;
            }
            UIEventBegin(sender);


            // パラメータ更新
            ParamService.pStrage.DisplayAllFiles = true;

            // 転送作成結果メッセージ一覧、行数表示する
            await MakeMusicFileListViewPool(MakeListView.All);

            UIEventEnd();
        }

        // Pick対象としないファイルも表示する 解除時
        private async void CheckBoxDisplayAllFiles_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!Setting.UIEventEnable)
            {
                return;
            }
            UIEventBegin(sender);


            // パラメータ更新
            ParamService.pStrage.DisplayAllFiles = false;

            // 転送作成結果メッセージ一覧、行数表示する
            await MakeMusicFileListViewPool(MakeListView.All);

            UIEventEnd();
        }


        // サブフォルダーを含む 設定時
        private async void CheckBoxIncludeSubFolder_Checked(object sender, RoutedEventArgs e)
        {
            if (!Setting.UIEventEnable)
            {
                return;
            }
            UIEventBegin(sender);


            // パラメータ更新
            ParamService.pStrage.IncludeSubFolder = true;

            // 転送作成結果メッセージ一覧、行数表示する
            await MakeMusicFileListViewPool(MakeListView.All);

            UIEventEnd();
        }

        // サブフォルダーを含む 解除時
        private async void CheckBoxIncludeSubFolder_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!Setting.UIEventEnable)
            {
                return;
            }
            UIEventBegin(sender);


            // パラメータ更新
            ParamService.pStrage.IncludeSubFolder = false;

            // 転送作成結果メッセージ一覧、行数表示する
            await MakeMusicFileListViewPool(MakeListView.All);

            UIEventEnd();
        }


        // オプションボタンクリック
        private async void ButtonOption_Click(object sender, RoutedEventArgs e)
        {
            // UI操作イベントが発生可能でなければ、何もしない
            if (!Setting.UIEventEnable)
            {
                return;
            }

            UIEventBegin(sender);

            await ShowOption(this);

            UIEventEnd();
        }


        // オプションウィンドウ表示
        private async Task ShowOption(MainWindow mainWindow)
        {
            // A definition marked valid is put into the drop list before the dialog opens.
            if (Setting.IsValidDefinition)
            {
                MyLib.AddComboBoxItem(ComboFilenameDef, FilenameDefTextBox.Text, Setting.ComboBoxDropListMaxCount);
            }


            // ShowDialog returns true only when the dialog set its DialogResult to true; any other
            // result leaves the list and the conversion label as they are.
            var result = new OptionWindow(mainWindow).ShowDialog();
            if (result == true)
            {
                // 新しいオプション設定で、再度表示し直し
                await MakeMusicFileListViewPool(MakeListView.DestPartDefinition);

                // 書き出し時の変換形式を表示する
                StatusBlockConvert.Text = ParamService.pStrage.MusicConvertFormat == ParamService.MusicConvertFormatDefault ? string.Empty : ParamService.AudioFormatToStrDic[ParamService.pStrage.MusicConvertFormat] + "へ変換";
            }
        }


        // 再構築ボタンクリック
        private async void ButtonReMake_Click(object sender, RoutedEventArgs e)
        {
            // UI操作イベントが発生可能でなければ、何もしない
            if (!Setting.UIEventEnable)
            {
                return;
            }

            UIEventBegin(sender);

            await MakeMusicFileListViewPool(MakeListView.All);

            UIEventEnd();
        }


        // 書き出しボタンクリック
        private async void ButtonExec_Click(object sender, RoutedEventArgs e)
        {
            // One button both starts and stops an export, chosen by its caption: with execWriteStr
            // it starts ExecExport, which does its own guard checks, and otherwise it requests a
            // stop.
            if ((string)ButtonExec.Content == execWriteStr)
            {
                await ExecExport();
            }
            else
            {
                // The button stays disabled until the export's "Break" or "End" report calls
                // UIEventEndEx; the status warns that stopping can take a while.
                ButtonExec.IsEnabled = false;
                StatusBlockMain.Text = $"中断しています(場合によっては数分かかります)...";
                Setting.BreakWriteProcess = true;
            }
        }
    }
}
