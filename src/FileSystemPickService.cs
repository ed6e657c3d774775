/*
 * Wraps the Windows Forms open-file and folder-browser dialogs so the user can choose a playlist
 * file or a folder, each starting from the current value. Both return the chosen path only when it
 * differs from the one passed in, and "" on cancel or no change.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace PLMusicFileCollecter
{
    public static class FileSystemPickService
    {
        // プレイリスト選択処理
        public static string PickPlaylist(string playlistName)
        {
            var currentFileName = string.IsNullOrWhiteSpace(playlistName) ? "" : Path.GetFileName(playlistName);
            var currentDirName = string.IsNullOrWhiteSpace(playlistName) ? "" : Path.GetDirectoryName(playlistName);
            // GetDirectoryName gives null for a root path such as "C:\", so the root itself
            // becomes the start folder; a bare file name gives "" and, like blank input, falls
            // back to the Personal special folder.
            if (currentDirName is null)
            {
                currentDirName = Path.GetPathRoot(playlistName)!;
                if (string.IsNullOrEmpty(currentDirName))
                {
                    currentDirName = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
            }
            else if (currentDirName == "")
            {
                currentDirName = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                currentDirName += @"\";
            }

            using var ofd = new OpenFileDialog
            {
                InitialDirectory = currentDirName,
                FileName = currentFileName,
                Filter = "プレイリスト (*.m3u;*.m3u8)|*.m3u;*.m3u8|全てのファイル (*.*)|*.*",
                FilterIndex = 1,
                Multiselect = false,
                RestoreDirectory = true,
                Title = "プレイリストの選択",
            };

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                // Choosing the same file as before returns "" just like a cancel, so callers
                // cannot tell the two apart.
                if (ofd.FileName == playlistName)
                {
                    return "";
                }

                return ofd.FileName;
            }

            return "";
        }

        // フォルダー選択処理
        public static string PickFolder(string folderPath)
        {
            using var fbd = new FolderBrowserDialog
            {
                Description = "フォルダーの選択",
                SelectedPath = Directory.Exists(folderPath) ? folderPath : Environment.GetFolderPath(Environment.SpecialFolder.Personal),
            };

            if (fbd.ShowDialog() == DialogResult.OK)
            {
                // Same rule as PickPlaylist: an unchanged selection returns "".
                if (fbd.SelectedPath == folderPath)
                {
                    return "";
                }

                return fbd.SelectedPath;
            }

            return "";
        }
    }
}
