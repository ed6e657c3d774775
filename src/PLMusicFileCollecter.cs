/*
 * Declares the enums for music tags, file formats, sort direction, overwrite modes and list views,
 * plus a NativeMethods class of Win32 declarations. Those declarations cover finding, showing and
 * focusing windows, reading and moving window rectangles, installing a thread-local CBT hook, and
 * opening the shell properties dialog. A hook sequence would read the module handle with
 * GetWindowLong, install the hook with SetWindowsHookEx on the current thread, pass events on with
 * CallNextHookEx, and remove it with UnhookWindowsHookEx. Values for ShowWindow come from the SW
 * enum.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Security.Cryptography;
using Markdig;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace PLMusicFileCollecter
{
    internal enum UnitType
    {
        /// <summary>
        /// Members have no explicit values, so they number from 0 in declaration order and text is
        /// the default. Inserting or reordering members changes any number that was already saved,
        /// such as Newtonsoft output without a string converter.
        /// </summary>
        text, title, album, artist, albumartist, composer, comment, genre, year, tracknum, tracktotal, discnum, disctotal, filename, extension, fileupdate, now, serial
    }
    /// <summary>
    /// 音声ファイルの種類
    /// </summary>
    internal enum MusicFormat
    {
        /// <summary>
        /// NONE and OTHER are separate members, so a check for one does not match the other.
        /// </summary>
        MP3, FLAC, WAV, AAC, ALAC, OTHER, NONE
    }
    /// <summary>
    /// 画像ファイルの種類
    /// </summary>
    internal enum PicFormat
    {
        Jpg, Png, Other, None
    }
    /// <summary>
    /// 画像・動画判定
    /// </summary>
    internal enum PicVideoStatus
    {
        ContainsPic, ContainsNoPic, Video, Error
    }
    /// <summary>
    /// プレイリストかフォルダか
    /// </summary>
    internal enum ContentType
    {
        Playlist, Folder
    }
    /// <summary>
    /// The values 1 and -1 let a caller multiply a comparison result to flip the order. For
    /// example, CompareTo returning 1 times Descending gives -1.
    /// </summary>
    public enum Direction
    {
        Ascending = 1, Descending = -1
    }
    public enum MakeListView
    {
        None, All, DestPartBase, DestPartDefinition
    }
    public enum OverWrite
    {
        /// <summary>
        /// No is 0, so a default-initialized OverWrite field or setting reads as No.
        /// </summary>
        No, AddNum, Yes, Ignore
    }
    public enum TagEnum
    {
        /// <summary>
        /// TagEnum is numbered separately from UnitType, so casting between the two maps members by
        /// position, not by name. For example, TagEnum.Title is 0 but UnitType 0 is text.
        /// </summary>
        Title, Album, Artists, AlbumArtists, Composers, Comment, Genres, Year, TrackTotal, TrackNum, DiscTotal, DiscNum
    }
    /// <summary>
    /// SW_の列挙型定義
    /// </summary>
    public enum SW
    {
        /// <summary>
        /// These numbers match the nCmdShow values that ShowWindow expects. Because ShowWindow
        /// takes an int, a caller passes (int)SW.RESTORE, which is 9.
        /// </summary>
        HIDE = 0, SHOWNORMAL = 1, SHOWMINIMIZED = 2, SHOWMAXIMIZED = 3,
        SHOWNOACTIVATE = 4, SHOW = 5, MINIMIZE = 6, SHOWMINNOACTIVE = 7,
        SHOWNA = 8, RESTORE = 9, SHOWDEFAULT = 10
    }

    /// <summary>
    /// Win32APIのメソッド群
    /// </summary>
    static class NativeMethods
    {
        #region 構造体定義
        /// <summary>
        /// Filled through GetWindowRect's out parameter in screen pixels. Width is Right minus
        /// Left, so Left 100 and Right 500 give 400. Field order must stay Left, Top, Right, Bottom
        /// to match the native layout.
        /// </summary>
        internal struct RECT
        {
            internal int Left, Top, Right, Bottom;
            /// <summary>
            /// The constructor lets callers build a rectangle directly instead of only receiving
            /// one from GetWindowRect.
            /// </summary>
            internal RECT(int left, int top, int right, int bottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
            }
        }
        /// <summary>
        /// フック プロシージャの CallWndProc フック テーブルのアプリケーション定義またはライブラリ定義コールバック関数 <br />
        /// スレッドのウィンドウ プロシージャに送られる前に、メッセージがウィンドウ プロシージャによってまだ処理されていないときに、ウィンドウ メッセージを調べることができます <br />
        /// https://learn.microsoft.com/ja-jp/windows/win32/api/winuser/nc-winuser-hookproc
        /// </summary>
        /// <param name="nCode"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        internal delegate nint HOOKPROC(int nCode, nint wParam, nint lParam);
        #endregion

        #region DLLのインポート
        #region User32
        /// <summary>
        /// FindWindow returns zero when no window matches, so callers check the result before
        /// passing it to IsWindow or ShowWindow.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern nint FindWindow(string lpClassName, string lpWindowName);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool IsWindow(nint hWnd);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool IsWindowVisible(nint hWnd);
        /// <summary>
        /// GetLastActivePopup returns the handle it was given when the window owns no active popup,
        /// so its result can go straight to SetForegroundWindow.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern nint GetLastActivePopup(nint hWnd);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern int ShowWindow(nint hWnd, int nCmdShow);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(nint hWnd);

        /// <summary>
        /// ウィンドウ LONG 値を取得<br />
        /// <a href="https://learn.microsoft.com/ja-jp/windows/win32/api/WinUser/nf-winuser-getwindowlongw">GetWindowLong 関数 (winuser.h) - Win32 apps</a>
        /// </summary>
        /// <param name="hWnd">ダイアログボックスのハンドル</param>
        /// <param name="nIndex">取得する値のオフセット</param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern nint GetWindowLong(nint hWnd, int nIndex);
        /// <summary>
        /// This gives the thread id for SetWindowsHookEx, which limits the hook to windows created
        /// on the calling thread.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        internal static extern nint GetCurrentThreadId();
        /// <summary>
        /// フック プロシージャをフック チェーンにインストールするアプリケーション定義またはライブラリ定義関数<br />
        /// https://learn.microsoft.com/ja-jp/windows/win32/api/winuser/nf-winuser-setwindowshookexa
        /// </summary>
        /// <param name="idHook">フック プロシージャのタイプ</param>
        /// <param name="lpfn">フック プロシージャへのポインター</param>
        /// <param name="hInstance">フック プロシージャのインスタンス ハンドル</param>
        /// <param name="threadId">フック プロシージャに関連付けられているスレッドの識別子</param>
        /// <returns>取得したフック プロシージャのハンドル</returns>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern nint SetWindowsHookEx(int idHook, HOOKPROC lpfn, nint hInstance, nint threadId);
        /// <summary>
        /// フック プロシージャをフック チェーンのから削除するアプリケーション定義またはライブ ラリ定義関数<br />
        /// https://learn.microsoft.com/ja-jp/windows/win32/api/winuser/nf-winuser-unhookwindowshookex
        /// </summary>
        /// <param name="hHook">フック プロシージャへのハンドル</param>
        /// <returns>解放に成功したかの判定</returns>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern bool UnhookWindowsHookEx(nint hHook);
        /// <summary>
        /// 現在のフック プロシージャをフック チェーン内の次のフック プロシージャに渡すアプリケーション定義またはライブラリ定義関数<br />
        /// https://learn.microsoft.com/ja-jp/windows/win32/api/winuser/nf-winuser-callnexthookex
        /// </summary>
        /// <param name="hHook">現在フックしているフック プロシージャ。このパラメーターは無視されます</param>
        /// <param name="nCode">フック プロシージャに渡すフック コード</param>
        /// <param name="wParam">追加のフック依存情報</param>
        /// <param name="lParam">追加のフック依存情報</param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern nint CallNextHookEx(nint hHook, int nCode, nint wParam, nint lParam);
        /// <summary>
        /// 子、ポップアップ、またはトップレベルのウィンドウのサイズ、位置、および Z オーダーを変更<br />
        /// https://learn.microsoft.com/ja-jp/windows/win32/api/winuser/nf-winuser-setwindowpos
        /// </summary>
        /// <param name="hWnd">ウィンドウのハンドル</param>
        /// <param name="hWndInsertAfter">Z順序内の前のウィンドウのハンドル</param>
        /// <param name="X">ウィンドウのクライアント座標で指定されたウィンドウの左側の新しい位置</param>
        /// <param name="Y">クライアント座標で指定されたウィンドウの上端の新しい位置</param>
        /// <param name="cx">ウィンドウの幅（ピクセル単位）</param>
        /// <param name="cy">ウィンドウの高さ（ピクセル単位）</param>
        /// <param name="uFlags">サイズと位置を制御するフラグのセット</param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern bool SetWindowPos(nint hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
        /// <summary>
        /// ダイアログボックスの座標を取得（Left,Top,Right,Bottomの順に値が格納された）<br />
        /// https://learn.microsoft.com/ja-jp/windows/win32/api/winuser/nf-winuser-getwindowrect
        /// </summary>
        /// <param name="hWnd">ダイアログボックスのハンドル</param>
        /// <param name="lpRect">四隅の座標を格納するアドレス</param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern bool GetWindowRect(nint hWnd, out RECT lpRect);
        #endregion

        #region Shell32
        /// <summary>
        /// Both strings are marshalled as UTF-16 pointers. With SHOP_FILEPATH, pszObjectName is the
        /// full file path, and pszPropertyPage can name a page or be null for the default one.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("shell32.dll")]
        internal static extern bool SHObjectProperties(nint hwnd, uint shopObjectType, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pszObjectName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pszPropertyPage);
        /// <summary>
        /// The three SHOP values are separate bits that select how SHObjectProperties reads
        /// pszObjectName.
        /// </summary>
        internal const uint SHOP_PRINTERNAME = 0x00000001;
        internal const uint SHOP_FILEPATH = 0x00000002;
        internal const uint SHOP_VOLUMEGUID = 0x00000004;
        #endregion
        #endregion
        #region 定数定義
        /// <summary>
        /// Passing -6 to GetWindowLong returns the window's module instance handle, the kind of
        /// value SetWindowsHookEx takes as hInstance.
        /// </summary>
        internal const int GWL_HINSTANCE = -6;
        /// <summary>
        /// WH_CBT hooks get nCode HCBT_ACTIVATE just before a window is activated, with wParam
        /// holding that window's handle. The HOOKPROC delegate must stay referenced until the hook
        /// is removed, or the garbage collector may free it while native code still calls it.
        /// </summary>
        internal const int WH_CBT = 5;
        internal const int HCBT_ACTIVATE = 5;
        /// <summary>
        /// ORing SWP_NOSIZE, SWP_NOZORDER and SWP_NOACTIVATE gives 0x15, which makes SetWindowPos
        /// only move the window. Size, Z order and focus stay unchanged, and hWndInsertAfter is
        /// ignored.
        /// </summary>
        internal const int SWP_NOSIZE = 0x0001;
        internal const int SWP_NOZORDER = 0x0004;
        internal const int SWP_NOACTIVATE = 0x0010;
        #endregion

    }
}
