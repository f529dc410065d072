/*
 * Runs a WPF mail-merge window. A recipient table comes from an Excel sheet, a CSV file or an
 * Access table; it is loaded into Tabelle and shown in myDataGrid, while the message is written as
 * HTML in richTextBoxAdv. Btn_senden_Click sends at most one message per grid record over MailKit
 * SMTP, replacing each "[Column]" token in body, subject, recipient and attachment entries with
 * that record's value. SMTP and registration settings live in Konfigurationsdaten;
 * LadeKonfiguration reads them from config.xml in MyLocalAppData at load, and MetroWindow_Closed
 * writes them back. Shared flags steer a run: CID_ERSETZEN for image export, ABBRUCH to stop, TEST
 * for a single copy to the sender, and SHARE to cap a run at twenty records.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocToPDFConverter;
using Syncfusion.OfficeChart;
using Syncfusion.OfficeChartToImageConverter;
using Syncfusion.Pdf;
using Syncfusion.SfSkinManager;
using Syncfusion.Windows.Controls.RichTextBoxAdv;
using Syncfusion.Windows.Tools.Controls;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Linq;
using Syncfusion.Licensing;

namespace PersonalMailer
{
	/// <summary>
	/// Interaktionslogik für MainWindow.xaml
	/// </summary>
	public partial class MainWindow : MetroWindow
	{
		/// <summary>
		/// Third group of the expected registration code built in MetroWindow_Loaded and
		/// Btn_reg_Click; changing it makes every stored registration fail the comparison.
		/// </summary>
		private int PrgID = 4812; 

		/// <summary>
		/// Chooses German or English for every message, dialog, file filter and report line; the
		/// constructor clears it when the current culture's language is not German.
		/// </summary>
		private bool LANG_DE = true;

		/// <summary>
		/// Full path of config.xml inside MyLocalAppData, read by LadeKonfiguration and overwritten
		/// by MetroWindow_Closed.
		/// </summary>
		private string Konfigurationsdatei;
		/// <summary>
		/// Per-user working folder under LocalApplicationData holding config.xml, report.htm,
		/// Exception.txt, PDF_Template.docx and the temporary PDF attachments.
		/// </summary>
		private string MyLocalAppData;
		/// <summary>
		/// Path of the last loaded data source; together with last_table, last_table_index and
		/// last_db_type it is what SaveProject_Click stores, so every loader a project should
		/// reproduce must set all four.
		/// </summary>
		private string last_db = "";
		/// <summary>
		/// Holds the sheet name for Excel sources and the table name for Access sources, but the
		/// column separator for CSV sources (type 2), which LoadProject_Click feeds back into
		/// CSVSeparator.
		/// </summary>
		private string last_table = "";
		private int last_table_index = 0;
		/// <summary>
		/// Kind of data source: 1 Excel sheet, 2 CSV file, 3 Access table, as set by DB_laden_Click
		/// and Access_laden_Click and read back by LoadProject_Click; 0 until a source has been
		/// loaded.
		/// </summary>
		private int last_db_type = 0;
		/// <summary>
		/// Path of the message document last loaded or saved, stored in projects as EmailText;
		/// NewMail_Click clears it.
		/// </summary>
		private string last_doc = "";

		/// <summary>
		/// Live settings edited by the configuration controls; credentials and registration fields
		/// are held in plain form while running and encrypted only while being written to disk.
		/// </summary>
		private Config_Data Konfigurationsdaten;

		/// <summary>
		/// Recipient records; the column names become the "[Column]" tokens, and the grid view over
		/// this table drives the send loop, which deletes each successfully sent row.
		/// </summary>
		private DataTable Tabelle;
		/// <summary>
		/// Local images found during the HTML export of a send run, each with the content ID that
		/// replaced its source; cleared at the start of every run and attached as linked resources
		/// to every message.
		/// </summary>
		private List<Bilddatei> Bildliste = new List<Bilddatei>();
		private List<String> Outlookkonten = new List<string>();

		/// <summary>
		/// True only while Btn_senden_Click runs, so ImageNodeVisitedEventHandler rewrites image
		/// sources only for the export that builds the mail body.
		/// </summary>
		private bool CID_ERSETZEN;
		/// <summary>
		/// Stop flag for the send loop, set by the cancel button, by connection, image or
		/// attachment errors, and by TEST after one record; it starts true, so the cancel handler
		/// logs nothing outside a run.
		/// </summary>
		private bool ABBRUCH;
		/// <summary>
		/// Set by Btn_Testmail_Click before it calls Btn_senden_Click; the run then sends one
		/// message to the sender address and keeps the row. The flag is cleared when the run ends.
		/// </summary>
		private bool TEST;
		/// <summary>
		/// Demo restriction flag: while it is true, a run stops at the twenty-first record and
		/// clears the table; only a passing registration check sets it false.
		/// </summary>
		private bool SHARE = true;

		/// <summary>
		/// Sets application-wide options before InitializeComponent and builds the per-user paths
		/// after it; the folder is created here so later writes of config.xml, report.htm and the
		/// PDFs have a target.
		/// </summary>
		public MainWindow()
		{
			// Closing the main window ends the application even if other windows, such as the
			// dialogs opened here, are still open.
			Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            // Registers the component license before InitializeComponent creates any of the
            // Syncfusion controls used in the window.
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            SfSkinManager.ApplyStylesOnApplication = true;
            // Routes exceptions that no code caught, on any thread, to GlobalExceptionHandler.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(GlobalExceptionHandler);
            CID_ERSETZEN = false;
			ABBRUCH = true;
			TEST = false;

			InitializeComponent();

			// Any culture whose two-letter language is not "de" switches the whole interface to
			// English; e.g. de-AT and de-CH stay German, en-US and fr-FR do not.
			if (System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName != "de")
			{
				LANG_DE = false;
			}

			if (!LANG_DE) Homep.NavigateUri = new Uri("https://sample-vendor.example/");

			Hauptfenster.Title += ".d";
			Tabelle = new DataTable();
			Konfigurationsdaten = new Config_Data();
			// Cancel stays disabled until Btn_senden_Click enables it for a run and disables it
			// again at the end.
			btn_abbruch.IsEnabled = false;

			// Per-user folder below LocalApplicationData; config.xml sits directly inside it.
			MyLocalAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Sample Vendor\\PersonalMailer";
			Konfigurationsdatei = MyLocalAppData + "\\config.xml";
			
			// A failure to create the folder is only logged; later File.WriteAllText calls into it
			// then raise DirectoryNotFoundException.
			if (!Directory.Exists(MyLocalAppData))
            {
				try
				{
					Directory.CreateDirectory(MyLocalAppData);
				}
				catch(Exception e)
                {
					tbLog.Inlines.Add(new Run("Fehler CreateDirectory LocalApplicationData: " + e.ToString() + "\n"));
				}
            }
		}

        /// <summary>
        /// Handles exceptions that no code caught. It appends a bold line to the log and writes the
        /// full text to Exception.txt, replacing the previous one. When the runtime is about to end
        /// the process, it also copies the details to the clipboard and shows a localized notice.
        /// </summary>
        private void GlobalExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
			Exception e = (Exception)args.ExceptionObject;
			tbLog.Inlines.Add(new Bold(new Run("GlobalException (" + e.Message + ")\n")));

			Console.WriteLine("GlobalException : " + e.Message);
			// Only the latest unhandled exception is kept, because WriteAllText overwrites the
			// file.
			File.WriteAllText(MyLocalAppData+"\\Exception.txt", e.ToString());
			if(args.IsTerminating)
            {
				Clipboard.SetText(e.ToString());
				if(LANG_DE) MessageBox.Show("Das Programm muss nach einem Fehler leider beendet werden. Wir würden uns sehr freuen, wenn Sie sich mit folgender Fehlermeldung an info@sample-vendor.example wenden würden: \n\n\n" + e.Message + "\n\n\nEine erweiterte Fehlermeldung wurde bereits in die Zwischenablage kopiert und kann über 'Einfügen' in Ihrem E-Mail-Programm eingefügt werden.", "Fehler :-(");
				else MessageBox.Show("Sorry, the program must be terminated after an error. We would appreciate if you contact info@sample-vendor.example with the following error message: \n\n\n" + e.Message + "\n\n\nAn extended error message has already been copied to the clipboard and can be pasted via 'Paste' in your email program.", "Error :-(");
			}
        }

		/// <summary>
		/// Lists in tbInfo which prerequisites for sending are missing, and enables the send, test
		/// and save-project buttons only when none is. It is called from every settings and subject
		/// handler, after loading the configuration and after loading a project.
		/// </summary>
		private void UpdateInfo()
		{
			string Info = "";
			if (LANG_DE)
			{
				if(Tabelle.Rows.Count < 1)
				{
					Info += "- Es wurde bisher keine Datenbank gewählt\n";
				}
				// Every loader here puts a prompt entry first in CB_Empfaenger, so a real column
				// is selected only at index 1 or higher.
				if (CB_Empfaenger.SelectedIndex < 1)
				{
					Info += "- Sie haben die Datenspalte mit Ihren Emailadressen nicht gewählt\n";
				}
				if (TB_Betreff.Text == "")
				{
					Info += "- Der Betreff Ihrer Email fehlt\n";
				}
				if (richTextBoxAdv.Document == null)
				{
					Info += "- Ihre Email hat keinen Inhalt\n";
				}
				if (Konfigurationsdaten.SMTPServer == "" || Konfigurationsdaten.SMTPPort.ToString() == "" || Konfigurationsdaten.AbsenderAdresse == "")
                {
					Info += "- Der SMTP-Server ist nicht konfiguriert\n";
				}
			}
			else
            {
				if (Tabelle.Rows.Count < 1)
				{
					Info += "- No database has been selected so far\n";
				}
				if (CB_Empfaenger.SelectedIndex < 1)
				{
					Info += "- You did not select the data column with your email addresses\n";
				}
				if (TB_Betreff.Text == "")
				{
					Info += "- The subject of your email is missing\n";
				}
				if (richTextBoxAdv.Document == null)
				{
					Info += "- Your email has no content\n";
				}
				if (Konfigurationsdaten.SMTPServer == "" || Konfigurationsdaten.SMTPPort.ToString() == "" || Konfigurationsdaten.AbsenderAdresse == "")
				{
					Info += "- SMTP-Server not configured\n";
				}
			}
			// An empty list means all checks passed; e.g. with a loaded table but no subject, only
			// the subject line appears and all three buttons stay disabled.
			if(Info == "")
			{
				if (LANG_DE) Info = "Ihre Emails können erstellt werden. Klicken Sie zum Start auf Senden";
				else Info = "Your emails can be created. Click on Start to start";
				btn_senden.IsEnabled = true;
				btn_Testmail.IsEnabled = true;
				SaveProject.IsEnabled = true;
			}
			else
            {
				btn_senden.IsEnabled = false;
				btn_Testmail.IsEnabled = false;
				SaveProject.IsEnabled = false;
			}
			tbInfo.Text = Info;
			if(LANG_DE)
            {
				// Pausing is active only when both values are non-zero, which is the same
				// condition the send loop tests; either slider at 0 shows no interruption.
				if(Konfigurationsdaten.Delay==0 || Konfigurationsdaten.DelayAfter == 0)
                {
					PauseInfo.Text = "Keine Versandunterbrechnung";
                }
                else
                {
					PauseInfo.Text = "Versandunterbrechnung nach " + Konfigurationsdaten.DelayAfter.ToString() + " Emails von " + Konfigurationsdaten.Delay.ToString() + " Sekunden";
				}
            }
			else
			{
				if (Konfigurationsdaten.Delay == 0 || Konfigurationsdaten.DelayAfter == 0)
				{
					PauseInfo.Text = "No Transmission interruption";
				}
				else
				{
					PauseInfo.Text = "Transmission interruption after " + Konfigurationsdaten.DelayAfter.ToString() + " Emails about " + Konfigurationsdaten.Delay.ToString() + " seconds";
				}
			}
		}

		/// <summary>
		/// Runs for each image while the editor exports HTML. During a send export, every image
		/// whose source is neither empty nor a data: URI goes into Bildliste, and its source is
		/// replaced by a cid: reference. The message then carries the file as a linked resource
		/// instead of a local path.
		/// </summary>
		public void ImageNodeVisitedEventHandler(object sender, ImageNodeVisitedEventArgs args)
		{
			if(CID_ERSETZEN)
            {
				string b64 = args.Source.ToString();
				if (!b64.StartsWith("data:") && b64!="")
                {
					Bilddatei b = new Bilddatei();
					b.Dateiname = args.Source.ToString();
					// Builds the content ID from the running count and the file extension; e.g.
					// the first image C:\Bilder\logo.png gives "image001.png@00131", and a second
					// .jpg gives "image002.jpg@00132". Uniqueness rests on Bildliste.Count, which
					// is why the list is cleared before each export.
					string contentId = "image00" + (Bildliste.Count + 1).ToString() + Path.GetExtension(args.Source.ToString()) + "@0013" + (Bildliste.Count + 1).ToString(); 
					b.ContentId = contentId;
					Bildliste.Add(b);
					// The exported HTML now refers to cid:image001.png@00131, which
					// Btn_senden_Click pairs with a linked resource that has the same ContentId.
					args.Source = "cid:" + contentId;
				}
			}
		}

		/// <summary>
		/// Completes the ribbon controls. It binds the font color picker, makes the highlight
		/// entries close their dropdown, and fills the font family and size lists. It then focuses
		/// the editor and sets up the list buttons through InitListOptions.
		/// </summary>
		private void Ribbon_Loaded(object sender, RoutedEventArgs e)
		{
			// The ribbon is loaded again each time its tab is shown; the handlers below are added once only.
			ribbon.Loaded -= Ribbon_Loaded;
			// The binding has no Source, so the path resolves against the picker's DataContext;
			// TwoWay lets a picked color reach the selection and lets a selection change update
			// the picker.
			fontColorPicker.SetBinding(ColorPickerPalette.ColorProperty, new Binding()
			{
				Path = new PropertyPath("Selection.CharacterFormat.FontColor"),
				Mode = BindingMode.TwoWay,
				Converter = new Syncfusion.Windows.Controls.RichTextBoxAdv.FontColorConverter()
			});
			// The only thing added to each highlight entry here is closing the menu after the
			// choice.
			noHighlightButton.Click += this.DropDownItem_Click;
			yellowHighlightButton.Click += this.DropDownItem_Click;
			brightGreenHighlightButton.Click += this.DropDownItem_Click;
			turquoiseHighlightButton.Click += this.DropDownItem_Click;
			pinkHighlightButton.Click += this.DropDownItem_Click;
			blueHighlightButton.Click += this.DropDownItem_Click;
			redHighlightButton.Click += this.DropDownItem_Click;
			darkBlueHighlightButton.Click += this.DropDownItem_Click;
			tealHighlightButton.Click += this.DropDownItem_Click;
			greenHighlightButton.Click += this.DropDownItem_Click;
			violetHighlightButton.Click += this.DropDownItem_Click;
			darkRedHighlightButton.Click += this.DropDownItem_Click;
			darkYellowHighlightButton.Click += this.DropDownItem_Click;
			darkGrayHighlightButton.Click += this.DropDownItem_Click;
			lightGrayHighlightButton.Click += this.DropDownItem_Click;
			blackHighlightButton.Click += this.DropDownItem_Click;
			if (fontFamilyComboBox != null)
			{
				fontFamilyComboBox.ItemsSource = GetFontFamilySource();
			}

			if (fontSizeComboBox != null)
			{
				// The same sixteen sizes that IncreaseFontSizeButton_Click and
				// DecreaseFontSizeButton_Click use; those handlers move this combo box's index, so
				// the three lists must stay identical.
				fontSizeComboBox.ItemsSource = new double[] {
				8,
				9,
				10,
				11,
				12,
				14,
				16,
				18,
				20,
				24,
				26,
				28,
				36,
				48,
				72,
				96
				};
			}

			if (richTextBoxAdv != null)
			{
				richTextBoxAdv.Focus();
			}
			// Runs only once because this handler unsubscribed itself; a second call would add
			// every list click handler twice.
			this.InitListOptions();
		}

		/// <summary>
		/// Applies the most recently used picker color when it is a solid brush; otherwise it
		/// colors the selection red.
		/// </summary>
		private void FontColorSplitButton_Click(object sender, RoutedEventArgs e)
		{
			if (fontColorPicker != null && richTextBoxAdv != null && fontColorPicker.RecentlyUsedCollection.Count > 0 && fontColorPicker.RecentlyUsedCollection[0].Color is SolidColorBrush)
			{
				richTextBoxAdv.Selection.CharacterFormat.FontColor = (fontColorPicker.RecentlyUsedCollection[0].Color as SolidColorBrush).Color;
			}
			else
			{
				richTextBoxAdv.Selection.CharacterFormat.FontColor = Colors.Red;
			}
		}

		/// <summary>
		/// Toggles highlighting on the selection: any existing highlight is removed, and no
		/// highlight becomes yellow.
		/// </summary>
		private void HighlightColorSplitButton_Click(object sender, RoutedEventArgs e)
		{
			if (richTextBoxAdv != null)
			{
				if (richTextBoxAdv.Selection.CharacterFormat.HighlightColor != HighlightColor.NoColor)
				{
					richTextBoxAdv.Selection.CharacterFormat.HighlightColor = HighlightColor.NoColor;
					return;
				}
				richTextBoxAdv.Selection.CharacterFormat.HighlightColor = HighlightColor.Yellow;
			}
		}

		/// <summary>
		/// Turns the 0-based cell chosen in the grid picker into a 1-based row and column count for
		/// the command; e.g. picking row 1, column 2 requests a table of 2 rows by 3 columns.
		/// </summary>
		private void TablePicker_Click(object sender, RoutedEventArgs e)
		{
			if (richTextBoxAdv != null && sender is TablePickerUI)
			{
				TablePickerUI tablePickerUI = sender as TablePickerUI;
				tablePickerUI.CommandParameter = new int[]
				{
					tablePickerUI.SelectedCell.Row + 1,
					tablePickerUI.SelectedCell.Column + 1
				};
				this.CloseDropDown(tablePickerUI.Parent);
			}
		}

		/// <summary>
		/// Shared by all dropdown entries: closes the dropdown that contains the clicked item.
		/// </summary>
		private void DropDownItem_Click(object sender, RoutedEventArgs e)
		{
			this.CloseDropDown((sender as FrameworkElement).Parent);
		}

		/// <summary>
		/// Walks up the logical parents until it reaches a DropDownButton or a SplitButton; only a
		/// DropDownButton is closed, and a SplitButton is left as it is. The starting element must
		/// be nested inside one of the two.
		/// </summary>
		private void CloseDropDown(object obj)
		{
			while (!(obj is Syncfusion.Windows.Tools.Controls.DropDownButton) && !(obj is Syncfusion.Windows.Tools.Controls.SplitButton))
			{
				obj = (obj as FrameworkElement).Parent;
			}
			if (obj is Syncfusion.Windows.Tools.Controls.DropDownButton)
			{
				(obj as Syncfusion.Windows.Tools.Controls.DropDownButton).IsDropDownOpen = false;
			}
		}

		/// <summary>
		/// Steps the selection's font size up. Above the list it grows by 10, sizes not in the list
		/// jump to the next listed size, and sizes in the list move the combo box one entry up.
		/// </summary>
		private void IncreaseFontSizeButton_Click(object sender, RoutedEventArgs e)
		{
			if (this.richTextBoxAdv != null)
			{
				double[] source = new double[] {
				8,
				9,
				10,
				11,
				12,
				14,
				16,
				18,
				20,
				24,
				26,
				28,
				36,
				48,
				72,
				96
				};
				// At or above the largest listed size (96) there is no next entry, so the size
				// grows in steps of 10; e.g. 96 becomes 106, and 106 becomes 116.
				if (this.richTextBoxAdv.Selection.CharacterFormat.FontSize >= source.Last())
				{
					this.richTextBoxAdv.Selection.CharacterFormat.FontSize += 10.0;
					return;
				}
				// When the combo box has no selection, the new size is computed here instead of
				// moving the index.
				if (this.fontSizeComboBox.SelectedIndex < 0)
				{
					// Sizes below 1 reset to the smallest listed size, 8, and sizes from 1 to just
					// under 8 grow by 1; e.g. 5 becomes 6.
					if (this.richTextBoxAdv.Selection.CharacterFormat.FontSize < 1.0)
					{
						this.richTextBoxAdv.Selection.CharacterFormat.FontSize = 8.0;
						return;
					}
					if (this.richTextBoxAdv.Selection.CharacterFormat.FontSize < 8.0)
					{
						this.richTextBoxAdv.Selection.CharacterFormat.FontSize += 1.0;
						return;
					}
					// Picks the first listed size above the current one; e.g. 13 becomes 14, and
					// 30 becomes 36. The check against 96 above guarantees that such an entry
					// exists.
					this.richTextBoxAdv.Selection.CharacterFormat.FontSize = source.First(d => d > this.richTextBoxAdv.Selection.CharacterFormat.FontSize);
					return;
				}
				else
				{
					// The size itself is not set here; only the combo box selection moves to the
					// next entry.
					this.fontSizeComboBox.SelectedIndex++;
				}
			}
		}

		/// <summary>
		/// Zooms in by 10 with a ceiling of 600; e.g. 595 becomes 600 rather than 605.
		/// </summary>
		private void ZoomInButton_Click(object sender, RoutedEventArgs e)
		{
			if (this.richTextBoxAdv != null)
			{
				if (this.richTextBoxAdv.ZoomFactor + 10.0 > 600.0)
				{
					this.richTextBoxAdv.ZoomFactor = 600.0;
					return;
				}
				this.richTextBoxAdv.ZoomFactor += 10.0;
			}
		}

		/// <summary>
		/// Zooms out by 10 with a floor of 10; e.g. 15 becomes 10 rather than 5.
		/// </summary>
		private void ZoomOutButton_Click(object sender, RoutedEventArgs e)
		{
			if (this.richTextBoxAdv != null)
			{
				if (this.richTextBoxAdv.ZoomFactor - 10.0 < 10.0)
				{
					this.richTextBoxAdv.ZoomFactor = 10.0;
					return;
				}
				this.richTextBoxAdv.ZoomFactor -= 10.0;
			}
		}

		/// <summary>
		/// Mirror of IncreaseFontSizeButton_Click. Combo entries step down, sizes of 8 or less lose
		/// 1, and sizes more than 10 above the list lose 10. Other sizes not in the list drop to
		/// the next smaller listed size.
		/// </summary>
		private void DecreaseFontSizeButton_Click(object sender, RoutedEventArgs e)
		{
			if (this.richTextBoxAdv != null)
			{
				// A size of 1 or less is left alone, so the size never reaches 0 or below.
				if (this.richTextBoxAdv.Selection.CharacterFormat.FontSize - 1.0 <= 0.0)
				{
					return;
				}
				double[] source = new double[] {
				8,
				9,
				10,
				11,
				12,
				14,
				16,
				18,
				20,
				24,
				26,
				28,
				36,
				48,
				72,
				96
				};
				// Only an index above 0 can step down; at index 0 (size 8) the code falls through
				// to the small-size rule below.
				if (this.fontSizeComboBox.SelectedIndex > 0)
				{
					this.fontSizeComboBox.SelectedIndex--;
					return;
				}
				// At 8 or below the size shrinks by 1; e.g. 8 becomes 7, and 2 becomes 1.
				if (this.richTextBoxAdv.Selection.CharacterFormat.FontSize <= 8.0)
				{
					this.richTextBoxAdv.Selection.CharacterFormat.FontSize -= 1.0;
					return;
				}
				// Far above the list the size shrinks in steps of 10; e.g. 120 becomes 110, while
				// 100 falls through because 90 is not above 96.
				if (this.richTextBoxAdv.Selection.CharacterFormat.FontSize - 10.0 > source.Last())
				{
					this.richTextBoxAdv.Selection.CharacterFormat.FontSize -= 10.0;
					return;
				}
				// Takes the largest listed size below the current one; e.g. 100 becomes 96, 13
				// becomes 12, and 8.5 becomes 8.
				this.richTextBoxAdv.Selection.CharacterFormat.FontSize = source.Last(d => d < this.richTextBoxAdv.Selection.CharacterFormat.FontSize);
			}
		}

		/// <summary>
		/// Main part of the bullet split button. Any current state that is not a bullet list,
		/// including none, becomes "_Bullet_Dot", and any bullet list is removed. The model comes
		/// from the DataContext that InitListOptions assigns.
		/// </summary>
		private void BulletedListSplitButton_Click(object sender, RoutedEventArgs e)
		{
			ListViewModel listViewModel = (sender as FrameworkElement).DataContext as ListViewModel;
			if (string.IsNullOrEmpty(listViewModel.ListName) || listViewModel.ListName == "NoList" || listViewModel.ListName == "Null" || !listViewModel.ListName.StartsWith("_Bullet"))
			{
				listViewModel.ListName = "_Bullet_Dot";
				return;
			}
			listViewModel.ListName = "NoList";
		}

		/// <summary>
		/// The same toggle for numbering; e.g. a current "_Bullet_Arrow" list becomes
		/// "_Numbering_Number_Dot", while "_Numbering_UpRoman" becomes "NoList".
		/// </summary>
		private void NumberedListSplitButton_Click(object sender, RoutedEventArgs e)
		{
			ListViewModel listViewModel = (sender as FrameworkElement).DataContext as ListViewModel;
			if (string.IsNullOrEmpty(listViewModel.ListName) || listViewModel.ListName == "NoList" || listViewModel.ListName == "Null" || !listViewModel.ListName.StartsWith("_Numbering"))
			{
				listViewModel.ListName = "_Numbering_Number_Dot";
				return;
			}
			listViewModel.ListName = "NoList";
		}

		/// <summary>
		/// Creates one ListViewModel over the editor and binds each bullet, numbering and
		/// list-style toggle's IsChecked to its ListName. The binding goes through
		/// ListToggleConverter, with that button's list name as the parameter. Each button also
		/// closes its dropdown when clicked.
		/// </summary>
		private void InitListOptions()
		{
			ListViewModel listViewModel = new ListViewModel(this.richTextBoxAdv);
			// The bullet and numbering buttons get no Source, so their bindings resolve against
			// each button's DataContext; the list-style buttons further down bind to listViewModel
			// explicitly.
			this.noBulletButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding
			{
				Path = new PropertyPath("ListName"),
				Converter = new ListToggleConverter(),
				ConverterParameter = "NoList"
			});
			this.noBulletButton.Click += new RoutedEventHandler(this.DropDownItem_Click);
			this.arrowBulletButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding
			{
				Path = new PropertyPath("ListName"),
				Converter = new ListToggleConverter(),
				ConverterParameter = "_Bullet_Arrow"
			});
			this.arrowBulletButton.Click += new RoutedEventHandler(this.DropDownItem_Click);
			this.dotBulletButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding
			{
				Path = new PropertyPath("ListName"),
				Converter = new ListToggleConverter(),
				ConverterParameter = "_Bullet_Dot"
			});
			this.dotBulletButton.Click += new RoutedEventHandler(this.DropDownItem_Click);
			this.flowerBulletButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding
			{
				Path = new PropertyPath("ListName"),
				Converter = new ListToggleConverter(),
				ConverterParameter = "_Bullet_Flower"
			});
			this.flowerBulletButton.Click += new RoutedEventHandler(this.DropDownItem_Click);
			this.circleBulletButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding
			{
				Path = new PropertyPath("ListName"),
				Converter = new ListToggleConverter(),
				ConverterParameter = "_Bullet_Circle"
			});
			this.circleBulletButton.Click += new RoutedEventHandler(this.DropDownItem_Click);
			this.squareBulletButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding
			{
				Path = new PropertyPath("ListName"),
				Converter = new ListToggleConverter(),
				ConverterParameter = "_Bullet_Square"
			});
			this.squareBulletButton.Click += new RoutedEventHandler(this.DropDownItem_Click);
			this.tickBulletButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding
			{
				Path = new PropertyPath("ListName"),
				Converter = new ListToggleConverter(),
				ConverterParameter = "_Bullet_Tick"
			});
			this.tickBulletButton.Click += new RoutedEventHandler(this.DropDownItem_Click);
			this.noNumberingButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding
			{
				Path = new PropertyPath("ListName"),
				Converter = new ListToggleConverter(),
				ConverterParameter = "NoList"
			});
			this.noNumberingButton.Click += new RoutedEventHandler(this.DropDownItem_Click);
			this.numberDotNumberingButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding
			{
				Path = new PropertyPath("ListName"),
				Converter = new ListToggleConverter(),
				ConverterParameter = "_Numbering_Number_Dot"
			});
			this.numberDotNumberingButton.Click += new RoutedEventHandler(this.DropDownItem_Click);
			this.numberBraceNumberingButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding
			{
				Path = new PropertyPath("ListName"),
				Converter = new ListToggleConverter(),
				ConverterParameter = "_Numbering_Number_Brace"
			});
			this.numberBraceNumberingButton.Click += new RoutedEventHandler(this.DropDownItem_Click);
			this.lowLetterDotNumberingButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding
			{
				Path = new PropertyPath("ListName"),
				Converter = new ListToggleConverter(),
				ConverterParameter = "_Numbering_LowLetter_Dot"
			});
			this.lowLetterDotNumberingButton.Click += new RoutedEventHandler(this.DropDownItem_Click);
			this.lowLetterBraceNumberingButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding
			{
				Path = new PropertyPath("ListName"),
				Converter = new ListToggleConverter(),
				ConverterParameter = "_Numbering_LowLetter_Brace"
			});
			this.lowLetterBraceNumberingButton.Click += new RoutedEventHandler(this.DropDownItem_Click);
			this.upLetterNumberingButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding
			{
				Path = new PropertyPath("ListName"),
				Converter = new ListToggleConverter(),
				ConverterParameter = "_Numbering_UpLetter"
			});
			this.upLetterNumberingButton.Click += new RoutedEventHandler(this.DropDownItem_Click);
			this.upRomanNumberingButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding
			{
				Path = new PropertyPath("ListName"),
				Converter = new ListToggleConverter(),
				ConverterParameter = "_Numbering_UpRoman"
			});
			this.upRomanNumberingButton.Click += new RoutedEventHandler(this.DropDownItem_Click);
			this.lowRomanNumberingButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding
			{
				Path = new PropertyPath("ListName"),
				Converter = new ListToggleConverter(),
				ConverterParameter = "_Numbering_LowRoman"
			});
			this.lowRomanNumberingButton.Click += new RoutedEventHandler(this.DropDownItem_Click);
			// "NoList" is shared as the parameter by the none buttons of all three groups, so they
			// all appear checked together when the selection has no list.
			this.noListButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding
			{
				Source = listViewModel,
				Path = new PropertyPath("ListName"),
				Converter = new ListToggleConverter(),
				ConverterParameter = "NoList"
			});
			this.noListButton.Click += new RoutedEventHandler(this.DropDownItem_Click);
			this.bulletedListButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding
			{
				Source = listViewModel,
				Path = new PropertyPath("ListName"),
				Converter = new ListToggleConverter(),
				ConverterParameter = "_List_Bullet"
			});
			this.bulletedListButton.Click += new RoutedEventHandler(this.DropDownItem_Click);
			this.normalListButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding
			{
				Source = listViewModel,
				Path = new PropertyPath("ListName"),
				Converter = new ListToggleConverter(),
				ConverterParameter = "_List_Normal"
			});
			this.normalListButton.Click += new RoutedEventHandler(this.DropDownItem_Click);
			this.multilevelListButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding
			{
				Source = listViewModel,
				Path = new PropertyPath("ListName"),
				Converter = new ListToggleConverter(),
				ConverterParameter = "_List_Multilevel"
			});
			this.multilevelListButton.Click += new RoutedEventHandler(this.DropDownItem_Click);
			// The split buttons get the model as DataContext so their click handlers can read and
			// set ListName.
			this.bulletedListSplitButton.DataContext = listViewModel;
			this.bulletedListSplitButton.Click += new RoutedEventHandler(this.BulletedListSplitButton_Click);
			this.numberedListSplitButton.DataContext = listViewModel;
			this.numberedListSplitButton.Click += new RoutedEventHandler(this.NumberedListSplitButton_Click);
		}

		/// <summary>
		/// Collects the source names of all installed font families for the font family combo box.
		/// </summary>
		private List<string> GetFontFamilySource()
		{
			List<string> list = new List<string>();
			foreach (System.Windows.Media.FontFamily fontFamily in Fonts.SystemFontFamilies)
			{
				list.Add(fontFamily.Source);
			}
			return list;
		}

		/// <summary>
		/// Marks the event handled so that no context menu opens on the ribbon.
		/// </summary>
		private void Ribbon_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Runs a whole mailing on the UI thread. It exports the editor to HTML once and connects
		/// to SMTP. Then, for each grid record, it substitutes the record's values, builds and
		/// sends one message, and deletes the row on success. The awaits and the DoEvents calls
		/// keep the window responsive, so Btn_abbruch_Click can set ABBRUCH between records.
		/// </summary>
		private async void Btn_senden_Click(object sender, RoutedEventArgs e)
		{
			string Report = "";
			string AttachmentName = "";
			btn_senden.IsEnabled = false;
			btn_Testmail.IsEnabled = false;
			btn_abbruch.IsEnabled = true;

			// Must be set before the export below so that ImageNodeVisitedEventHandler swaps local
			// image paths for cid: references; Bildliste is cleared first so the content IDs start
			// again at image001.
			CID_ERSETZEN = true;
			ABBRUCH = false;
			int Fehler = 0;
			Bildliste.Clear();
			tbLog.Text = "";

			// The HTML produced here is the template for every message; each record starts from a
			// fresh copy in htmlText.
			Stream storeStream = new MemoryStream();
			await richTextBoxAdv.SaveAsync(storeStream, Syncfusion.Windows.Controls.RichTextBoxAdv.FormatType.Html);
			storeStream.Position = 0;
			byte[] htmlBytes = new byte[storeStream.Length];
			storeStream.Read(htmlBytes, 0, htmlBytes.Length);
			// The bytes are decoded as UTF-8; the placeholder search below also covers the entity
			// forms of umlauts in case the exporter writes those.
			string htmlText_org = Encoding.UTF8.GetString(htmlBytes);

			string htmlText = "";
			string Betreff = "";
			string Emailadresse = "";
			// Ges counts the grid's records once at the start and stays fixed for status and
			// report, while the loop bound shrinks as sent rows are deleted.
			int Ges = myDataGrid.View.Records.Count;
			int Aktuell = 0;
			int PauseCounter = 0;

			if (LANG_DE) tbLog.Inlines.Add("Verbinde mit dem Mailserver\n");
			else tbLog.Inlines.Add("Connect to the mail server\n");
			MyScrollViewer.ScrollToBottom();

			SmtpClient smtpClient = new SmtpClient();
			SecureSocketOptions SSLOptionen;
			// Maps the tb_SSL index, whose entries are no SSL, automatic, StartTLS and SSL in that
			// order, to MailKit options; any other value, including 0, connects without TLS.
			if (Konfigurationsdaten.SSLMode == 1) SSLOptionen = SecureSocketOptions.Auto;
			else if (Konfigurationsdaten.SSLMode == 2) SSLOptionen = SecureSocketOptions.StartTls;
			else if (Konfigurationsdaten.SSLMode == 3) SSLOptionen = SecureSocketOptions.SslOnConnect;
			else SSLOptionen = SecureSocketOptions.None;

			// The report is an HTML string: a header with start time and subject, one table row
			// per processed record, and a closing summary, written to report.htm after the loop.
			Report += "<html><head>";
			Report += "<style type=\"text/css\">< !-- body {font-size:16px; font-family: \"Helvetica Neue\", Helvetica, Arial, sans-serif; } .tabelle table th {border-bottom: 1px solid #a0a0a0; padding-right:30px } table th {font-size:16px; text-align: center;}.textleft {text-align:left;}.textcenter {text-align: center;}.textbold {font-weight:bold; color: #005a96; text-align:left;}--></style >\n";
            Report += "<title>Personal (Office) Mailer Report</title></head><body>\n";
			Report += "<p><b>Personal (Office) Mailer - Start: " + DateTime.Now.ToString() + "</b></p>\n";
			Report += "<p><b>Betreff:</b> "+ TB_Betreff.Text+"</p>\n";
			try
			{
				// Connect and Authenticate are synchronous and block the window until the server
				// answers; authentication is attempted only when both user name and password are
				// non-empty.
				smtpClient.Connect(Konfigurationsdaten.SMTPServer, Konfigurationsdaten.SMTPPort, SSLOptionen);
				if (!string.IsNullOrEmpty(Konfigurationsdaten.SMTPUser) && !string.IsNullOrEmpty(Konfigurationsdaten.SMTPPass))
				{
					smtpClient.Authenticate(Konfigurationsdaten.SMTPUser, Konfigurationsdaten.SMTPPass);
				}
				if (smtpClient.IsSecure) tbLog.Inlines.Add(new Run("Sichere Verbindung hergestellt\n"));
			}
			catch (Exception er)
			{
				if (LANG_DE)
				{
					tbLog.Inlines.Add(new Bold(new Run("FEHLER: Keine Verbindung zum Mailserver (" + er.Message + ")\n")));
					tbLog.Inlines.Add(new Run("Die Verarbeitung wird abgebrochen\n"));
				}
				else
				{
					tbLog.Inlines.Add(new Bold(new Run("Error: No connection to mail server (" + er.Message + ")\n")));
					tbLog.Inlines.Add(new Run("Processing is aborted\n"));
				}
				MyScrollViewer.ScrollToBottom();
				// A failed connection sets ABBRUCH, so the loop exits on its first check, but the
				// report, the summary and the final dialog still appear.
				ABBRUCH = true;
			}

			Report += "<div class=\"tabelle\"><table><tr><th class=\"textleft\">LNR</th><th class=\"textcenter\">Email</th><th class=\"textcenter\">Status</th></tr>\n";

			// X indexes the grid's current records, and the bound is re-read on every pass because
			// a sent row is deleted and X is stepped back; e.g. with records A, B, C and A sent, B
			// moves to index 0 and is handled next.
			for (int X = 0; X < myDataGrid.View.Records.Count;X++)
			{
				if (ABBRUCH) break;

				// Checked before each record, so a dropped connection stops the run instead of
				// failing every following send.
				if (!smtpClient.IsConnected)
				{
					if (LANG_DE)
					{
						tbLog.Inlines.Add(new Run("Verbindung zum Mailserver ist unterbrochen\n"));
						tbLog.Inlines.Add(new Run("Die Verarbeitung wird abgebrochen\n"));
					}
					else
					{
						tbLog.Inlines.Add(new Run("Connection to the mail server is interrupted\n"));
						tbLog.Inlines.Add(new Run("Processing is aborted\n"));
					}
					ABBRUCH = true;
				}

				if (ABBRUCH) break;

				if (LANG_DE) tbStatus.Text = Aktuell.ToString() + " von " + Ges.ToString() + " Nachrichten gesendet. " + Fehler.ToString() + " Nachrichten mit Fehlern";
				else tbStatus.Text = Aktuell.ToString() + " / " + Ges.ToString() + " Messages sent. " + Fehler.ToString() + " Errors";
				// Progress is computed before Aktuell is incremented, so it shows the records
				// already handled; with integer division, 3 of 8 gives 37. Ges is at least 1 here,
				// because the loop runs only while records exist and none are added during it.
				pbStatus.Value = Aktuell * 100 / Ges;
				Aktuell++;
				PauseCounter++;

				// Lets pending input run, so a click on cancel can set ABBRUCH before the next
				// check.
				DoEvents();

				if (!ABBRUCH)
				{
					
					// In test mode the flag is set now, so this record is processed completely and
					// the loop ends at its next check.
					if (TEST) ABBRUCH = true;
					// Demo limit: the twenty-first record clears the table and ends the run, so at
					// most twenty records are processed while SHARE is set.
					if (SHARE && Aktuell>20)
					{
						tbLog.Inlines.Add(new Run("Die Verarbeitung wird abgebrochen, Tabelle geleert: Demomodus\n"));
						Tabelle.Clear();
						break;
					}

					// PauseCounter counts records since the last pause. With DelayAfter 10, the
					// 11th record triggers the first pause and resets the counter to 0, and is
					// then sent. Each later pause comes 11 records after the previous one. The
					// connection is closed for the wait and reopened afterwards.
					if (Konfigurationsdaten.DelayAfter > 0 && Konfigurationsdaten.Delay>0 && PauseCounter > Konfigurationsdaten.DelayAfter)
					{
						PauseCounter = 0;
						smtpClient.Disconnect(true);
						if (LANG_DE) tbLog.Inlines.Add(new Run("Versandpause " + Konfigurationsdaten.Delay.ToString() + " Sekunden\n"));
						else tbLog.Inlines.Add(new Run("Transmission interruption " + Konfigurationsdaten.Delay.ToString() + " seconds\n"));
						MyScrollViewer.ScrollToBottom();
						// Awaiting keeps the window responsive during the pause; Delay is in
						// seconds, e.g. 30 waits 30000 ms.
						await Task.Delay(Konfigurationsdaten.Delay * 1000);
						try
						{
							smtpClient.Connect(Konfigurationsdaten.SMTPServer, Konfigurationsdaten.SMTPPort, SSLOptionen);
							if (!string.IsNullOrEmpty(Konfigurationsdaten.SMTPUser) && !string.IsNullOrEmpty(Konfigurationsdaten.SMTPPass))
							{
								smtpClient.Authenticate(Konfigurationsdaten.SMTPUser, Konfigurationsdaten.SMTPPass);
							}
						}
						catch (Exception er)
						{
							if (LANG_DE)
							{
								tbLog.Inlines.Add(new Bold(new Run("FEHLER: Keine Verbindung zum Mailserver (" + er.Message + ")\n")));
								tbLog.Inlines.Add(new Run("Die Verarbeitung wird abgebrochen\n"));
							}
							else
							{
								tbLog.Inlines.Add(new Bold(new Run("Error: No connection to mail server (" + er.Message + ")\n")));
								tbLog.Inlines.Add(new Run("Processing is aborted\n"));
							}
							MyScrollViewer.ScrollToBottom();
							ABBRUCH = true;
						}
					}

					// Every record starts from the unmodified template, subject text and recipient
					// text, so no substitution from a previous record carries over.
					htmlText = htmlText_org;
					Betreff = TB_Betreff.Text;
					Emailadresse = CB_Empfaenger.Text;

					// Values are taken by column position from the record's DataRowView, whose
					// columns follow the order of Tabelle.Columns.
					DataRowView data = myDataGrid.View.Records[X].Data as DataRowView;
					for (int j = 0; j < Tabelle.Columns.Count; j++)
					{
						DoEvents();
						// Placeholders are "[" + column name + "]"; e.g. for column Vorname, the
						// token "[Vorname]" is replaced by this record's value in the body, the
						// subject and the recipient text.
						string suchen = "[" + Tabelle.Columns[j].ColumnName + "]";
						// The HTML may hold umlauts and ß as entities, so a column named Straße is
						// also searched as "[Stra&szlig;e]"; both forms are replaced by the plain
						// value.
						string suchen2 = suchen.Replace("ß", "&szlig;");
						suchen2 = suchen2.Replace("ö", "&ouml;");
						suchen2 = suchen2.Replace("ä", "&auml;");
						suchen2 = suchen2.Replace("ü", "&uuml;");
						suchen2 = suchen2.Replace("Ö", "&Ouml;");
						suchen2 = suchen2.Replace("Ä", "&Auml;");
						suchen2 = suchen2.Replace("Ü", "&Uuml;");
						string neu = data[j].ToString();
						htmlText = htmlText.Replace(suchen, neu);
						htmlText = htmlText.Replace(suchen2, neu);
						Betreff = Betreff.Replace(suchen, neu);
						Emailadresse = Emailadresse.Replace(suchen, neu);
					}

					// Test runs go to the sender's own address, whatever the recipient column
					// holds.
					if(TEST) Emailadresse = Konfigurationsdaten.AbsenderAdresse;

					if (TEST) tbLog.Inlines.Add(new Run("Testmail: Emailadresse wird durch Ihre eigene Adresse ersetzt\n"));
					if(Aktuell>20)
                    {
						tbLog.Inlines.Add(new Run("Die Verarbeitung wird abgebrochen, Tabelle geleert: Demomodus\n"));
						Tabelle.Clear();
						break;
					}
						
					// Surrounding whitespace from the data is removed. An address that is empty
					// after substitution is skipped and counted as an error, and its row stays in
					// the table.
					Emailadresse = Emailadresse.Trim();
					if (Emailadresse != "")
					{
						bool Fehleraufgetreten = false;
						// Fehleraufgetreten marks a record whose sender or recipient mailbox could
						// not be built; such a record is reported in red, counted in Fehler and
						// never sent.
						MimeMessage msg = new MimeMessage();
						try
						{
							msg.From.Add(new MailboxAddress(Konfigurationsdaten.AbsenderName, Konfigurationsdaten.AbsenderAdresse));
							msg.To.Add(new MailboxAddress("", Emailadresse));
						}
						catch (Exception er)
						{
							if (LANG_DE) tbLog.Inlines.Add(new Bold(new Run("Datensatz übersprungen, ungültige Emailadresse\n" + er.Message + "\n")));
							else tbLog.Inlines.Add(new Bold(new Run("Record skipped, invalid email address\n" + er.Message + "\n")));
							MyScrollViewer.ScrollToBottom();
							Fehleraufgetreten = true;
							Fehler++;
							Report += "<tr><td class=\"textbold\">"+Aktuell.ToString() + "</td><td class=\"textcenter\">" + Emailadresse +"</td><td class=\"textcenter\" style=\"color:red\">"+ er.Message + "</td></tr>\n";

						}
						if (!Fehleraufgetreten)
						{
							msg.Subject = Betreff;
							// Index 0 of CB_Wichtigkeit marks the message as high importance, and
							// any index above 1 as low importance.
							if (CB_Wichtigkeit.SelectedIndex == 0) msg.Importance = MessageImportance.High;
							else if (CB_Wichtigkeit.SelectedIndex == 1) msg.Priority = MessagePriority.Normal;
							else msg.Importance = MessageImportance.Low;
							// Adds a Disposition-Notification-To header with the sender's address,
							// asking for a read receipt.
							if (CB_Bestaetigung.IsChecked == true) msg.Headers.Add(HeaderId.DispositionNotificationTo, Konfigurationsdaten.AbsenderAdresse);
							// A fresh BodyBuilder per record carries this record's HTML, the
							// shared images and this record's attachments.
							BodyBuilder builder = new BodyBuilder();
							builder.HtmlBody = htmlText;
							// Every message receives all images recorded during the export, each
							// linked by its ContentId so that the cid: references in the HTML
							// resolve.
							foreach (Bilddatei bilddatei in Bildliste)
							{
								string contentId = bilddatei.ContentId;
								string source = bilddatei.Dateiname;
								// A missing image file is logged and sets ABBRUCH; the current
								// message is still built and sent without that image, and the run
								// stops at the next loop check.
								if (File.Exists(source))
								{
									var inline1 = builder.LinkedResources.Add(source);
									inline1.ContentId = contentId;
								}
								else
								{
									if (LANG_DE)
									{
										tbLog.Inlines.Add(new Bold(new Run("FEHLER: Die Bilddatei zu einem eingefügten Bild existiert nicht (" + source + ")\n")));
										tbLog.Inlines.Add(new Run("Die Verarbeitung wird abgebrochen\n" + contentId));
									}
									else
									{
										tbLog.Inlines.Add(new Bold(new Run("Error: Image not found (" + source + ")\n")));
										tbLog.Inlines.Add(new Run("Processing is aborted\n" + contentId));
									}
									MyScrollViewer.ScrollToBottom();
									ABBRUCH = true;
								}
							}
							// Each attachment entry may contain tokens; e.g.
							// C:\Rechnungen\[Nr].pdf becomes C:\Rechnungen\4711.pdf for a record
							// whose Nr is 4711.
							foreach (string myAnhang in CB_Dateianhang.Items)
							{
								string imyAnhang = myAnhang;
								for (int j = 0; j < Tabelle.Columns.Count; j++)
								{
									DoEvents();
									string suchen = "[" + Tabelle.Columns[j].ColumnName + "]";
									string neu = data[j].ToString();
									imyAnhang = imyAnhang.Replace(suchen, neu);
								}
								// An entry "PDF:name" creates a personal PDF named after the
								// already substituted text after the prefix; e.g.
								// "PDF:Brief_[Name]" gives Brief_Meier. PDF_Template.docx from
								// MyLocalAppData receives the record's values, is converted to
								// MyLocalAppData\Brief_Meier.pdf, and that file is attached.
								if (imyAnhang.StartsWith("PDF:"))
                                {
									AttachmentName = imyAnhang.Substring(4);
									WordDocument document = new WordDocument(MyLocalAppData + "\\PDF_Template.docx");
									document.ChartToImageConverter = new ChartToImageConverter();
									for (int j = 0; j < Tabelle.Columns.Count; j++)
									{
										DoEvents();
										string suchen = "[" + Tabelle.Columns[j].ColumnName + "]";
										string neu = data[j].ToString();
										// Replaces the tokens in the Word template with case
										// sensitivity and whole-word matching both switched off.
										document.Replace(suchen, neu, false, false);
										AttachmentName.Replace(suchen, neu);
									}
									DocToPDFConverter converter = new DocToPDFConverter();
									PdfDocument pdfDocument = converter.ConvertToPDF(document);
									pdfDocument.Save(MyLocalAppData + "\\" + AttachmentName + ".pdf");
									pdfDocument.Close(true);
									document.Close();
									builder.Attachments.Add(MyLocalAppData + "\\" + AttachmentName + ".pdf");
								}
								else if (File.Exists(imyAnhang)) {
									builder.Attachments.Add(imyAnhang);
								}
								else
								{
									if (imyAnhang != "")
									{
										if (LANG_DE)
										{
											tbLog.Inlines.Add(new Bold(new Run("FEHLER: Der Dateianhang existiert nicht (" + imyAnhang + ")\n")));
											tbLog.Inlines.Add(new Run("Die Verarbeitung wird abgebrochen\n"));
										}
										else
										{
											tbLog.Inlines.Add(new Bold(new Run("Error: File attachment does not exist (" + imyAnhang + ")\n")));
											tbLog.Inlines.Add(new Run("Processing is aborted\n"));
										}
										MyScrollViewer.ScrollToBottom();
										ABBRUCH = true;
									}
								}
							}
							// Turns the builder's HTML, linked images and attachments into the
							// MIME body of the message.
							msg.Body = builder.ToMessageBody();

							DoEvents();

							bool FEHLER = false;
							try
							{
								if (LANG_DE) tbLog.Inlines.Add(new Run("Sende an: " + Emailadresse + " \n"));
								else tbLog.Inlines.Add(new Run("Send to: " + Emailadresse + " \n"));
								MyScrollViewer.ScrollToBottom();
								// Only the send itself is awaited. A failure here is logged,
								// counted and reported in red, and the row is kept so it can be
								// sent again.
								await smtpClient.SendAsync(msg);
								Report += "<tr><td class=\"textbold\">" + Aktuell.ToString() + "</td><td class=\"textcenter\">" + Emailadresse + "</td><td class=\"textcenter\">OK</td></tr>\n";
							}
							catch (Exception er)
							{
								if (LANG_DE) tbLog.Inlines.Add(new Bold(new Run("Fehler beim Senden der E-Mail: " + er.Message + "\n")));
								else tbLog.Inlines.Add(new Bold(new Run("Error sending e-mail: " + er.Message + "\n")));
								MyScrollViewer.ScrollToBottom();
								FEHLER = true;
								Fehler++;
								Report += "<tr><td class=\"textbold\">" + Aktuell.ToString() + "</td><td class=\"textcenter\">" + Emailadresse + "</td><td class=\"textcenter\" style=\"color:red\">" + er.Message + "</td></tr>\n";
							}
							// The temporary PDF for this record is removed after the send attempt,
							// whether the send succeeded or not.
							if(AttachmentName != "") File.Delete(MyLocalAppData + "\\" + AttachmentName + ".pdf");
							// Deleting the sent row and stepping X back leaves only failed and
							// skipped records in the grid, which the closing log message tells the
							// user to send again.
							if (!FEHLER && !TEST)
							{
								data.Delete();
								X--;
							}
						}
					}
					else
					{
						if (LANG_DE) tbLog.Inlines.Add(new Bold(new Run("Datensatz übersprungen, keine Emailadresse vorhanden\n")));
						else tbLog.Inlines.Add(new Bold(new Run("Record skipped, no email address available\n")));
						MyScrollViewer.ScrollToBottom();
						Fehler++;
						Report += "<tr><td class=\"textbold\">" + Aktuell.ToString() + "</td><td class=\"textcenter\">" + Emailadresse + "</td><td class=\"textcenter\" style=\"color:red\">Keine Emailadresse</td></tr>\n";
					}
					if (Aktuell > 20)
					{
						tbLog.Inlines.Add(new Run("Die Verarbeitung wird abgebrochen, Tabelle geleert: Demomodus\n"));
						Tabelle.Clear();
						break;
					}
				}
				else
				{
					// Reached only when ABBRUCH was set during DoEvents; status and progress are
					// reset, and the next loop check ends the run.
					tbStatus.Text = "";
					pbStatus.Value = 0;
				}

			}
			// Closes the SMTP session after the loop, whatever ended it.
			smtpClient.Disconnect(true);

			if (LANG_DE) tbStatus.Text = Aktuell.ToString() + " von " + Ges.ToString() + " Nachrichten gesendet. " + Fehler.ToString() + " Nachrichten mit Fehlern";
			else tbStatus.Text = Aktuell.ToString() + " / " + Ges.ToString() + " Messages sent. " + Fehler.ToString() + " Errors";
			// Guarded because an empty grid leaves Ges at 0.
			if (Ges > 0) pbStatus.Value = Aktuell * 100 / Ges;

			Report += "</table>\n";
			if (LANG_DE) Report += "<p><b>Verarbeitung beendet: ";
			else Report += "<p>Processing finished: ";
			Report += DateTime.Now.ToString() + "</b></p>\n";
			if (LANG_DE) Report += "<p>Es wurden " + Aktuell.ToString() + " von " + Ges.ToString() + " Nachrichten gesendet. " + Fehler.ToString() + " Nachrichten mit Fehlern</p>\n";
			else Report += "<p>Send " + Aktuell.ToString() + " / "+ Ges.ToString() +" messages. " + Fehler.ToString() + " messages with error</p>\n";
			Report += "</body></html>";

			// Overwrites the previous report in MyLocalAppData.
			File.WriteAllText(MyLocalAppData+"\\report.htm", Report);

			if (LANG_DE)
			{
				tbLog.Inlines.Add(new Bold(new Run("Verarbeitung abgeschlossen\n\n")));
				if(Fehler>0)
                {
					tbLog.Inlines.Add(new Bold(new Run("Bei der Verarbeitung gab es Fehler. Sie finden auf der Seite Datenbank alle fehlerhaften Datensätze.\n")));
					tbLog.Inlines.Add(new Bold(new Run("Der Versand kann mit einem erneuten Klick auf senden für diese Nachrichten wiederholt werden.\n")));
				}
			}
			else
			{
				tbLog.Inlines.Add(new Bold(new Run("Processing completed\n\n")));
				if (Fehler > 0)
				{
					tbLog.Inlines.Add(new Bold(new Run("There were errors during processing. You will find all incorrect data records on the Database page.\n")));
					tbLog.Inlines.Add(new Bold(new Run("Shipping can be repeated by clicking on Send again for these messages.\n")));
				}
			}

			// A test run replaces the status line with a fixed one-message summary and fills the
			// progress bar.
			if (TEST)
			{
				if (LANG_DE) tbStatus.Text = "Eine Test Nachricht gesendet. " + Fehler.ToString() + " Nachrichten mit Fehlern";
				else tbStatus.Text = "Test message sent. " + Fehler.ToString() + " Errors";
				pbStatus.Value = 100;
			}

			MyScrollViewer.ScrollToBottom();

			MetroDialogSettings metroDlg = new MetroDialogSettings();
			metroDlg.AnimateShow = true;
			metroDlg.AnimateHide = true;
			metroDlg.AffirmativeButtonText = "OK";
			// The negative button is the report option; choosing it opens report.htm with the
			// program registered for that file type.
			metroDlg.NegativeButtonText = "Report anzeigen";

			MessageDialogResult result = MessageDialogResult.Negative;
			if (LANG_DE) result = await DialogManager.ShowMessageAsync(this, "Fertig !", "Die Verarbeitung ist abgeschlossen", MessageDialogStyle.AffirmativeAndNegative, metroDlg);
			else result = await DialogManager.ShowMessageAsync(this, "Finished !", "Processing completed", MessageDialogStyle.AffirmativeAndNegative, metroDlg);
			if(result == MessageDialogResult.Negative) Process.Start(MyLocalAppData + "\\report.htm");

			// Resets the run flags, so later exports no longer rewrite image sources and a
			// following normal run is not treated as a test.
			CID_ERSETZEN = false;
			btn_abbruch.IsEnabled = false;
			btn_senden.IsEnabled = true;
			btn_Testmail.IsEnabled = true;
			TEST = false;
			// Repeats the clean-up of the last temporary PDF; File.Delete does not throw when the
			// file was already removed after the send.
			if (AttachmentName != "") File.Delete(MyLocalAppData + "\\" + AttachmentName + ".pdf");

		}

		/// <summary>
		/// Sets TEST and reuses the full send handler; that handler is async void, so this call
		/// returns at its first await, and the handler clears TEST itself when the run ends.
		/// </summary>
		private void Btn_Testmail_Click(object sender, RoutedEventArgs e)
		{
			TEST = true;
			Btn_senden_Click(sender, e);
		}

        private void CB_Empfaenger_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			UpdateInfo();
        }

        private void TB_Betreff_TextChanged(object sender, TextChangedEventArgs e)
        {
			UpdateInfo();
		}

		/// <summary>
		/// Logs only while a run is active; the send loop notices the flag at its next check, after
		/// the work in progress on the current record.
		/// </summary>
		private void Btn_abbruch_Click(object sender, RoutedEventArgs e)
		{
			if (!ABBRUCH)
			{
				if (LANG_DE)
				{
					tbLog.Inlines.Add(new Bold(new Run("Abbruch durch Benutzer! ")));
					tbLog.Inlines.Add(new Run("Die Verarbeitung wird abgebrochen\n"));
				}
				else
				{
					tbLog.Inlines.Add(new Bold(new Run("Cancel by user! ")));
					tbLog.Inlines.Add(new Run("Processing is aborted\n"));
				}
			}
			ABBRUCH = true;
		}

		/// <summary>
		/// Opens the link's address with the system's default handler and marks the navigation
		/// handled, so the window does not navigate itself.
		/// </summary>
		private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			var ps = new ProcessStartInfo(e.Uri.AbsoluteUri);
			Process.Start(ps);
			e.Handled = true;
		}

		/// <summary>
		/// Delay holds the pause length in whole seconds; the slider value is truncated, e.g. 4.7
		/// becomes 4.
		/// </summary>
		private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			Konfigurationsdaten.Delay = (int)Slider.Value;
			UpdateInfo();
		}

		/// <summary>
		/// Each settings handler copies its control into Konfigurationsdaten at once and refreshes
		/// the prerequisites; nothing reaches disk until the window closes.
		/// </summary>
		private void Tb_SMTPServer_TextChanged(object sender, TextChangedEventArgs e)
		{
			Konfigurationsdaten.SMTPServer = tb_SMTPServer.Text;
			UpdateInfo();
		}

		private void Tb_AbsenderName_TextChanged(object sender, TextChangedEventArgs e)
		{
			Konfigurationsdaten.AbsenderName = tb_AbsenderName.Text;
			UpdateInfo();
		}

		private void Tb_AbsenderEmail_TextChanged(object sender, TextChangedEventArgs e)
		{
			Konfigurationsdaten.AbsenderAdresse = tb_AbsenderEmail.Text;
			UpdateInfo();
		}

		/// <summary>
		/// Text that is not an integer, including an empty box, falls back to port 25; e.g. "587"
		/// sets 587, and "58a" sets 25.
		/// </summary>
		private void Tb_SMTPPort_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				Konfigurationsdaten.SMTPPort = Int32.Parse(tb_SMTPPort.Text);
			}
			catch
			{
				Konfigurationsdaten.SMTPPort = 25;
			}
			UpdateInfo();
		}

		private void Tb_SMTPUser_TextChanged(object sender, TextChangedEventArgs e)
		{
			Konfigurationsdaten.SMTPUser = tb_SMTPUser.Text;
			UpdateInfo();
		}

		/// <summary>
		/// The password is kept unencrypted in memory and encrypted only when MetroWindow_Closed
		/// writes the file.
		/// </summary>
		private void Tb_SMTPPW_PasswordChanged(object sender, RoutedEventArgs e)
		{
			Konfigurationsdaten.SMTPPass = tb_SMTPPW.Password;
			UpdateInfo();
		}

		/// <summary>
		/// DelayAfter is the number of records between pauses; 0 turns pausing off.
		/// </summary>
		private void PauseSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			Konfigurationsdaten.DelayAfter = (int)PauseSlider.Value;
			UpdateInfo();
		}

        /// <summary>
        /// Only forgets the stored document path, so a later project save records no document file;
        /// the editor content is not touched here.
        /// </summary>
        private void NewMail_Click(object sender, RoutedEventArgs e)
        {
			last_doc = "";
        }

        /// <summary>
        /// Loads the chosen file into the editor and remembers its path, both as the document title
        /// and as last_doc for project saving.
        /// </summary>
        private void LoadMail_Click(object sender, RoutedEventArgs e)
        {
			Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
			openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			if (LANG_DE) openFileDialog.Filter = "HTML Datei (*.htm;*.html)|*.htm;*.html|Word Dokument (*.docx)|*.docx|Word 97-2003 Dokument (*.doc)|*.doc|Rich Text Format Dokument (*.rtf)|*.rtf|Text Dokument (*.txt)|*.txt|Alle Dateien (*.*)|*.*";
			else openFileDialog.Filter = "HTML files (*.htm;*.html)|*.htm;*.html|Word files (*.docx)|*.docx|Word 97-2003 files (*.doc)|*.doc|Rich Text Format (*.rtf)|*.rtf|Text file (*.txt)|*.txt|all files (*.*)|*.*";

			if (openFileDialog.ShowDialog() == true && openFileDialog.FileName != "" && File.Exists(openFileDialog.FileName))
			{
				richTextBoxAdv.Load(openFileDialog.FileName);
				richTextBoxAdv.DocumentTitle = openFileDialog.FileName;
				last_doc = openFileDialog.FileName;
			}
		}

        /// <summary>
        /// Suggests the file name from the current document title and records the chosen path in
        /// last_doc.
        /// </summary>
        private void SaveMail_Click(object sender, RoutedEventArgs e)
        {
			Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
			saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			saveFileDialog.FileName = Path.GetFileName(richTextBoxAdv.DocumentTitle);
			saveFileDialog.OverwritePrompt = true;
			if (LANG_DE) saveFileDialog.Filter = "HTML Datei (*.htm;*.html)|*.htm;*.html|Word Dokument (*.docx)|*.docx|Word 97-2003 Dokument (*.doc)|*.doc|Rich Text Format Dokument (*.rtf)|*.rtf|Text Dokument (*.txt)|*.txt|Alle Dateien (*.*)|*.*";
			else saveFileDialog.Filter = "HTML files (*.htm;*.html)|*.htm;*.html|Word files (*.docx)|*.docx|Word 97-2003 files (*.doc)|*.doc|Rich Text Format (*.rtf)|*.rtf|Text file (*.txt)|*.txt|all files (*.*)|*.*";
			if (saveFileDialog.ShowDialog() == true && saveFileDialog.FileName != "")
			{
				richTextBoxAdv.Save(saveFileDialog.FileName);
				last_doc = saveFileDialog.FileName;
			}
		}

		/// <summary>
		/// Asks for a URL and inserts the picture at the selection; an empty or cancelled input
		/// inserts nothing.
		/// </summary>
		private async void InsertURL_Click(object sender, RoutedEventArgs e)
		{
			MetroDialogSettings metroDlg = new MetroDialogSettings();
			metroDlg.AnimateShow = true;
			metroDlg.AnimateHide = true;
			metroDlg.AffirmativeButtonText = "OK";
			metroDlg.DefaultText = "https://";

			if (LANG_DE)
			{
				string result = await DialogManager.ShowInputAsync(this, "Bilddatei von URL einfügen", "URL (https:// http://)", metroDlg);
				if (result != null && result != "")
				{
					richTextBoxAdv.Selection.InsertPicture(result);
				}
			}
			else
			{
				string result = await DialogManager.ShowInputAsync(this, "Insert image from URL", "URL (https:// http://)", metroDlg);
				if (result != null && result != "")
				{
					richTextBoxAdv.Selection.InsertPicture(result);
				}
			}
		}

		/// <summary>
		/// Adds a fixed file path to the attachment list; the send loop processes the entries in
		/// list order.
		/// </summary>
		private void AddAttachment_Click(object sender, RoutedEventArgs e)
		{
			Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
			if (openFileDialog.ShowDialog() == true)
			{
				CB_Dateianhang.Items.Add(openFileDialog.FileName);
				CB_Dateianhang.SelectedIndex = 0;
			}
		}

        /// <summary>
        /// Lets the user build an attachment path from the column names, e.g. a folder plus
        /// "[Nr].pdf"; the tokens are replaced per record during sending.
        /// </summary>
        private void AddAttachmentField_Click(object sender, RoutedEventArgs e)
        {
			List<string> liste = new List<string>();
			foreach (DataColumn c in Tabelle.Columns)
			{
				liste.Add(c.ColumnName);
			}
			Dateianhang d = new Dateianhang(liste);
			if (d.ShowDialog() == true && d.Eingabe.Text != "")
			{
				CB_Dateianhang.Items.Add(d.Eingabe.Text);
				CB_Dateianhang.SelectedIndex = 0;
			}
		}

        /// <summary>
        /// Removes the selected entry and then selects the first remaining one, if any.
        /// </summary>
        private void RemoveAttachment_Click(object sender, RoutedEventArgs e)
        {
			if(CB_Dateianhang.SelectedIndex >= 0)
			{
				CB_Dateianhang.Items.RemoveAt(CB_Dateianhang.SelectedIndex);
				if(CB_Dateianhang.Items.Count > 0)
					CB_Dateianhang.SelectedIndex = 0;
			}
		}

        /// <summary>
        /// Encrypts the registration and SMTP credential fields in place with a fixed passphrase,
        /// then serializes all settings to config.xml. Afterwards Konfigurationsdaten holds
        /// encrypted values, so this must be its last use; LadeKonfiguration reverses the step at
        /// the next start.
        /// </summary>
        private void MetroWindow_Closed(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(Konfigurationsdaten.RegName)) Konfigurationsdaten.RegName = Encryption.EncryptString(Konfigurationsdaten.RegName, "PersonalMailer");
            if (!String.IsNullOrEmpty(Konfigurationsdaten.RegNR1)) Konfigurationsdaten.RegNR1 = Encryption.EncryptString(Konfigurationsdaten.RegNR1, "PersonalMailer");
            if (!String.IsNullOrEmpty(Konfigurationsdaten.RegNR2)) Konfigurationsdaten.RegNR2 = Encryption.EncryptString(Konfigurationsdaten.RegNR2, "PersonalMailer");
            if (!String.IsNullOrEmpty(Konfigurationsdaten.RegNR3)) Konfigurationsdaten.RegNR3 = Encryption.EncryptString(Konfigurationsdaten.RegNR3, "PersonalMailer");
            if (!String.IsNullOrEmpty(Konfigurationsdaten.RegNR4)) Konfigurationsdaten.RegNR4 = Encryption.EncryptString(Konfigurationsdaten.RegNR4, "PersonalMailer");

            if (!String.IsNullOrEmpty(Konfigurationsdaten.SMTPUser)) Konfigurationsdaten.SMTPUser = Encryption.EncryptString(Konfigurationsdaten.SMTPUser, "PersonalMailer");
            if (!String.IsNullOrEmpty(Konfigurationsdaten.SMTPPass)) Konfigurationsdaten.SMTPPass = Encryption.EncryptString(Konfigurationsdaten.SMTPPass, "PersonalMailer");


            XmlSerializer ser = new XmlSerializer(typeof(Config_Data));
            // StreamWriter replaces any existing config.xml.
            using (StreamWriter writer = new StreamWriter(Konfigurationsdatei))
            {
                ser.Serialize(writer, Konfigurationsdaten);
                writer.Close();
            }
        }

        /// <summary>
        /// Start-up sequence. Settings are loaded first and then pushed into the controls, whose
        /// change handlers write the same values back. Afterwards an optional demo data set is
        /// loaded, and the stored registration is checked to decide SHARE.
        /// </summary>
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
		{
			LadeKonfiguration();
			UpdateInfo();
			// Setting the sliders and text boxes raises their change handlers, which copy the
			// values back into Konfigurationsdaten and call UpdateInfo again.
			Slider.Value = Konfigurationsdaten.Delay;
			PauseSlider.Value = Konfigurationsdaten.DelayAfter;

			tb_SMTPServer.Text = Konfigurationsdaten.SMTPServer;
			tb_SMTPPort.Text = Konfigurationsdaten.SMTPPort.ToString();
			tb_SMTPUser.Text = Konfigurationsdaten.SMTPUser;
			tb_SMTPPW.Password = Konfigurationsdaten.SMTPPass;
			tb_AbsenderEmail.Text = Konfigurationsdaten.AbsenderAdresse;
			tb_AbsenderName.Text = Konfigurationsdaten.AbsenderName;

			// The item order must match SSLMode values 0 to 3 as mapped in Btn_senden_Click;
			// clearing first can raise a selection change with index -1, which
			// Tb_SSL_SelectionChanged ignores.
			tb_SSL.Items.Clear();
			if (LANG_DE)
			{
				tb_SSL.Items.Add("kein SSL");
				tb_SSL.Items.Add("automatisch");
				tb_SSL.Items.Add("StartTLS");
				tb_SSL.Items.Add("SSL");
			}
			else
			{
				tb_SSL.Items.Add("no SSL");
				tb_SSL.Items.Add("automatic");
				tb_SSL.Items.Add("StartTLS");
				tb_SSL.Items.Add("SSL");
			}
			tb_SSL.SelectedIndex = Konfigurationsdaten.SSLMode;
			richTextBoxAdv.DocumentTitle = "Personal Mailer";

			// This prompt entry at index 0 is what UpdateInfo treats as no recipient column
			// chosen.
			if (LANG_DE) CB_Empfaenger.Items.Add("Bitte wählen Sie zunächst eine Datenbank");
			else CB_Empfaenger.Items.Add("Please select a database first");
			CB_Empfaenger.SelectedIndex = 0;

			//Demo laden, wenn vorhanden
			if (File.Exists("Demo.csv") && File.Exists("Demo.htm"))
			{
				// The demo files are looked up relative to the current working directory and read
				// with ";" as the separator.
				ExcelEngine excelEngine = new ExcelEngine();
				excelEngine.Excel.CSVSeparator = ";";
				IWorkbook workbook = excelEngine.Excel.Workbooks.Open("demo.csv", ExcelOpenType.Automatic);
				IWorksheet worksheet = workbook.Worksheets[0];
				// ExportDataTable with ColumnNames takes the first used row as column names, so
				// the remaining rows become the records.
				Tabelle = worksheet.ExportDataTable(worksheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
				DataView dataView = new DataView(Tabelle);
				myDataGrid.ItemsSource = dataView;
				List<string> liste = new List<string>();
				if (LANG_DE) liste.Add("Wählen Sie hier die Datenspalte, in der sich die Emailadressen befinden");
				else liste.Add("Select here the data column in which the email addresses are located");
				// Rebuilds both token menus. The editor menu inserts a column token into the
				// message; the subject menu starts with a Unicode entry and a separator.
				// CB_Empfaenger gets the prompt followed by one token per column. DB_laden_Click,
				// Access_laden_Click and LoadProject_Click repeat this pattern.
				myContextMenu.Items.Clear();
				CM_Betreff.Items.Clear();
				MenuItem spezialItem = new MenuItem();
				spezialItem.Header = "Unicode Zeichen einfügen";
				spezialItem.Click += CM_Betreff_UnicodeClick;
				CM_Betreff.Items.Add(spezialItem);
				Separator s = new Separator();
				CM_Betreff.Items.Add(s);
				foreach (DataColumn c in Tabelle.Columns)
				{
					string spaltenName = c.ColumnName;
					MenuItem mItem1 = new MenuItem();
					mItem1.Header = "[" + spaltenName + "]";
					mItem1.Click += MyContextMenu_FieldClick;
					myContextMenu.Items.Add(mItem1);
					MenuItem mItem2 = new MenuItem();
					mItem2.Header = "[" + spaltenName + "]";
					mItem2.Click += CM_Betreff_FieldClick;
					CM_Betreff.Items.Add(mItem2);
					liste.Add("[" + spaltenName + "]");
				}
				// ItemsSource is detached before Items.Clear, because WPF rejects changes to Items
				// while ItemsSource is set; this also removes the prompt added directly to Items
				// earlier.
				CB_Empfaenger.ItemsSource = null;
				CB_Empfaenger.Items.Clear();
				CB_Empfaenger.ItemsSource = liste;
				CB_Empfaenger.SelectedIndex = 0;
				// Rows.Count() - 1 leaves out the header row that supplied the column names.
				if (LANG_DE) Label_Datenbank.Content = "Datenbank: " + "Demo.csv" + "  -  Tabelle: " + workbook.ActiveSheet.Name + "  -  " + (workbook.ActiveSheet.Rows.Count() - 1).ToString() + " Datensätze";
				else Label_Datenbank.Content = "Database: " + "Demo.csv" + "  -  Table: " + workbook.ActiveSheet.Name + "  -  " + (workbook.ActiveSheet.Rows.Count() - 1).ToString() + " Records";
				TB_Betreff.Text = "Demo an [Vorname][Name]";
				// Index 8 selects the eighth column token after the prompt, fixed for the demo
				// table's layout.
				CB_Empfaenger.SelectedIndex = 8;
				richTextBoxAdv.Load("Demo.htm");
				richTextBoxAdv.DocumentTitle = "Demo";
			}

			// Recomputes the expected code from the stored name and the third and fourth groups,
			// then compares it with all four stored groups. A match unlocks full use; a mismatch
			// or incomplete data clears the stored registration and keeps SHARE set.
			if (!String.IsNullOrEmpty(Konfigurationsdaten.RegName) && !String.IsNullOrEmpty(Konfigurationsdaten.RegNR1) && !String.IsNullOrEmpty(Konfigurationsdaten.RegNR2) && !String.IsNullOrEmpty(Konfigurationsdaten.RegNR3) && !String.IsNullOrEmpty(Konfigurationsdaten.RegNR4))
            {
                Int32 Code1 = 0;
                Int32 Code2 = 0;
                Int32 Code4 = 0;
                try
                {
                    // Groups that are not integers make Convert throw; the empty catch then leaves
                    // the seeds at 0.
                    Code1 = Convert.ToInt32(Konfigurationsdaten.RegNR3) * 3 + Convert.ToInt32(Konfigurationsdaten.RegNR4) * 2;
                    Code2 = Convert.ToInt32(Konfigurationsdaten.RegNR4) * 3 + Convert.ToInt32(Konfigurationsdaten.RegNR3) * 2;
                    Code4 = Convert.ToInt32(Konfigurationsdaten.RegNR4);
                }
                catch
                {

                }
                // Each character of the name adds a term derived from its character code and from
                // the fourth group, so the result depends on both the name and the numbers.
                for (int i = 0; i < Konfigurationsdaten.RegName.Length; i++)
                {
                    Int32 z = (Int32)Konfigurationsdaten.RegName[i];
                    Code1 += (4 + z * 10 / 3 + (Code4 * 2));
                    Code2 += (5 + z * 5 / 2 + (Code4 * 3));
                }
                while (Code1 > 9999) Code1 -= 10000;
                while (Code2 > 9999) Code2 -= 10000;
                while (Code1 < 1000) Code1 += 1000;
                while (Code2 < 1000) Code2 += 1000;
                // After the folding loops both values lie between 1000 and 9999. The expected code
                // joins them with PrgID and the fourth group, and must equal the stored groups
                // exactly as text.
                string c1 = Code1.ToString() + "-" + Code2.ToString() + "-" + PrgID.ToString() + "-" + Code4.ToString();
                string c2 = Konfigurationsdaten.RegNR1 + "-" + Konfigurationsdaten.RegNR2 + "-" + Konfigurationsdaten.RegNR3 + "-" + Konfigurationsdaten.RegNR4;
                if (c1 == c2)
                {
                    // On a match the inputs are locked and display zeros, so the stored numbers
                    // are not shown.
                    tb_RegName.IsEnabled = false;
                    tb_RegNr1.IsEnabled = false;
                    tb_RegNr2.IsEnabled = false;
                    tb_RegNr3.IsEnabled = false;
                    tb_RegNr4.IsEnabled = false;
                    Btn_reg.IsEnabled = false;
                    if (LANG_DE) Btn_reg.Content = "Registrierung erfolgreich";
                    else Btn_reg.Content = "Registration successful";
                    SHARE = false;
                    tb_RegName.Text = Konfigurationsdaten.RegName;
                    tb_RegNr1.Text = "0000";
                    tb_RegNr2.Text = "0000";
                    tb_RegNr3.Text = "0000";
                    tb_RegNr4.Text = "0000";
                }
                else
                {
                    // A mismatch wipes the stored registration, so MetroWindow_Closed saves empty
                    // fields.
                    Konfigurationsdaten.RegName = "";
                    Konfigurationsdaten.RegNR1 = "";
                    Konfigurationsdaten.RegNR2 = "";
                    Konfigurationsdaten.RegNR3 = "";
                    Konfigurationsdaten.RegNR4 = "";
                    SHARE = true;
                }
            }
            else
            {
                Konfigurationsdaten.RegName = "";
                Konfigurationsdaten.RegNR1 = "";
                Konfigurationsdaten.RegNR2 = "";
                Konfigurationsdaten.RegNR3 = "";
                Konfigurationsdaten.RegNR4 = "";
                SHARE = true;
            }
        }

        /// <summary>
        /// Reads config.xml into a separate Config_Data and copies each field into
        /// Konfigurationsdaten, decrypting the non-empty credential and registration fields. Any
        /// exception, such as a missing file at first start, resets every field to defaults: port
        /// 25, SSL mode 1 (automatic), no pause and empty strings.
        /// </summary>
        private void LadeKonfiguration()
        {
            try
            {
                //Wenn die Datei existiert, dann laden
                XmlSerializer ser = new XmlSerializer(typeof(Config_Data));
                Config_Data d = new Config_Data();
                using (StreamReader reader = new StreamReader(Konfigurationsdatei))
                {
                    d = ser.Deserialize(reader) as Config_Data;
					// Fields that were empty when saved were not encrypted, so they are skipped
					// and Konfigurationsdaten keeps its current value for them.
					if (!String.IsNullOrEmpty(d.RegName))
					{
						Konfigurationsdaten.RegName = Encryption.DecryptString(d.RegName, "PersonalMailer");
					}

					if (!String.IsNullOrEmpty(d.RegNR1))
					{
						Konfigurationsdaten.RegNR1 = Encryption.DecryptString(d.RegNR1, "PersonalMailer");
					}

					if (!String.IsNullOrEmpty(d.RegNR2))
					{
						Konfigurationsdaten.RegNR2 = Encryption.DecryptString(d.RegNR2, "PersonalMailer");
					}

					if (!String.IsNullOrEmpty(d.RegNR3))
					{
						Konfigurationsdaten.RegNR3 = Encryption.DecryptString(d.RegNR3, "PersonalMailer");
					}

					if (!String.IsNullOrEmpty(d.RegNR4))
					{
						Konfigurationsdaten.RegNR4 = Encryption.DecryptString(d.RegNR4, "PersonalMailer");
					}

                    if (!String.IsNullOrEmpty(d.SMTPUser))
                    {
                        Konfigurationsdaten.SMTPUser = Encryption.DecryptString(d.SMTPUser, "PersonalMailer");
                    }

                    if (!String.IsNullOrEmpty(d.SMTPPass))
                    {
                        Konfigurationsdaten.SMTPPass = Encryption.DecryptString(d.SMTPPass, "PersonalMailer");
                    }

                    // Plain fields are copied as stored; SSLMode keeps the tb_SSL index numbering.
                    Konfigurationsdaten.SMTPServer = d.SMTPServer;
                    Konfigurationsdaten.SMTPPort = d.SMTPPort;
                    Konfigurationsdaten.AbsenderAdresse = d.AbsenderAdresse;
                    Konfigurationsdaten.AbsenderName = d.AbsenderName;
                    Konfigurationsdaten.Delay = d.Delay;
                    Konfigurationsdaten.DelayAfter = d.DelayAfter;
					Konfigurationsdaten.SSLMode = d.SSLMode;

                    reader.Close();
                }
            }
            catch (Exception)
            {
                Konfigurationsdaten.RegName = "";
                Konfigurationsdaten.RegNR1 = "";
                Konfigurationsdaten.RegNR2 = "";
                Konfigurationsdaten.RegNR3 = "";
                Konfigurationsdaten.RegNR4 = "";
                Konfigurationsdaten.Delay = 0;
                Konfigurationsdaten.DelayAfter = 0;
                Konfigurationsdaten.SMTPServer = "";
                Konfigurationsdaten.SMTPPort = 25;
                Konfigurationsdaten.SMTPUser = "";
                Konfigurationsdaten.SMTPPass = "";
				Konfigurationsdaten.SSLMode = 1;
				Konfigurationsdaten.AbsenderAdresse = "";
				Konfigurationsdaten.AbsenderName = "";
            }
        }

		/// <summary>
		/// Processes pending dispatcher work synchronously. It pushes a nested frame and queues a
		/// Background-priority callback that ends it, so all queued input and render work of higher
		/// priority runs first. Other handlers, such as the cancel button, can run inside this
		/// call.
		/// </summary>
		public void DoEvents()
		{
			DispatcherFrame lFrame = new DispatcherFrame();
			Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), lFrame);
			Dispatcher.PushFrame(lFrame);
		}

		/// <summary>
		/// Setting Continue to false lets Dispatcher.PushFrame in DoEvents return.
		/// </summary>
		public object ExitFrame(object f)
		{
			((DispatcherFrame)f).Continue = false;
			return null;
		}

		/// <summary>
		/// Copies the entered name and four groups into Konfigurationsdaten and checks them the
		/// same way as MetroWindow_Loaded. A match locks the inputs and clears SHARE, showing
		/// thanks only while the name box is still enabled. A mismatch clears the stored data and
		/// shows an error. If any field is empty, only the copy happens.
		/// </summary>
		private async void Btn_reg_Click(object sender, RoutedEventArgs e)
		{
			Konfigurationsdaten.RegName = tb_RegName.Text;
			Konfigurationsdaten.RegNR1 = tb_RegNr1.Text;
			Konfigurationsdaten.RegNR2 = tb_RegNr2.Text;
			Konfigurationsdaten.RegNR3 = tb_RegNr3.Text;
			Konfigurationsdaten.RegNR4 = tb_RegNr4.Text;
			if (!String.IsNullOrEmpty(Konfigurationsdaten.RegName) && !String.IsNullOrEmpty(Konfigurationsdaten.RegNR1) && !String.IsNullOrEmpty(Konfigurationsdaten.RegNR2) && !String.IsNullOrEmpty(Konfigurationsdaten.RegNR3) && !String.IsNullOrEmpty(Konfigurationsdaten.RegNR4))
			{
				Int32 Code1 = 0;
				Int32 Code2 = 0;
				Int32 Code4 = 0;
				try
				{
					// Uses the same seeds as the start-up check; both computations must stay
					// identical, or a registration accepted here fails on the next start.
					Code1 = Convert.ToInt32(Konfigurationsdaten.RegNR3) * 3 + Convert.ToInt32(Konfigurationsdaten.RegNR4) * 2;
					Code2 = Convert.ToInt32(Konfigurationsdaten.RegNR4) * 3 + Convert.ToInt32(Konfigurationsdaten.RegNR3) * 2;
					Code4 = Convert.ToInt32(Konfigurationsdaten.RegNR4);
				}
				catch
				{

				}
				for (int i = 0; i < Konfigurationsdaten.RegName.Length; i++)
				{
					Int32 z = (Int32)Konfigurationsdaten.RegName[i];
					Code1 += (4 + z * 10 / 3 + (Code4 * 2));
					Code2 += (5 + z * 5 / 2 + (Code4 * 3));
				}
				while (Code1 > 9999) Code1 -= 10000;
				while (Code2 > 9999) Code2 -= 10000;
				while (Code1 < 1000) Code1 += 1000;
				while (Code2 < 1000) Code2 += 1000;
				string c1 = Code1.ToString() + "-" + Code2.ToString() + "-" + PrgID.ToString() + "-" + Code4.ToString();
				string c2 = Konfigurationsdaten.RegNR1 + "-" + Konfigurationsdaten.RegNR2 + "-" + Konfigurationsdaten.RegNR3 + "-" + Konfigurationsdaten.RegNR4;
				if (c1 == c2)
                {
                    if(tb_RegName.IsEnabled)
                    {
                        MetroDialogSettings metroDlg = new MetroDialogSettings();
						metroDlg.AnimateShow = true;
						metroDlg.AnimateHide = true;
						metroDlg.AffirmativeButtonText = "OK";
                        if (LANG_DE) await DialogManager.ShowMessageAsync(this, "Danke für Ihre Registrierung !", "Das Programm wurde für sie unter dem Namen " + Konfigurationsdaten.RegName + " registriert.", MessageDialogStyle.Affirmative, metroDlg);
                        else await DialogManager.ShowMessageAsync(this, "Thank you for your registration !", "Your registration name: " + Konfigurationsdaten.RegName, MessageDialogStyle.Affirmative, metroDlg);
                    }
					tb_RegName.IsEnabled = false;
					tb_RegNr1.IsEnabled = false;
					tb_RegNr2.IsEnabled = false;
					tb_RegNr3.IsEnabled = false;
					tb_RegNr4.IsEnabled = false;
					Btn_reg.IsEnabled = false;
					if (LANG_DE) Btn_reg.Content = "Registrierung erfolgreich";
					else Btn_reg.Content = "Registration successful";
					SHARE = false;
					tb_RegName.Text = Konfigurationsdaten.RegName;
					tb_RegNr1.Text = "0000";
					tb_RegNr2.Text = "0000";
					tb_RegNr3.Text = "0000";
					tb_RegNr4.Text = "0000";
				}
				else
                {
                    Konfigurationsdaten.RegName = "";
                    Konfigurationsdaten.RegNR1 = "";
                    Konfigurationsdaten.RegNR2 = "";
                    Konfigurationsdaten.RegNR3 = "";
                    Konfigurationsdaten.RegNR4 = "";
                    SHARE = true;
                    MetroDialogSettings metroDlg = new MetroDialogSettings();
					metroDlg.AnimateShow = true;
					metroDlg.AnimateHide = true;
					metroDlg.AffirmativeButtonText = "OK";
                    if (LANG_DE) await DialogManager.ShowMessageAsync(this, "Fehler !", "Die angegebenen Registrierungsdaten sind nicht korrekt.", MessageDialogStyle.Affirmative, metroDlg);
					else await DialogManager.ShowMessageAsync(this, "Error !", "The specified registration datas are incorrect", MessageDialogStyle.Affirmative, metroDlg);
				}
			}
		}

		/// <summary>
		/// Inserts the clicked menu item's header, a "[Column]" token, at the editor's selection.
		/// </summary>
		private void MyContextMenu_FieldClick(object sender, RoutedEventArgs e)
		{
			MenuItem m = sender as MenuItem;
			richTextBoxAdv.Selection.InsertText(m.Header.ToString());
		}

		/// <summary>
		/// Replaces the subject's selected text with the character chosen in the Unicode dialog, or
		/// inserts it at the caret.
		/// </summary>
		private void CM_Betreff_UnicodeClick(object sender, RoutedEventArgs e)
		{
			Unicode u = new Unicode();
			if(u.ShowDialog() == true)
            {
				TB_Betreff.SelectedText = u.CB_Unicode.Text;
			}
		}

		/// <summary>
		/// Inserts the clicked token into the subject, replacing any selected text.
		/// </summary>
		private void CM_Betreff_FieldClick(object sender, RoutedEventArgs e)
		{
			MenuItem m = sender as MenuItem;
			TB_Betreff.SelectedText = m.Header.ToString();
		}

		/// <summary>
		/// Restores a saved mailing: subject, source reference, document and recipient column. The
		/// data are read again from the source file, not from the project. Load errors of the
		/// source are shown, and the method still rebuilds the menus and calls UpdateInfo.
		/// </summary>
		private void LoadProject_Click(object sender, RoutedEventArgs e)
		{
			Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
			openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			if(LANG_DE)	openFileDialog.Filter = "Personal Mailer Projekt (*.pmxml)|*.pmxml";
			else openFileDialog.Filter = "Personal Mailer Project (*.pmxml)|*.pmxml";
			if (openFileDialog.ShowDialog() == true && openFileDialog.FileName != "" && File.Exists(openFileDialog.FileName))
			{
				// Empties the current rows and columns first; Excel and CSV sources then replace
				// Tabelle with a new table, while Access fills this emptied one.
				Tabelle.Clear();
				Tabelle.Columns.Clear();
				try
				{
					XmlSerializer ser = new XmlSerializer(typeof(Projekt));
					using (StreamReader reader = new StreamReader(openFileDialog.FileName))
					{
						Projekt d = ser.Deserialize(reader) as Projekt;
						TB_Betreff.Text = d.Betreff;
						last_db = d.Datenbank;
						last_db_type = d.DatenbankTyp;
						last_table = d.Tabelle;
						last_table_index = d.TabelleIndex;
						last_doc = d.EmailText;
						// The message is reloaded only if the recorded document path is set and
						// the file still exists.
						if (d.EmailText != "" && File.Exists(d.EmailText))
						{
							richTextBoxAdv.Load(d.EmailText);
						}

						if (d.DatenbankTyp == 1)
						{
							try
							{
								ExcelEngine excelEngine = new ExcelEngine();
								IWorkbook workbook = excelEngine.Excel.Workbooks.Open(d.Datenbank, ExcelOpenType.Automatic);
								// Excel sources select the sheet by its saved name, not by
								// TabelleIndex.
								IWorksheet worksheet = workbook.Worksheets[d.Tabelle];
								Tabelle = worksheet.ExportDataTable(worksheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
								myDataGrid.ItemsSource = new DataView(Tabelle);
							}
							catch(Exception ex)
                            {
								if (LANG_DE) MessageBox.Show("Die Datenbank aus Ihrem Projekt konnte nicht geladen werden. :" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
								else MessageBox.Show("The database from your project could not be loaded. :" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
							}
						}
						else if (d.DatenbankTyp == 2)
						{
							ExcelEngine excelEngine = new ExcelEngine();
							// For CSV projects the saved table field holds the separator chosen in
							// DB_laden_Click, e.g. ";" or "#".
							excelEngine.Excel.CSVSeparator = d.Tabelle;
							try
							{
								IWorkbook workbook = excelEngine.Excel.Workbooks.Open(d.Datenbank, ExcelOpenType.Automatic);
								IWorksheet worksheet = workbook.Worksheets[0];
								Tabelle = worksheet.ExportDataTable(worksheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
								myDataGrid.ItemsSource = new DataView(Tabelle);
							}
							catch (Exception ex)
							{
								if (LANG_DE) MessageBox.Show("Die CSV Datei aus Ihrem Projekt konnte nicht geladen werden. :" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
								else MessageBox.Show("The CSV file from your project could not be loaded. :" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
							}
						}
						else if (d.DatenbankTyp == 3)
						{
							try
							{
								using (OleDbConnection conn = new OleDbConnection("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + d.Datenbank))
								{
									conn.Open();
									OleDbCommand c = conn.CreateCommand();
									// Closing brackets in the table name are doubled inside the
									// bracketed identifier; e.g. a table named a]b becomes [a]]b].
									c.CommandText = "SELECT * from [" + d.Tabelle.Replace("]", "]]") + "]";
									c.CommandType = CommandType.Text;
									OleDbDataAdapter adapter = new OleDbDataAdapter(c);
									adapter.Fill(Tabelle);
								}
								myDataGrid.ItemsSource = new DataView(Tabelle);
							}
							catch (Exception ex)
							{
								if (LANG_DE) MessageBox.Show("Die Access Datenbank aus Ihrem Projekt konnte nicht geladen werden. :" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
								else MessageBox.Show("The Access database from your project could not be loaded. :" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
							}
						}
						else if (d.DatenbankTyp == 4)
						{
							reader.Close();
						}

						List<string> liste = new List<string>();
						if (LANG_DE) liste.Add("Wählen Sie hier die Datenspalte, in der sich die Emailadressen befinden");
						else liste.Add("Select here the data column in which the email addresses are located");
						myContextMenu.Items.Clear();
						CM_Betreff.Items.Clear();	
						MenuItem spezialItem = new MenuItem();
						spezialItem.Header = "Unicode Zeichen einfügen";
						spezialItem.Click += CM_Betreff_UnicodeClick;
						CM_Betreff.Items.Add(spezialItem);
						Separator s = new Separator();
						CM_Betreff.Items.Add(s);
						int SpaltenIndex = 0;
						int Spaltenmerker = 0;
						foreach (DataColumn c in Tabelle.Columns)
						{
							string spaltenName = c.ColumnName;
							MenuItem mItem1 = new MenuItem();
							mItem1.Header = "[" + spaltenName + "]";
							mItem1.Click += MyContextMenu_FieldClick;
							myContextMenu.Items.Add(mItem1);
							MenuItem mItem2 = new MenuItem();
							mItem2.Header = "[" + spaltenName + "]";
							mItem2.Click += CM_Betreff_FieldClick;
							CM_Betreff.Items.Add(mItem2);
							liste.Add("[" + spaltenName + "]");
							// Restores the recipient column as the position of the saved token
							// plus 1 for the prompt; e.g. "[Email]" as the third column gives
							// index 3, and a token not found leaves index 0, the prompt.
							if ("[" + spaltenName + "]" == d.EmailFeld) SpaltenIndex = Spaltenmerker + 1;
							Spaltenmerker++;
						}
						CB_Empfaenger.ItemsSource = null;
						CB_Empfaenger.Items.Clear();
						CB_Empfaenger.ItemsSource = liste;
						CB_Empfaenger.SelectedIndex = SpaltenIndex;
						if (LANG_DE) Label_Datenbank.Content = "Datenbank: " + d.Datenbank + "  -  Tabelle: " + d.Tabelle + "  -  " + ((DataView)myDataGrid.ItemsSource).Count.ToString() + " Datensätze";
						else Label_Datenbank.Content = "Database: " + d.Datenbank + "  -  Table: " + d.Tabelle + "  -  " + ((DataView)myDataGrid.ItemsSource).Count.ToString() + " Records";
					}
				}
				catch(Exception ex)
                {
					MessageBox.Show("Fehler Projektdatei :" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			// Runs whether or not a project was loaded, so the buttons reflect the current state.
			UpdateInfo();
		}

        /// <summary>
        /// Saves references rather than data: the subject, the source path, type and table, the
        /// recipient token and the document path, plus the current editor HTML. The suggested file
        /// name is the document title without its extension.
        /// </summary>
        private void SaveProject_Click(object sender, RoutedEventArgs e)
		{
			Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
			saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			saveFileDialog.FileName = Path.GetFileNameWithoutExtension(richTextBoxAdv.DocumentTitle);
			saveFileDialog.OverwritePrompt = true;
			if (LANG_DE) saveFileDialog.Filter = "Personal Mailer Projekt (*.pmxml)|*.pmxml";
			else saveFileDialog.Filter = "Personal Mailer Project (*.pmxml)|*.pmxml";
			if (saveFileDialog.ShowDialog() == true && saveFileDialog.FileName != "")
			{
				Stream storeStream = new MemoryStream();
				richTextBoxAdv.Save(storeStream, Syncfusion.Windows.Controls.RichTextBoxAdv.FormatType.Html);
				storeStream.Position = 0;
				byte[] htmlBytes = new byte[storeStream.Length];
				storeStream.Read(htmlBytes, 0, htmlBytes.Length);
				string HTML = Encoding.GetEncoding("ASCII").GetString(htmlBytes, 0, htmlBytes.Length);

				Projekt d = new Projekt();
				d.Betreff = TB_Betreff.Text;
				d.Datenbank = last_db;
				d.DatenbankTyp = last_db_type;
				// Stores the visible token text, such as "[Email]", which LoadProject_Click
				// matches against the column names.
				d.EmailFeld = CB_Empfaenger.Text;
				d.EmailHTML = HTML;
				d.EmailText = last_doc;
				d.Tabelle = last_table;
				d.TabelleIndex = last_table_index;
				using (StreamWriter writer = new StreamWriter(saveFileDialog.FileName))
				{
					XmlSerializer ser = new XmlSerializer(typeof(Projekt));
					ser.Serialize(writer, d);
					writer.Close();
				}
			}
		}

		/// <summary>
		/// Loads an Excel workbook or a CSV/TXT file into Tabelle. CSV files first ask for the
		/// separator and workbooks with several sheets for the sheet. The last_* fields are updated
		/// so a project can reopen the same source. Failures to open or export are shown in a
		/// dialog.
		/// </summary>
		private async void DB_laden_Click(object sender, RoutedEventArgs e)
		{
			Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
			openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			if (LANG_DE) openFileDialog.Filter = "Excel Dateien (*.xls;*.xlsx;*.xlsm;*.xlt;*.xltx)|*.xls;*.xlsx;*.xlsm;*.xlt;*.xltx|CSV Dateien (*.csv;*.txt)|*.csv;*.txt|Alle Dateien (*.*)|*.*";
			else openFileDialog.Filter = "Excel files (*.xls;*.xlsx;*.xlsm;*.xlt;*.xltx)|*.xls;*.xlsx;*.xlsm;*.xlt;*.xltx|CSV files (*.csv;*.txt)|*.csv;*.txt|all files (*.*)|*.*";
			if (openFileDialog.ShowDialog() == true && openFileDialog.FileName!="" && File.Exists(openFileDialog.FileName))
			{
				ExcelEngine excelEngine = new ExcelEngine();
				// ";" is the default separator and stays in effect if the separator dialog is
				// cancelled.
				excelEngine.Excel.CSVSeparator = ";";
				List<string> exts = new List<string> { ".csv", ".txt" };
				if (exts.Contains(Path.GetExtension(openFileDialog.FileName)))
				{
					List<string> liste = new List<string>();
					liste.Add(";");
					liste.Add(",");
					liste.Add("#");
					Auswahldialog ad = new Auswahldialog(liste);
					if (LANG_DE) ad.lbl_Bezeichnung.Content = "Bitte wählen Sie das Trennzeichen der Tabelle";
					else ad.lbl_Bezeichnung.Content = "Please select the delimiter of the table";
					if (ad.ShowDialog() == true)
					{
						// The chosen separator is also stored in last_table, which
						// LoadProject_Click reads back as the separator.
						excelEngine.Excel.CSVSeparator = ad.CB_Auswahl.SelectedValue.ToString();
						last_db = openFileDialog.FileName;
						last_db_type = 2;
						last_table_index = 0;
						last_table = ad.CB_Auswahl.SelectedValue.ToString();
					}
				}


				try
                {
					IWorkbook workbook = excelEngine.Excel.Workbooks.Open(openFileDialog.FileName, ExcelOpenType.Automatic);
					IWorksheet worksheet = workbook.Worksheets[0];
					exts.Clear();
					exts.Add(".xls");
					exts.Add(".xlsx");
					exts.Add(".xlsm");
					exts.Add(".xlt");
					exts.Add(".xltx");
					// Sheet selection applies only to Excel extensions; CSV files use their single
					// worksheet.
					if (exts.Contains(Path.GetExtension(openFileDialog.FileName)))
					{
						if (workbook.Worksheets.Count > 1)
						{
							List<string> liste = new List<string>();
							for (int i = 0; i < workbook.Worksheets.Count; i++)
							{
								liste.Add(workbook.Worksheets[i].Name);
							}
							Auswahldialog ad = new Auswahldialog(liste);
							if (LANG_DE) ad.lbl_Bezeichnung.Content = "Bitte wählen Sie die gewünschte Tabelle";
							else ad.lbl_Bezeichnung.Content = "Please select the desired table";
							if (ad.ShowDialog() == true)
							{
								// SelectedIndex matches the worksheet index, because the list was
								// filled in worksheet order.
								worksheet = workbook.Worksheets[ad.CB_Auswahl.SelectedIndex];
								last_db = openFileDialog.FileName;
								last_db_type = 1;
								last_table_index = ad.CB_Auswahl.SelectedIndex;
								last_table = worksheet.Name;
							}
						}
						else
						{
							last_db = openFileDialog.FileName;
							last_db_type = 1;
							last_table_index = 0;
							last_table = worksheet.Name;
						}
					}
					// The first used row becomes the column names, and the remaining rows become
					// the records.
					Tabelle = worksheet.ExportDataTable(worksheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
					DataView dataView = new DataView(Tabelle);
					myDataGrid.ItemsSource = dataView;
					List<string> liste2 = new List<string>();
					if (LANG_DE) liste2.Add("Wählen Sie hier die Datenspalte, in der sich die Emailadressen befinden");
					else liste2.Add("Select here the data column in which the email addresses are located");
					myContextMenu.Items.Clear();
					CM_Betreff.Items.Clear();
					MenuItem spezialItem = new MenuItem();
					if (LANG_DE) spezialItem.Header = "Unicode Zeichen einfügen";
					else spezialItem.Header = "Insert unicode";
					spezialItem.Click += CM_Betreff_UnicodeClick;
					CM_Betreff.Items.Add(spezialItem);
					Separator s = new Separator();
					CM_Betreff.Items.Add(s);
					foreach (DataColumn c in Tabelle.Columns)
					{
						string spaltenName = c.ColumnName;
						MenuItem mItem1 = new MenuItem();
						mItem1.Header = "[" + spaltenName + "]";
						mItem1.Click += MyContextMenu_FieldClick;
						myContextMenu.Items.Add(mItem1);
						MenuItem mItem2 = new MenuItem();
						mItem2.Header = "[" + spaltenName + "]";
						mItem2.Click += CM_Betreff_FieldClick;
						CM_Betreff.Items.Add(mItem2);
						liste2.Add("[" + spaltenName + "]");
					}
					CB_Empfaenger.ItemsSource = null;
					CB_Empfaenger.Items.Clear();
					CB_Empfaenger.ItemsSource = liste2;
					CB_Empfaenger.SelectedIndex = 0;
					// Rows.Count() - 1 leaves out the header row.
					if (LANG_DE) Label_Datenbank.Content = "Datenbank: " + Path.GetFileName(openFileDialog.FileName) + "  -  Tabelle: " + worksheet.Name + "  -  " + (worksheet.Rows.Count() - 1).ToString() + " Datensätze";
					else Label_Datenbank.Content = "Database: " + Path.GetFileName(openFileDialog.FileName) + "  -  Table: " + worksheet.Name + "  -  " + (worksheet.Rows.Count() - 1).ToString() + " Records";
				}
				catch (Exception ex)
                {
					MetroDialogSettings metroDlg = new MetroDialogSettings();
					metroDlg.AnimateShow = true;
					metroDlg.AnimateHide = true;
					metroDlg.AffirmativeButtonText = "OK";
					if (LANG_DE) await DialogManager.ShowMessageAsync(this, "Die Tabelle konnte nicht geladen werden !", ex.Message, MessageDialogStyle.Affirmative, metroDlg);
					else await DialogManager.ShowMessageAsync(this, "The table could not be loaded !", ex.Message, MessageDialogStyle.Affirmative, metroDlg);
				}
			}
		}

		/// <summary>
		/// Loads one table of an Access database through the ACE OLE DB provider. Creating,
		/// opening, reading the schema and filling each have their own error message and return
		/// early. Once opened, the connection is closed on every path.
		/// </summary>
		private void Access_laden_Click(object sender, RoutedEventArgs e)
		{
			Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
			openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			if (LANG_DE) openFileDialog.Filter = "Access Dateien (*.mdb;*.accdb)|*.mdb;*.accdb";
			else openFileDialog.Filter = "Access Files (*.mdb;*.accdb)|*.mdb;*.accdb";
			if (openFileDialog.ShowDialog() == true && openFileDialog.FileName != "" && File.Exists(openFileDialog.FileName))
			{

				OleDbConnection conn;
				try
                {
					conn = new OleDbConnection("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + openFileDialog.FileName);
				}
				catch(Exception ex)
                {
					if (LANG_DE) MessageBox.Show("Der Datenbank Provider Microsoft.ACE.OLEDB.12.0 fehlt. Fehlermeldung: " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
					else MessageBox.Show("Missing database provider Microsoft.ACE.OLEDB.12.0. Errormessage: " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				try
				{
					conn.Open();
				}
				catch (Exception ex)
				{
					if (LANG_DE) MessageBox.Show("Keine Verbindung zur Datenbank. Möglicherweise ist Office nicht (vollständig) installiert oder Office und Personal Mailer sind in unterschiedlichen Varianten 32/64 Bit installiert. Fehlermeldung: " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
					else MessageBox.Show("No connection to the database. Office may not be (fully) installed, or Office and Personal Mailer are different 32/64 bit variants. Errormessage: " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				DataTable tablesSchema;
				try
                {
					tablesSchema = conn.GetSchema("Tables");
				}
				catch(Exception ex)
                {
					if (LANG_DE) MessageBox.Show("Tabellen der Datenbank können nicht geladen werden. Fehlermeldung: " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
					else MessageBox.Show("Tables of the database can not be loaded. Error message: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					conn.Close();
					return;
				}
				List<string> liste = new List<string>();
				// Only schema rows whose TABLE_TYPE is exactly "TABLE" are offered, which leaves
				// out all other object types.
				foreach (DataRow row in tablesSchema.Rows)
				{
					if (row.Field<string>("TABLE_TYPE") == "TABLE")
					{
						liste.Add(row.Field<string>("TABLE_NAME"));
					}
				}
				Auswahldialog ad = new Auswahldialog(liste);
				if (LANG_DE) ad.lbl_Bezeichnung.Content = "Bitte wählen Sie die gewünschte Tabelle";
				else ad.lbl_Bezeichnung.Content = "Please select table";

				if (ad.ShowDialog() == true)
				{
					OleDbCommand c = conn.CreateCommand();
					// Bracket-quotes the chosen name and doubles any "]" inside it; e.g. a table
					// named Kunden]2 becomes [Kunden]]2].
					c.CommandText = "SELECT * from [" + ad.CB_Auswahl.SelectedValue.ToString().Replace("]", "]]") + "]";
					c.CommandType = CommandType.Text;
					// The existing Tabelle object is emptied and refilled, and the grid gets a new
					// view over it below.
					Tabelle.Clear();
					Tabelle.Columns.Clear();
					try
					{
						OleDbDataAdapter adapter = new OleDbDataAdapter(c);
						adapter.Fill(Tabelle);
					}
					catch(Exception ex)
                    {
						if (LANG_DE) MessageBox.Show("Tabelle konnte nicht geladen werden: " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
						else MessageBox.Show("Could not load table: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
						conn.Close();
						return;
					}

					last_db = openFileDialog.FileName;
					last_db_type = 3;
					// Access tables are reopened by name, so last_table holds the table name and
					// the index stays 0.
					last_table_index = 0;
					last_table = ad.CB_Auswahl.SelectedValue.ToString();
					DataView dataView = new DataView(Tabelle);
					myDataGrid.ItemsSource = dataView;
					List<string> liste2 = new List<string>();
					if (LANG_DE) liste2.Add("Wählen Sie hier die Datenspalte, in der sich die Emailadressen befinden");
					else liste2.Add("Select here the data column in which the email addresses are located");
					myContextMenu.Items.Clear();
					CM_Betreff.Items.Clear();
					MenuItem spezialItem = new MenuItem();
					if (LANG_DE) spezialItem.Header = "Unicode Zeichen einfügen";
					else spezialItem.Header = "Insert unicode symbol";
					spezialItem.Click += CM_Betreff_UnicodeClick;
					CM_Betreff.Items.Add(spezialItem);
					Separator s = new Separator();
					CM_Betreff.Items.Add(s);
					foreach (DataColumn c2 in Tabelle.Columns)
					{
						string spaltenName = c2.ColumnName;
						MenuItem mItem1 = new MenuItem();
						mItem1.Header = "[" + spaltenName + "]";
						mItem1.Click += MyContextMenu_FieldClick;
						myContextMenu.Items.Add(mItem1);
						MenuItem mItem2 = new MenuItem();
						mItem2.Header = "[" + spaltenName + "]";
						mItem2.Click += CM_Betreff_FieldClick;
						CM_Betreff.Items.Add(mItem2);
						liste2.Add("[" + spaltenName + "]");
					}
					CB_Empfaenger.ItemsSource = null;
					CB_Empfaenger.Items.Clear();
					CB_Empfaenger.ItemsSource = liste2;
					CB_Empfaenger.SelectedIndex = 0;
					// conn.DataSource is the database file path taken from the connection string.
					if (LANG_DE) Label_Datenbank.Content = "Datenbank: " + conn.DataSource + "  -  Tabelle: " + ad.CB_Auswahl.SelectedValue.ToString() + "  -  " + ((DataView)myDataGrid.ItemsSource).Count.ToString() + " Datensätze";
					else Label_Datenbank.Content = "Database: " + conn.DataSource + "  -  Table: " + ad.CB_Auswahl.SelectedValue.ToString() + "  -  " + ((DataView)myDataGrid.ItemsSource).Count.ToString() + " Records";
				}
				conn.Close();
			}
		}

        /// <summary>
        /// Ignores calls made before the constructor has created Konfigurationsdaten, and the -1
        /// index raised when MetroWindow_Loaded clears the items; otherwise the index is stored
        /// directly as SSLMode.
        /// </summary>
        private void Tb_SSL_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			if (Konfigurationsdaten == null || tb_SSL.SelectedIndex < 0) return;
			Konfigurationsdaten.SSLMode = tb_SSL.SelectedIndex;
			UpdateInfo();
		}

        /// <summary>
        /// Closes the split button that hosts the picker once a color has been chosen.
        /// </summary>
        private void FontColorPicker_SelectedBrushChanged(object sender, SelectedBrushChangedEventArgs e)
        {
			Syncfusion.Windows.Tools.Controls.SplitButton Parent = (Syncfusion.Windows.Tools.Controls.SplitButton)this.fontColorPicker.Parent;
			if (Parent != null) Parent.IsDropDownOpen = false;
		}

        /// <summary>
        /// Returns the editor to its default zoom.
        /// </summary>
        private void ResetZoom_Click(object sender, RoutedEventArgs e)
        {
			if(this.richTextBoxAdv != null)
            {
				richTextBoxAdv.ResetZooming();
            }
        }

        /// <summary>
        /// Opens the PDF template editor with a token menu for every column. If the dialog is
        /// confirmed with a name, any earlier "PDF:" entry in the attachment list is replaced by
        /// "PDF:" plus that name; the send loop turns it into one personal PDF per record.
        /// </summary>
        private void AddPDF_Click(object sender, RoutedEventArgs e)
        {
			// The dialog receives MyLocalAppData, the folder in which the send loop looks for
			// PDF_Template.docx.
			PdfTemplateWindow dlg = new PdfTemplateWindow(MyLocalAppData);
			dlg.myContextMenu.Items.Clear();
			foreach (DataColumn c in Tabelle.Columns)
			{
				string spaltenName = c.ColumnName;
				MenuItem mItem1 = new MenuItem();
				mItem1.Header = "[" + spaltenName + "]";
				// Clicks go to the dialog's own handler, so tokens are inserted into the template
				// editor, not into the message.
				mItem1.Click += dlg.MyContextMenu_FieldClick;
				dlg.myContextMenu.Items.Add(mItem1);
			}
			if (SHARE && File.Exists("Demo.docx")) dlg.richTextBoxAdv.Load("Demo.docx");
			if (File.Exists("Demo.docx")) dlg.richTextBoxAdv.Load("Demo.docx");
			if (dlg.ShowDialog() == true)
			{
				if (dlg.PDFName != "")
				{
					// Removing existing "PDF:" entries before adding the new one keeps one such
					// entry in the list, matching the single AttachmentName the send loop tracks
					// for deletion.
					for (int i = 0; i < CB_Dateianhang.Items.Count; i++)
					{
						if (CB_Dateianhang.Items[i].ToString().StartsWith("PDF:"))
						{
							CB_Dateianhang.Items.RemoveAt(i);
						}
					}
					CB_Dateianhang.Items.Add("PDF:" + dlg.PDFName);
					CB_Dateianhang.SelectedIndex = 0;
				}
			}
		}
    }
}
