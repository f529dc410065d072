/*
 * Collects a path in a text box, either typed, chosen through a file dialog, or built with
 * bracketed names from a context menu; OK confirms via DialogResult.
 */
using Microsoft.Win32;
using MahApps.Metro.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PersonalMailer
{
    public partial class Dateianhang : MetroWindow
    {
        public Dateianhang(List<string> Liste_Auswahl)
        {
            InitializeComponent();
            foreach (string spaltenName in Liste_Auswahl)
            {
                MenuItem mItem1 = new MenuItem();
                mItem1.Header = "[" + spaltenName + "]";
                // Every entry shares this handler, which inserts the header text itself.
                mItem1.Click += CM_Textfeld_FieldClick;
                CM_Textfeld.Items.Add(mItem1);
            }
        }

        void CM_Textfeld_FieldClick(object sender, RoutedEventArgs e)
        {
            MenuItem mItem1 = sender as MenuItem;
            // Assigning SelectedText replaces the selection, or inserts at the caret when nothing
            // is selected.
            Eingabe.SelectedText = mItem1.Header.ToString();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // Cancelling the file dialog leaves the current text unchanged.
            if (openFileDialog.ShowDialog() == true)
                Eingabe.Text = openFileDialog.FileName;
        }

        private void Btn_DialogOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
