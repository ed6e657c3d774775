/*
 * Fills a modal About box with the application name, the file version of the running executable
 * and a fixed list of bundled libraries and their licenses. The OK button closes the box.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PLMusicFileCollecter
{
    /// <summary>
    /// VersionWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class VersionWindow : Window
    {
        public VersionWindow(MainWindow mainWindow)
        {
            InitializeComponent();
            this.Owner = mainWindow;

            LabelAppName.Content = Setting.AppName;
            // The version is read from the file version resource of the executing assembly's file,
            // not from the assembly version.
            System.Diagnostics.FileVersionInfo fileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            this.TextBoxVersion.Text = string.Format("Version {0}.{1}.{2}\r\nCopyright(c) 2020 Y.S.",
                                                          fileVersion.FileMajorPart,
                                                          fileVersion.FileMinorPart,
                                                          fileVersion.FileBuildPart);

            // This is fixed text listing Markdig, mp4v2, Newtonsoft.Json, TagLib# and FFmpeg with
            // their licenses. It is not generated from the project's references, so an added or
            // removed library must be changed here by hand.
            TextBoxLibrary.Text = "使用ライブラリ\r\n\r\n" +
                                  "Markdig\r\n" +
                                  "(BSD-2-Clause License)\r\n" +
                                  "https://github.com/lunet-io/markdig\r\n" +
                                  "Copyright (c) 2018-2019, Alexandre Mutel\r\n" +
                                  "              All rights reserved.\r\n\r\n" +
                                  "mp4v2(mp4art.exe)\r\n" +
                                  "(MOZILLA PUBLIC LICENSE Version 1.1)\r\n" +
                                  "https://github.com/pcwalton/mp4v2\r\n\r\n" +
                                  "Newtonsoft.Json\r\n" +
                                  "(The MIT License)\r\n" +
                                  "https://www.newtonsoft.com/json\r\n" +
                                  "Copyright (c) 2007 James Newton-King\r\n\r\n" +
                                  "TagLib#\r\n" +
                                  "(GNU LESSER GENERAL PUBLIC LICENSE Version 2.1)\r\n" +
                                  "https://github.com/mono/taglib-sharp\r\n\r\n" +
                                  "Zeranoe FFmpeg Builds(ffmpeg.exe, ffprobe.exe)\r\n" +
                                  "(GNU LESSER GENERAL PUBLIC LICENSE Version 3)\r\n" +
                                  "http://ffmpeg.zeranoe.com/builds/\r\n" +
                                  "Copyright (c) 2020 Kyle Schwarz\r\n" +
                                  "\r\n" +
                                  "";
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
