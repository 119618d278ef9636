using ModernWpf.Controls;
using System.Windows;
using System.Windows.Controls;

namespace SolviNia.UtilControl
{
    /// <summary>
    /// The dialog of a reader operation: a message, and a progress bar for ProgressType.Progress.
    /// </summary>
    public class ProgressModal : ContentDialog
    {
        public enum ProgressType
        {
            Progress,
            Alert
        }

        private readonly TextBlock _messageText = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 400 };
        private readonly ProgressBar _progressBar = new ProgressBar { Height = 8, Margin = new Thickness(0, 12, 0, 0), IsIndeterminate = true };

        public ProgressModal(string message, ProgressType type)
        {
            var panel = new StackPanel { MinWidth = 320 };
            panel.Children.Add(_messageText);
            if (type == ProgressType.Progress)
                panel.Children.Add(_progressBar);
            Content = panel;
            _messageText.Text = message;
        }

        /// <summary>
        /// Shows the text and the progress in percent.
        /// </summary>
        public void SetMessageText(string text, int progress)
        {
            _messageText.Text = text;
            _progressBar.IsIndeterminate = false;
            _progressBar.Value = progress;
        }

        /// <summary>
        /// Shows the outcome: a full bar on success, an empty one otherwise.
        /// </summary>
        public void SetProgressResult(string text, bool success)
        {
            SetMessageText(text, success ? 100 : 0);
        }
    }
}
