/*
 * Shows a combo box filled with the caller's strings and reports confirmation through
 * DialogResult.
 */
using MahApps.Metro.Controls;
using System.Collections.Generic;
using System.Windows;

namespace PersonalMailer
{
    public partial class Auswahldialog : MetroWindow
    {
        public Auswahldialog(List<string> Liste_Auswahl)
        {
            InitializeComponent();
            CB_Auswahl.ItemsSource = Liste_Auswahl;
            // Preselecting the first entry means pressing OK without touching the box still yields
            // a choice.
            CB_Auswahl.SelectedIndex = 0;
        }

        private void Btn_DialogOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
