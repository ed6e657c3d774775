/*
 * Shows the given header and, when ExportService.UndoErrorLog is not empty, that log text, in a
 * window owned by the given parent window.
 */
using System.Windows;
using System.Windows.Controls;

namespace PLMusicFileCollecter
{
    /// <summary>
    /// LogWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class LogWindow : Window
    {
        public LogWindow(Window parent, string header)
        {
            InitializeComponent();
            this.Owner = parent;
            TextBoxHeader.Text = header;
            if(ExportService.UndoErrorLog.Length>0)
            {
                TextBoxLog.Text = ExportService.UndoErrorLog;
            }
        }
    }
}
