using MahApps.Metro.Controls;
using System.Windows;

namespace PersonalMailer
{
    /// <summary>
    /// Offers common symbols for a subject line; CB_Unicode.Text is the chosen one.
    /// </summary>
    public partial class Unicode : MetroWindow
    {
        public Unicode()
        {
            InitializeComponent();
        }

        private void Btn_DialogOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
