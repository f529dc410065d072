/*
 * Edits a document template in a RichTextBoxAdv editor, with ribbon handlers for fonts, colors,
 * highlight, lists, tables and pictures. Saving asks for a PDF name, filters it into PDFName,
 * writes the editor content to PDF_Template.docx in the folder passed to the constructor, and sets
 * DialogResult to true so the caller can read PDFName. Preview writes the same template file,
 * converts it with DocIO and DocToPDFConverter into Vorschau.pdf, and opens that file. LANG_DE is
 * set once in the constructor and chooses German or English for every dialog text. Ribbon_Loaded
 * sets up the highlight buttons, the font lists and the list toggle bindings, so the list buttons
 * do not follow the selection until it has run.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocToPDFConverter;
using Syncfusion.OfficeChartToImageConverter;
using Syncfusion.Pdf;
using Syncfusion.Windows.Controls.RichTextBoxAdv;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Threading;
using DropDownButton = Syncfusion.Windows.Tools.Controls.DropDownButton;
using SplitButton = Syncfusion.Windows.Tools.Controls.SplitButton;

namespace PersonalMailer
{
    /// <summary>
    /// Interaction logic for PDF.xaml
    /// </summary>
    public partial class PdfTemplateWindow : MetroWindow
    {

        /// <summary>
        /// Empty until SaveDOC_Click runs, then holds the filtered name. It can still contain [text
        /// fields] in brackets, and it is empty if the user confirmed an empty input.
        /// </summary>
        public string PDFName = "";
        /// <summary>
        /// Starts as German. The constructor clears it for any other culture, so only texts in
        /// German or English are ever shown.
        /// </summary>
        bool LANG_DE = true;
        /// <summary>
        /// MainWindow's folder: the template written here is the one that sending reads.
        /// </summary>
        string MyLocalAppData;

        public PdfTemplateWindow(string MyLocalAppData)
        {
            this.InitializeComponent();
            // Stored before any handler runs, because both saving and preview build their file
            // paths from it.
            this.MyLocalAppData = MyLocalAppData;
            // Checks the formatting culture, not the UI culture. Regional variants count by
            // language: "de-AT" gives "de" and keeps German, while "en-US" gives "en" and switches
            // to English.
            if (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName != "de")
            {
                LANG_DE = false;
            }

        }

        /// <summary>
        /// Table picker click event
        /// </summary>
        /// <param name="sender">Defines sender object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void TablePicker_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing unless the event comes from a TablePickerUI and the editor exists.
            if (this.richTextBoxAdv != null && sender is TablePickerUI)
            {
                TablePickerUI picker = sender as TablePickerUI;
                // The picker's selected cell is zero-based, so 1 is added to get row and column
                // counts. For example, selecting row 1, column 2 sets the parameter to {2, 3}.
                picker.CommandParameter = new int[]
                {
                    picker.SelectedCell.Row + 1,
                    picker.SelectedCell.Column + 1
                };
                // The picker sits inside a drop-down. CloseDropDown walks up from the picker's
                // parent to find that drop-down and close it.
                this.CloseDropDown(picker.Parent);
            }
        }

        /// <summary>
        /// Handles loading the document.
        /// </summary>
        private async void LoadDOC_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (LANG_DE)
            {
                // Both language variants list the same types in the same order, so the first entry
                // (.docx) is the default filter in each.
                openFile.Filter = "Word Dokument (*.docx)|*.docx|Word 97-2003 Dokument (*.doc)|*.doc|HTML Datei (*.htm;*.html)|*.htm;*.html|Rich Text Format Dokument (*.rtf)|*.rtf|Text Dokument (*.txt)|*.txt|Alle Dateien (*.*)|*.*";
            }
            else
            {
                openFile.Filter = "Word files (*.docx)|*.docx|Word 97-2003 files (*.doc)|*.doc|HTML files (*.htm;*.html)|*.htm;*.html|Rich Text Format (*.rtf)|*.rtf|Text file (*.txt)|*.txt|all files (*.*)|*.*";
            }
            // ShowDialog returns a nullable bool, so "== true" rules out both cancel and null. The
            // name and existence checks then skip a missing file without trying to load it.
            if (openFile.ShowDialog() == true && openFile.FileName != "" && File.Exists(openFile.FileName))
            {
                ///Load the document into RichTextBoxAdv.
                try
                {
                    this.richTextBoxAdv.Load(openFile.FileName);
                    // The title is set only after Load succeeds. If loading fails, the title of
                    // the previous document stays.
                    this.richTextBoxAdv.DocumentTitle = openFile.FileName;

                }
                catch (Exception ex)
                {
                    // A single OK button is enough, because the dialog only reports the error and
                    // offers no choice.
                    var mySettings = new MetroDialogSettings()
                    {
                        AnimateShow = true,
                        AnimateHide = true,
                        AffirmativeButtonText = "OK"
                    };
                    if (LANG_DE)
                    {
                        // The exception message is added after the fixed text, so the user sees
                        // the reason the library gave.
                        await DialogManager.ShowMessageAsync(this, "Fehler!", "Das Dokument konnte nicht geladen werden. " + ex.Message, MessageDialogStyle.Affirmative, mySettings);
                    }
                    else
                    {
                        await DialogManager.ShowMessageAsync(this, "Error!", "The document could not be loaded. " + ex.Message, MessageDialogStyle.Affirmative, mySettings);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the header of the clicked menu item as text.
        /// </summary>
        /// <param name="sender">Defines sender object.</param>
        /// <param name="e">RoutedEventArgs</param>
        public void MyContextMenu_FieldClick(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            // The menu item's header text replaces the current selection, or is inserted at the
            // caret when nothing is selected.
            this.richTextBoxAdv.Selection.InsertText(menuItem.Header.ToString());
        }

        private void Ribbon_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Marking the event as handled stops WPF from opening a context menu on the ribbon.
            e.Handled = true;
        }

        private async void SaveDOC_Click(object sender, RoutedEventArgs e)
        {
            // ShowInputAsync returns null when the dialog is cancelled, and the input text
            // otherwise.
            string fileName = await DialogManager.ShowInputAsync(this, (LANG_DE ? "Name der PDF Datei? Sie können auch [Textfelder] verwenden." : "Name of the PDF file? You can also use [text fields]."), "Name:");
            // Only a cancel ends the method here. An empty name goes on, is saved, and leaves
            // PDFName empty.
            if(fileName == null)
            {
                return;
            }
            this.PDFName = fileName;
            // Keeps only ASCII letters, digits, space, ü ö ä ß (case-insensitive), parentheses,
            // square brackets (for the [text fields] that sending replaces), underscore and hyphen.
            // Everything else, including dots and path separators, is removed. Example:
            // "Brief: [Name]/2.pdf" becomes "Brief [Name]2pdf".
            Regex rgx = new Regex("(?:[^a-z0-9 üöäß()\\[\\]_-])", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
            this.PDFName = rgx.Replace(this.PDFName, string.Empty);

            // Writes over the template file each time. Preview writes the same path, so the two
            // always share one file.
            this.richTextBoxAdv.Save(this.MyLocalAppData + "\\PDF_Template.docx");
            // Setting DialogResult closes a window opened with ShowDialog, and the caller sees
            // true there.
            this.DialogResult = true;
        }

        private void Vorschau_Click(object sender, RoutedEventArgs e)
        {
            // Both start as null so that the finally block can tell which of them was actually
            // created before a failure.
            WordDocument doc = null;
            PdfDocument pdfDocument = null;
            try
            {
                // The editor content is saved first because the converter reads from the file, not
                // from the editor. This means a preview also replaces the template, even if the
                // window is later cancelled.
                this.richTextBoxAdv.Save(this.MyLocalAppData + "\\PDF_Template.docx");
                doc = new WordDocument(this.MyLocalAppData + "\\PDF_Template.docx");
                // Without a chart converter, charts in the document could not be drawn as images
                // in the PDF.
                doc.ChartToImageConverter = new ChartToImageConverter();
                DocToPDFConverter converter = new DocToPDFConverter();
                pdfDocument = converter.ConvertToPDF(doc);
                // The file name is fixed, so each preview writes over the one before it.
                pdfDocument.Save(this.MyLocalAppData + "\\Vorschau.pdf");
            }
            catch (Exception ex)
            {
                // A failed conversion, or a preview still open and locked in the viewer, is shown
                // instead of starting the viewer.
                if (LANG_DE) MessageBox.Show("Die Vorschau konnte nicht erstellt werden. " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                else MessageBox.Show("The preview could not be created. " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            finally
            {
                // Both documents are closed before the viewer is started, also after a failure, so
                // the files are no longer held open here.
                if (pdfDocument != null) pdfDocument.Close(true);
                if (doc != null) doc.Close();
            }
            // Runs only when the try block finished without an error. The path is handed to the
            // shell, which opens the PDF with the default viewer.
            System.Diagnostics.Process.Start(this.MyLocalAppData + "\\Vorschau.pdf");
        }

        /// <summary>
        /// Event handler for the IncreaseFontSizeButton Click event.
        /// </summary>
        /// <param name="sender">Defines sender object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void IncreaseFontSizeButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.richTextBoxAdv != null)
            {
                ///Predefined font size.
                var fontSizes = new double[] { 8d, 9d, 10d, 11d, 12d, 14d, 16d, 18d, 20d, 24d, 26d, 28d, 36d, 48d, 72d, 96d };
                // Above the largest preset the size grows in steps of 10. For example, 96 becomes
                // 106, and 106 becomes 116.
                if (this.richTextBoxAdv.Selection.CharacterFormat.FontSize >= fontSizes[fontSizes.Length - 1])
                {
                    this.richTextBoxAdv.Selection.CharacterFormat.FontSize += 10;
                }
                else if (this.fontSizeComboBox.SelectedIndex < 0)
                {
                    if (this.richTextBoxAdv.Selection.CharacterFormat.FontSize < 1)
                    {
                        // Sizes below 1, such as 0.5, jump straight to the smallest preset, 8.
                        this.richTextBoxAdv.Selection.CharacterFormat.FontSize = 8.0;
                    }
                    else if (this.richTextBoxAdv.Selection.CharacterFormat.FontSize < 8)
                    {
                        // Sizes from 1 up to below 8 grow by 1. For example, 5 becomes 6.
                        this.richTextBoxAdv.Selection.CharacterFormat.FontSize += 1.0;
                    }
                    else
                    {
                        // Picks the next larger preset. Example: 13 and 13.5 become 14; 30 becomes
                        // 36.
                        this.richTextBoxAdv.Selection.CharacterFormat.FontSize = fontSizes.First(n => n > this.richTextBoxAdv.Selection.CharacterFormat.FontSize);
                    }
                }
                else
                {
                    // When a preset is selected, the size moves to the next item in the combobox.
                    // This relies on the combobox items being in the same order as this array.
                    this.fontSizeComboBox.SelectedIndex += 1;
                }
            }
        }

        /// <summary>
        /// Event handler for the DecreaseFontSizeButton Click event.
        /// </summary>
        /// <param name="sender">Defines sender object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void DecreaseFontSizeButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.richTextBoxAdv != null)
            {
                // Sizes of 1 or less are left unchanged. For example, 1 stays 1, because 1 - 1 is
                // 0.
                if (this.richTextBoxAdv.Selection.CharacterFormat.FontSize - 1 <= 0)
                    return;
                ///Predefined font size.
                var fontSizes = new double[] { 8d, 9d, 10d, 11d, 12d, 14d, 16d, 18d, 20d, 24d, 26d, 28d, 36d, 48d, 72d, 96d };
                // The combobox steps down only from index 1 or higher. Index 0 (size 8) falls
                // through to the next branch and becomes 7.
                if (this.fontSizeComboBox.SelectedIndex > 0)
                {
                    this.fontSizeComboBox.SelectedIndex -= 1;
                }
                else if (this.richTextBoxAdv.Selection.CharacterFormat.FontSize <= 8)
                {
                    // Sizes up to 8 shrink by 1. For example, 8 becomes 7, and 2 becomes 1.
                    this.richTextBoxAdv.Selection.CharacterFormat.FontSize -= 1.0;
                }
                else if (this.richTextBoxAdv.Selection.CharacterFormat.FontSize - 10 > fontSizes[fontSizes.Length - 1])
                {
                    // Sizes more than 10 above 96 shrink by 10. For example, 120 becomes 110.
                    this.richTextBoxAdv.Selection.CharacterFormat.FontSize -= 10;
                }
                else
                {
                    // Picks the next smaller preset. Example: 13 and 13.5 become 12; 106 is not
                    // more than 10 above 96, so it falls here and becomes 96.
                    this.richTextBoxAdv.Selection.CharacterFormat.FontSize = fontSizes.Last(n => n < this.richTextBoxAdv.Selection.CharacterFormat.FontSize);
                }
            }
        }

        /// <summary>
        /// Event handler for BulletedListSplitButton Click Event
        /// </summary>
        /// <param name="sender">Defines sender object </param>
        /// <param name="e">RoutedEventArgs</param>
        private void BulletedListSplitButton_Click(object sender, RoutedEventArgs e)
        {
            ListViewModel viewModel = (sender as FrameworkElement).DataContext as ListViewModel;
            // Works as a toggle. With no list or a non-bullet list, such as
            // "_Numbering_Number_Dot", the dot bullet is applied; with any "_Bullet" list, the
            // list is removed.
            if (string.IsNullOrEmpty(viewModel.ListName) || viewModel.ListName == "NoList" || viewModel.ListName == "Null" || !viewModel.ListName.StartsWith("_Bullet"))
                viewModel.ListName = "_Bullet_Dot";
            else
                viewModel.ListName = "NoList";
        }

        /// <summary>
        /// Event handler for NumberedListSplitButton Click Event
        /// </summary>
        /// <param name="sender">Defines sender object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void NumberedListSplitButton_Click(object sender, RoutedEventArgs e)
        {
            ListViewModel viewModel = (sender as FrameworkElement).DataContext as ListViewModel;
            // The same toggle for numbering. Any list whose name does not start with "_Numbering",
            // bullets included, is replaced with "_Numbering_Number_Dot", and a numbering list is
            // removed.
            if (string.IsNullOrEmpty(viewModel.ListName) || viewModel.ListName == "NoList" || viewModel.ListName == "Null" || !viewModel.ListName.StartsWith("_Numbering"))
                viewModel.ListName = "_Numbering_Number_Dot";
            else
                viewModel.ListName = "NoList";
        }

        /// <summary>
        /// Event handler for the Ribbon Loaded event.
        /// </summary>
        /// <param name="sender">Defines sender object.</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Ribbon_Loaded(object sender, RoutedEventArgs e)
        {
            // The binding has no Source, so its path is read against the picker's DataContext.
            // Because it is two-way, picking a color also writes back the font color, converted by
            // FontColorConverter.
            this.fontColorPicker.SetBinding(ColorPickerPalette.ColorProperty, new Binding
            {
                Path = new PropertyPath("Selection.CharacterFormat.FontColor"),
                Mode = BindingMode.TwoWay,
                Converter = new FontColorConverter()
            });
            // These handlers only close the drop-down that contains each button. They do not
            // change the highlight color.
            this.noHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.yellowHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.brightGreenHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.turquoiseHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.pinkHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.blueHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.redHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.darkBlueHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.tealHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.greenHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.violetHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.darkRedHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.darkYellowHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.darkGrayHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.lightGrayHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            this.blackHighlightButton.Click += new RoutedEventHandler(DropDownItem_Click);
            if (this.fontFamilyComboBox != null)
                this.fontFamilyComboBox.ItemsSource = this.GetFontFamilySource();
            // These must stay in the same order as the arrays in the increase and decrease
            // handlers, because those handlers move SelectedIndex by one and read the presets from
            // their own arrays.
            if (this.fontSizeComboBox != null)
                this.fontSizeComboBox.ItemsSource = new double[]
                {
                    8.0,
                    9.0,
                    10.0,
                    11.0,
                    12.0,
                    14.0,
                    16.0,
                    18.0,
                    20.0,
                    24.0,
                    26.0,
                    28.0,
                    36.0,
                    48.0,
                    72.0,
                    96.0
                };
            // Gives the editor keyboard focus once the ribbon has loaded, so the user can type
            // straight away.
            if (this.richTextBoxAdv != null)
                this.richTextBoxAdv.Focus();
            // The list bindings and the split-button handlers are set up only at this point.
            this.InitListOptions();
        }

        /// <summary>
        /// Initialize the list options.
        /// </summary>
        private void InitListOptions()
        {
            // One view model is shared by every list toggle and both split buttons, so a change
            // made through one control shows up in all the others.
            ListViewModel viewModel = new ListViewModel(this.richTextBoxAdv);
            // The same list names as in MainWindow. Each button is checked while the selection has its list, and
            // checking it applies that list.
            var listOptions = new Dictionary<ToggleButton, string>
            {
                { this.noBulletButton, "NoList" },
                { this.arrowBulletButton, "_Bullet_Arrow" },
                { this.dotBulletButton, "_Bullet_Dot" },
                { this.flowerBulletButton, "_Bullet_Flower" },
                { this.circleBulletButton, "_Bullet_Circle" },
                { this.squareBulletButton, "_Bullet_Square" },
                { this.tickBulletButton, "_Bullet_Tick" },
                { this.noNumberingButton, "NoList" },
                { this.numberDotNumberingButton, "_Numbering_Number_Dot" },
                { this.numberBraceNumberingButton, "_Numbering_Number_Brace" },
                { this.lowLetterDotNumberingButton, "_Numbering_LowLetter_Dot" },
                { this.lowLetterBraceNumberingButton, "_Numbering_LowLetter_Brace" },
                { this.upLetterNumberingButton, "_Numbering_UpLetter" },
                { this.upRomanNumberingButton, "_Numbering_UpRoman" },
                { this.lowRomanNumberingButton, "_Numbering_LowRoman" },
                { this.noListButton, "NoList" },
                { this.bulletedListButton, "_List_Bullet" },
                { this.normalListButton, "_List_Normal" },
                { this.multilevelListButton, "_List_Multilevel" }
            };
            foreach (KeyValuePair<ToggleButton, string> option in listOptions)
            {
                // Each toggle binds to the same ListName, and its own list name is passed as the
                // converter parameter. Several buttons share "NoList", so all of them are checked
                // together when the selection has no list.
                option.Key.SetBinding(ToggleButton.IsCheckedProperty, new Binding("ListName")
                {
                    Source = viewModel,
                    Converter = new ListToggleConverter(),
                    ConverterParameter = option.Value
                });
                // After a list is chosen, the drop-down that contains the button closes.
                option.Key.Click += new RoutedEventHandler(DropDownItem_Click);
            }
            // The split buttons read the view model from their DataContext in their click
            // handlers, so it has to be set before the handlers are added.
            this.bulletedListSplitButton.DataContext = viewModel;
            this.bulletedListSplitButton.Click += new RoutedEventHandler(BulletedListSplitButton_Click);
            this.numberedListSplitButton.DataContext = viewModel;
            this.numberedListSplitButton.Click += new RoutedEventHandler(NumberedListSplitButton_Click);
        }

        /// <summary>
        /// Gets the font family collection.
        /// </summary>
        /// <returns>Font family sources</returns>
        private List<string> GetFontFamilySource()
        {
            // Collects the Source name of every installed system font family, in the order the
            // enumeration returns them, for the font combobox.
            List<string> stringList = new List<string>();
            foreach (System.Windows.Media.FontFamily systemFontFamily in System.Windows.Media.Fonts.SystemFontFamilies)
                stringList.Add(systemFontFamily.Source);
            return stringList;
        }

        /// <summary>
        /// Events that triggers when drop down button click
        /// </summary>
        /// <param name="sender">Defines sender object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void DropDownItem_Click(object sender, RoutedEventArgs e)
        {
            // Starts at the parent, because the clicked item itself is never the drop-down.
            this.CloseDropDown((sender as FrameworkElement).Parent);
        }

        /// <summary>
        /// Closes the currently opened drop down.
        /// </summary>
        /// <param name="obj">Defines the drop down object.</param>
        private void CloseDropDown(object obj)
        {
            // Walks up the Parent chain until it reaches the first DropDownButton or SplitButton.
            while (!(obj is DropDownButton) && !(obj is SplitButton))
                obj = (obj as FrameworkElement).Parent;
            // The walk stops at a SplitButton too, but only an object that is a DropDownButton is
            // closed here.
            if (!(obj is DropDownButton))
                return;
            (obj as DropDownButton).IsDropDownOpen = false;
        }

        /// <summary>
        /// Handles the font color change event.
        /// </summary>
        /// <param name="sender">Defines sender object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void FontColorSplitButton_Click(object sender, RoutedEventArgs e)
        {
            // Applies the most recently used color from the picker when it is a solid brush.
            // Otherwise red is used as the default font color.
            if (this.fontColorPicker != null && this.richTextBoxAdv != null && (this.fontColorPicker.RecentlyUsedCollection.Count > 0 && this.fontColorPicker.RecentlyUsedCollection[0].Color is System.Windows.Media.SolidColorBrush))
            {
                this.richTextBoxAdv.Selection.CharacterFormat.FontColor = (this.fontColorPicker.RecentlyUsedCollection[0].Color as System.Windows.Media.SolidColorBrush).Color;
            }
            else
                this.richTextBoxAdv.Selection.CharacterFormat.FontColor = System.Windows.Media.Colors.Red;
        }

        /// <summary>
        /// Highlight color split button click event
        /// </summary>
        /// <param name="sender">Defines sender object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void HighlightColorSplitButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.richTextBoxAdv != null)
            {
                // Works as a toggle. Any highlight on the selection is cleared, and a selection
                // without highlight becomes yellow.
                if (this.richTextBoxAdv.Selection.CharacterFormat.HighlightColor != HighlightColor.NoColor)
                {
                    this.richTextBoxAdv.Selection.CharacterFormat.HighlightColor = HighlightColor.NoColor;
                    return;
                }
            }
            this.richTextBoxAdv.Selection.CharacterFormat.HighlightColor = HighlightColor.Yellow;
        }

        /// <summary>
        /// Handles color picker palette on selected brush changed event.
        /// </summary>
        /// <param name="sender">Defines sender object</param>
        /// <param name="e">SelectedBrushChangedEventArgs</param>
        private void FontColorPicker_SelectedBrushChanged(object sender, SelectedBrushChangedEventArgs e)
        {
            // After a color is picked, the split button that holds the picker is closed.
            SplitButton fontColorSplitButton = (SplitButton)this.fontColorPicker.Parent;
            if (fontColorSplitButton != null)
                fontColorSplitButton.IsDropDownOpen = false;
        }

        /// <summary>
        /// EventHandler for the Click event of the Insert Image Buttons.
        /// </summary>
        /// <param name="sender">Defines the sender</param>
        /// <param name="e">Defines the event args</param>
        private async void InsertURL_Click(object sender, RoutedEventArgs e)
        {
            MetroDialogSettings mySettings = new MetroDialogSettings()
            {
                AnimateShow = true,
                AnimateHide = true,
                AffirmativeButtonText = "OK",
                DefaultText = "https://"
            };
            if (LANG_DE)
            {

                string imageFile = await DialogManager.ShowInputAsync(this, "Bilddatei von URL einfügen", "URL (https:// http://)", mySettings);

                // A cancel (null) or an empty input inserts nothing. Any other text is passed
                // unchanged to InsertPicture at the current selection.
                if (imageFile != null && imageFile != "")
                {
                    this.richTextBoxAdv.Selection.InsertPicture(imageFile);
                }
            }
            else
            {
                string imageFile = await DialogManager.ShowInputAsync(this, "Insert image from URL", "URL (https:// http://)", mySettings);

                if (imageFile != null && imageFile != "")
                {
                    this.richTextBoxAdv.Selection.InsertPicture(imageFile);
                }
            }
        }

    }
}
