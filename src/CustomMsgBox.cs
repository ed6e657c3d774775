/*
 * Shows a WPF message box centred over its owner window. Show installs a CBT hook for the current
 * thread and then calls MessageBox.Show. When the box is about to be activated, HookProc moves it
 * over the owner and removes the hook. The static fields carry the owner handle, the hook handle
 * and the delegate from Show into that callback.
 */
using System.Windows;
using System.Windows.Interop;

namespace PLMusicFileCollecter
{
    /// <summary>
    /// オーナーウィンドウの中央に表示するメッセージボックス
    /// </summary>
    static class CustomMsgBox
    {
        private static nint hHook;
        private static nint ownerHandle;
        /// <summary>
        /// Kept referenced while the hook is installed, so the garbage collector cannot free it.
        /// </summary>
        private static NativeMethods.HOOKPROC hookProc;

        internal static MessageBoxResult Show(Window owner, string text, string caption)
        {
            // Uses an OK button, no icon and no preset default result.
            return Show(owner, text, caption, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
        }

        internal static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            ownerHandle = new WindowInteropHelper(owner).Handle;
            hookProc = HookProc;
            // Hooking only the current thread limits the callback to windows of this thread, where
            // MessageBox.Show creates the box.
            hHook = NativeMethods.SetWindowsHookEx(NativeMethods.WH_CBT, hookProc, NativeMethods.GetWindowLong(ownerHandle, NativeMethods.GWL_HINSTANCE), NativeMethods.GetCurrentThreadId());

            return MessageBox.Show(owner, text, caption, button, icon, defaultResult);
        }

        // メッセージボックスがアクティブになる直前に、オーナーの中央へ移動してフックを外す
        private static nint HookProc(int nCode, nint wParam, nint lParam)
        {
            if (nCode == NativeMethods.HCBT_ACTIVATE)
            {
                if (NativeMethods.GetWindowRect(ownerHandle, out NativeMethods.RECT ownerRect) && NativeMethods.GetWindowRect(wParam, out NativeMethods.RECT boxRect))
                {
                    // The box is centred on the owner. An owner at Left 100 that is 800 wide, with
                    // a box 400 wide, gives x = 100 + (800 - 400) / 2 = 300, and y is found the
                    // same way.
                    int x = ownerRect.Left + ((ownerRect.Right - ownerRect.Left) - (boxRect.Right - boxRect.Left)) / 2;
                    int y = ownerRect.Top + ((ownerRect.Bottom - ownerRect.Top) - (boxRect.Bottom - boxRect.Top)) / 2;
                    NativeMethods.SetWindowPos(wParam, 0, x, y, 0, 0, (uint)(NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOZORDER | NativeMethods.SWP_NOACTIVATE));
                }
                // The hook comes off at the first activation, even when the box could not be
                // moved, so later activations are left alone.
                NativeMethods.UnhookWindowsHookEx(hHook);
            }

            return NativeMethods.CallNextHookEx(hHook, nCode, wParam, lParam);
        }
    }
}
