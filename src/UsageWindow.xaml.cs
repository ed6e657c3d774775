/*
 * Shows the usage guide in an embedded browser. The first time it opens, it converts the Markdown
 * file to HTML with Markdig. It then navigates to the HTML and restores the saved scroll offsets
 * once the page has loaded. On close it saves the window bounds to ParamService.pStrage and the
 * scroll offsets to Setting, and it clears Setting.usageWindow.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace PLMusicFileCollecter
{
    /// <summary>
    /// UsageWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class UsageWindow : Window
    {
        /// <summary>
        /// Set only when the HTML conversion fails, so that Window_Closing does not save the bounds
        /// and scroll offsets of a window that never showed a page.
        /// </summary>
        bool errorFlag = false;

        public UsageWindow()
        {
            InitializeComponent();
            // Position and size are restored from the rectangle that Window_Closing stored last
            // time.
            this.Left = ParamService.pStrage.UsageWindowRect.RectLeft;
            this.Top = ParamService.pStrage.UsageWindowRect.RectTop;
            this.Width = ParamService.pStrage.UsageWindowRect.RectWidth;
            this.Height = ParamService.pStrage.UsageWindowRect.RectHeight;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if(!Setting.MadeUsageHtml)
            {
                try
                {
                    string mdText = File.ReadAllText(Setting.UsageMdPath);
                    using (StreamWriter sw = File.CreateText(Setting.UsageHtmlPath))
                    {
                        Markdig.Markdown.ToHtml(mdText, sw);
                        // The flag is set only after ToHtml finishes without an exception, so a
                        // failed attempt is retried the next time the window opens.
                        Setting.MadeUsageHtml = true;
                    }
                }
                catch(Exception ex)
                {
                    CustomMsgBox.Show(this, "使用方法が表示できません", Setting.AppName);
                    errorFlag = true;
                    // Closing on failure sets errorFlag so Window_Closing skips saving the
                    // window rectangle and scroll position. The closed window gets no page.
                    this.Close();
                    Mouse.OverrideCursor = null;
                    return;
                }
            }
            string prefix = string.Empty;
            if (Setting.UsageHtmlPath.Substring(1, 2) == @":\")
            {
                prefix = Setting.UsageHtmlPath.Substring(0, 1).ToLower();
            }
            string refinedPath;
            if (prefix != string.Empty)
            {
                refinedPath = @"file://127.0.0.1/" + prefix + "$/" + Setting.UsageHtmlPath.Substring(3);
            }
            else
            {
                refinedPath = Setting.UsageHtmlPath;
            }
            Browser.Source = new Uri(refinedPath);

            Mouse.OverrideCursor = null;
            this.Cursor = Cursors.Arrow;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Setting.usageWindow = null;
            if (errorFlag) return;
            // The window returns to the normal state first, so the saved rectangle holds the
            // restored bounds rather than the minimized or maximized ones.
            if (WindowState == WindowState.Minimized || WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            ParamService.pStrage.UsageWindowRect = (Left, Top, this.Width, this.Height);
            StoreScrollPos();
        }

        private void Browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            SetScrollPos();
            Browser.Focus(); // フォーカスを得ないとスクロールしない
        }

        private void StoreScrollPos()
        {
            try
            {
                // The offsets come from script functions in the page. If a call fails, both
                // offsets are reset to "0".
                Setting.UsageScrollTop = Browser.InvokeScript("GetVerticalScrollPosition").ToString();
                Setting.UsageScrollLeft = Browser.InvokeScript("GetHorizontalScrollPosition").ToString();
            }
            catch (Exception ex)
            {
                Setting.UsageScrollTop = "0";
                Setting.UsageScrollLeft = "0";
            }
        }

        private void SetScrollPos()
        {
            try
            {
                // Errors are ignored here, so a page without these functions still opens at the
                // top.
                Browser.InvokeScript("SetVerticalScrollPosition", Setting.UsageScrollTop);
                Browser.InvokeScript("SetHorizontalScrollPosition", Setting.UsageScrollLeft);
            }
            catch (Exception ex)
            {
            }
        }
    }
}
