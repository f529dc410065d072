// Stand-in for MahApps.Metro's dialogs: a small modal window owned by the given window, built in code.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public class MetroDialogSettings
    {
        public bool AnimateShow { get; set; }
        public bool AnimateHide { get; set; }
        public string AffirmativeButtonText { get; set; } = "OK";
        public string NegativeButtonText { get; set; } = "Cancel";
        public string DefaultText { get; set; } = "";
    }

    public enum MessageDialogStyle
    {
        Affirmative,
        AffirmativeAndNegative
    }

    public enum MessageDialogResult
    {
        Negative,
        Affirmative
    }

    public static class DialogManager
    {
        /// <summary>
        /// MahApps shows the dialog inside the window and completes the task when the user answers.
        /// This version instead blocks in ShowDialog and returns an already completed task.
        /// AnimateShow and AnimateHide are never read here.
        /// </summary>
        public static Task<MessageDialogResult> ShowMessageAsync(MetroWindow window, string title, string message, MessageDialogStyle style, MetroDialogSettings settings)
        {
            bool affirmed = Show(window, title, message, settings ?? new MetroDialogSettings(), style == MessageDialogStyle.AffirmativeAndNegative, null);
            return Task.FromResult(affirmed ? MessageDialogResult.Affirmative : MessageDialogResult.Negative);
        }

        /// <summary>Returns the entered text, or null when the dialog is cancelled.</summary>
        public static Task<string> ShowInputAsync(MetroWindow window, string title, string message, MetroDialogSettings settings = null)
        {
            settings = settings ?? new MetroDialogSettings();
            TextBox input = new TextBox { Text = settings.DefaultText, Margin = new Thickness(0, 5, 0, 5) };
            bool affirmed = Show(window, title, message, settings, true, input);
            return Task.FromResult(affirmed ? input.Text : null);
        }

        private static bool Show(Window owner, string title, string message, MetroDialogSettings settings, bool negative, TextBox input)
        {
            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 400 });
            if (input != null) panel.Children.Add(input);
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            Window dialog = new Window
            {
                Title = title,
                Content = panel,
                Owner = owner,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            Button ok = new Button { Content = settings.AffirmativeButtonText, MinWidth = 80, Margin = new Thickness(2), IsDefault = true };
            ok.Click += (s, e) => dialog.DialogResult = true;
            buttons.Children.Add(ok);
            if (negative)
                buttons.Children.Add(new Button { Content = settings.NegativeButtonText, MinWidth = 80, Margin = new Thickness(2), IsCancel = true });
            panel.Children.Add(buttons);
            input?.Focus();
            return dialog.ShowDialog() == true;
        }
    }
}
