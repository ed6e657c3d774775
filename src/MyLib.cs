/*
 * Helper routines shared by the windows: two searches of a WPF visual tree, a nested dispatcher
 * loop that lets pending UI work run, most-recently-used handling for combo box lists, launching
 * Explorer on a path, and file system create and delete calls that wait until the change is
 * visible. The methods keep no state of their own and do not call one another, except that
 * GetChildVisual calls itself. The file system helpers report failure as a false return instead of
 * throwing, while OpenFolder reports failure to the user through CustomMsgBox.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows.Controls;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace PLMusicFileCollecter
{
	public static class MyLib
	{
		/// <summary>
		/// ビジュアルツリーからT型の子ビジュアルを返す
		/// キャストして目的の要素にする
		/// </summary>
		/// <typeparam name="T">Visual型</typeparam>
		/// <param name="visual">parentにする既存のVisual</param>
		/// <returns>T型の子ビジュアル</returns>
		public static Visual GetChildVisual<T>(Visual visual)
		{
			// The search is depth-first and pre-order, so the given visual itself is returned when
			// it already is a T, and otherwise the first T met while descending child by child;
			// the caller casts the result.
			if (visual is T) return visual;

			// 以下、目的型でなかった場合の検索処理
			// 最初に求めた子要素の数をchildCountに保存
			int childCount = VisualTreeHelper.GetChildrenCount(visual);

			// もし、子要素数0であれば検索終了
			if (childCount == 0) return null;

			// 子要素が0でないならば引き続き子要素検索
			// 子要素群其々に対して再帰的に再度当メソッドを呼び出して目的要素を検索を行う
			for (int i = 0; i < childCount; i++)
			{
				// ビジュアルツリーから 0 から childCount までのビジュアル要素を一つづつ取得し、
				// Visual 型の別名 vis に代入
				Visual vis = (Visual)VisualTreeHelper.GetChild(visual, i);

				//子ビジュアルが目的型ではなかった場合、孫ビジュアルの検索を開始
				if (vis is T) return vis;
				// A null from the recursive call fails the check below, so the loop moves on to
				// the next sibling instead of stopping.
				Visual tempVis = GetChildVisual<T>(vis);
				if (tempVis is T)
					return tempVis;
			}

			// もし目的型がどれも適合しなかった場合、
			// つまり存在しなかったならばnullを返す
			return null;
		}


		/// <summary>
		/// ビジュアルツリーから目的名検索して返す(全探査)
		/// </summary>
		public static FrameworkElement FindByName(string name, FrameworkElement root)
		{
			// An explicit stack replaces recursion; children are pushed in order, so the last
			// child of an element is examined first, and the first element found with a matching
			// Name is returned.
			var stack = new Stack<FrameworkElement>();
			stack.Push(root);
			while (stack.Count > 0)
			{
				var current = stack.Pop();
				if (current.Name == name)
				{
					return current;
				}
				var count = VisualTreeHelper.GetChildrenCount(current);
				for (var i = 0; i < count; i++)
				{
					var child = VisualTreeHelper.GetChild(current, i);
					// Children that are not FrameworkElement are skipped together with everything
					// beneath them.
					if (child is FrameworkElement fe)
					{
						stack.Push(fe);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// ウィンドウを更新させる(画面待受状態にする)
		/// </summary>
		public static void DoEvents()
		{
			try
			{
				// PushFrame runs a nested message loop until the frame's Continue is set to false.
				var frame = new DispatcherFrame();
				var callback = new DispatcherOperationCallback(obj =>
				{
					((DispatcherFrame)obj).Continue = false;
					return null;
				});
				// Background priority is lower than input and rendering, so the callback that ends
				// the frame runs only after that queued work has been processed.
				Dispatcher.CurrentDispatcher.BeginInvoke(
					DispatcherPriority.Background, callback, frame);
				Dispatcher.PushFrame(frame);
			}
			catch(Exception)
			{ }
		}

		internal static bool DeleteComboBoxItem(ComboBox comboBox, Func<string, string, MessageBoxResult> ShowConfirm)
		{
			if (comboBox.Items.Count == 0) { return false; }
			// The confirmation shows the current combo box text; nothing is removed unless the
			// answer is OK and an item is selected, so the call returns false without a selection
			// even after confirming.
			if (ShowConfirm("\"" + comboBox.Text + "\"\n\nをリストから削除します。よろしいですか？","項目の削除") == MessageBoxResult.OK && comboBox.SelectedIndex >= 0)
			{
				comboBox.Items.RemoveAt(comboBox.SelectedIndex);
				comboBox.SelectedItem = null;
				comboBox.Text = string.Empty;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Keeps the list in most-recently-used order, capped at maxCount: with items a, b, c,
		/// adding b gives b, a, c; with maxCount 3, adding d gives d, a, b, c and then the entry at
		/// index 3 is dropped.
		/// </summary>
		internal static void AddComboBoxItem(ComboBox comboBox, string item, int maxCount)
		{
			if (string.IsNullOrEmpty(item)) { return; }

			if (comboBox.Items.Contains(item))
			{
				// Items are read as strings; an item already at the top is left alone so the
				// selection is not reset.
				if ((string)comboBox.Items[0] == item)
				{
					return;
				}
				else
				{
					comboBox.Items.Remove(item);
				}
			}

			comboBox.Items.Insert(0, item);
			comboBox.SelectedIndex = 0;

			if (comboBox.Items.Count > maxCount)
			{
				comboBox.Items.RemoveAt(maxCount);
			}
		}

		internal static void OpenFolder(Window owner,string folderPath, string itemName)
		{
			string item, folder, target, quotedTarget, quotedFolder;

			if (string.IsNullOrWhiteSpace(folderPath))
			{
				CustomMsgBox.Show(owner, "フォルダーが開けません", "メッセージ");
				return;
			}

			folder = folderPath.Trim(' ');

			if (string.IsNullOrEmpty(itemName))
				item = string.Empty;
			else
				item = itemName.Trim(' ');

			try
			{
				// itemName is a name inside folderPath. When it exists, Explorer opens folderPath
				// with that item selected. Otherwise Explorer falls back to opening folderPath itself.
				target = Path.Combine(folder, item);
				// Explorer receives the path inside one argument string, so a path with spaces is
				// wrapped in quotes to keep it in one piece.
				if (target.Contains(" "))
				{
					quotedTarget = "\"" + target + "\"";
				}
				else
				{
					quotedTarget = target;
				}
				if (folder.Contains(" "))
				{
					quotedFolder = "\"" + folder + "\"";
				}
				else
				{
					quotedFolder = folder;
				}

				// With an existing item Explorer opens the folder with that item highlighted; with
				// an empty item the folder path itself is opened.
				if (Directory.Exists(target) || File.Exists(target))
				{
					if (item.Length > 0)
						Process.Start("explorer.exe", "/select," + quotedTarget);
					else
						Process.Start("explorer.exe", quotedTarget);
				}
				else if (Directory.Exists(folder))
				{
					Process.Start("explorer.exe", quotedFolder);
				}
				else
				{
					CustomMsgBox.Show(owner, "フォルダーが存在しません", "メッセージ");
				}
			}
			catch (Exception ex)
			{
				CustomMsgBox.Show(owner, "フォルダーが開けません" + "\n\n" + ex.Message, "メッセージ");
			}
		}

		/// <summary>
		/// フォルダーを作成する
		/// </summary>
		/// <param name="folderPath">フォルダー</param>
		/// <returns>成功true</returns>
		internal static bool CreateFolder(string folderPath)
		{
			try
			{
				// Create does nothing when the folder already exists, so an existing folder also
				// yields true.
				var di = new DirectoryInfo(folderPath);
				di.Create();
				// DirectoryInfo caches its state, so Refresh is needed for the loop to see the
				// folder appear.
				while (!di.Exists)
				{
					di.Refresh();
				}
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// フォルダーが空なら削除を繰り返す
		/// </summary>
		/// <param name="folderPath">対象フォルダー</param>
		/// <param name="baseFolder">削除してよいフォルダーの起点</param>
		/// <returns>成功true</returns>
		internal static bool DeleteEmptyFolder(string folderPath, string baseFolder)
		{
			// The trailing backslash makes the comparison with path below exact. "C:\a" and
			// "C:\a\" are treated as the same base folder.
			var baseFolder2 = baseFolder.EndsWith("\\") ? baseFolder : baseFolder + "\\";
			// Walks upward from folderPath, deleting each empty folder, and stops with true at the
			// base folder or at the first folder that still has content, or with false on any
			// exception. Example: "C:\base\a\b" with base "C:\base" deletes b, then a if it became
			// empty, then stops at "C:\base\".
			var path = string.Copy(folderPath);
			string parentFolder = string.Empty;

			while (true)
			{
				try
				{
					if(!path.EndsWith("\\")) { path = path + "\\"; }
					// The comparison is an exact, case-sensitive string match, so the base folder
					// must be written the same way as the start of folderPath.
					if (path == baseFolder2) { return true; }
					// Dropping the trailing backslash and cutting after the previous one yields
					// the parent with its own trailing backslash, for example "C:\base\a\" from
					// "C:\base\a\b\".
					parentFolder = path.Substring(0, path.Length - 1);
					var slash = parentFolder.LastIndexOf('\\');
					parentFolder = parentFolder.Substring(0, slash + 1);

					var di = new DirectoryInfo(path);
					// Only the first entry is requested, so a large folder is not listed in full
					// just to learn that it is not empty.
					if (di.EnumerateFileSystemInfos().FirstOrDefault() == null)
					{
						di.Delete(recursive:false);
						while (di.Exists)
						{
							di.Refresh();
						}
					}
					else
					{
						return true;
					}
					path = parentFolder;
				}
				catch(Exception)
				{
					return false;
				}
			}
		}

		/// <summary>
		/// ファイルを削除する
		/// </summary>
		/// <param name="filePath">ファイルパス</param>
		/// <returns>成功したらtrue</returns>
		internal static bool DeleteFile(string filePath)
		{
			try
			{
				var fi = new FileInfo(filePath);
				fi.Delete();
				// Polls until FileInfo reports the file gone; a file that did not exist also
				// yields true, since Delete does not throw for it.
				while (fi.Exists)
				{
					fi.Refresh();
				}
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

	}
}
