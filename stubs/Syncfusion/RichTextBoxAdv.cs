// Stand-in for Syncfusion's SfRichTextBoxAdv editor, which renders documents and is not rebuilt: a multi-line
// TextBox that keeps the document as text (HTML as written when loaded from .htm/.html), with the selection's
// character format as plain values and the editor commands that the ribbons name.
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Syncfusion.Windows.Controls.RichTextBoxAdv
{
    public enum FormatType
    {
        Html
    }

    public enum HighlightColor
    {
        NoColor,
        Yellow,
        BrightGreen,
        Turquoise,
        Pink,
        Blue,
        Red,
        DarkBlue,
        Teal,
        Green,
        Violet,
        DarkRed,
        DarkYellow,
        DarkGray,
        LightGray,
        Black
    }

    public class ImageNodeVisitedEventArgs : EventArgs
    {
        public string Source { get; set; }
    }

    public class HtmlImportExportSettings
    {
        public event EventHandler<ImageNodeVisitedEventArgs> ImageNodeVisited;

        /// <summary>Returns the source that the ImageNodeVisited handlers leave.</summary>
        internal string VisitImage(string source)
        {
            ImageNodeVisitedEventArgs args = new ImageNodeVisitedEventArgs { Source = source };
            ImageNodeVisited?.Invoke(this, args);
            return args.Source;
        }
    }

    /// <summary>Converts between the selection's Color? and a palette's Color.</summary>
    public class FontColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value ?? Colors.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

    public class CharacterFormat : INotifyPropertyChanged
    {
        private double fontSize = 11;
        private string fontFamily = "Calibri";
        private Color? fontColor = Colors.Black;
        private HighlightColor? highlightColor = RichTextBoxAdv.HighlightColor.NoColor;
        private string listName = "NoList";

        public event PropertyChangedEventHandler PropertyChanged;

        public double FontSize
        {
            get { return fontSize; }
            set { Set(ref fontSize, value); }
        }

        public string FontFamily
        {
            get { return fontFamily; }
            set { Set(ref fontFamily, value); }
        }

        public Color? FontColor
        {
            get { return fontColor; }
            set { Set(ref fontColor, value); }
        }

        public HighlightColor? HighlightColor
        {
            get { return highlightColor; }
            set { Set(ref highlightColor, value); }
        }

        /// <summary>The list of the selection's paragraphs, "NoList" for none.</summary>
        public string ListName
        {
            get { return listName; }
            set { Set(ref listName, value); }
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class SelectionAdv
    {
        private readonly TextBox owner;

        internal SelectionAdv(TextBox owner)
        {
            this.owner = owner;
        }

        public CharacterFormat CharacterFormat { get; } = new CharacterFormat();

        /// <summary>Replaces the selection with the text and puts the caret behind it.</summary>
        public void InsertText(string text)
        {
            int start = owner.SelectionStart;
            owner.SelectedText = text;
            owner.Select(start + text.Length, 0);
        }

        /// <summary>Inserts an img tag for a file path or URL.</summary>
        public void InsertPicture(string source)
        {
            InsertText("<img src=\"" + source + "\">");
        }
    }

    public class SfRichTextBoxAdv : TextBox
    {
        public static readonly RoutedUICommand NewDocumentCommand = new RoutedUICommand("New", "NewDocument", typeof(SfRichTextBoxAdv));
        public static readonly RoutedUICommand InsertPictureCommand = new RoutedUICommand("Picture", "InsertPicture", typeof(SfRichTextBoxAdv));
        /// <summary>Takes {rows, columns} as its parameter; without one it asks for them first.</summary>
        public static readonly RoutedUICommand InsertTableCommand = new RoutedUICommand("Insert table", "InsertTable", typeof(SfRichTextBoxAdv));
        public static readonly RoutedUICommand TableOptionsCommand = new RoutedUICommand("Table options", "TableOptions", typeof(SfRichTextBoxAdv));

        private double zoomFactor = 100;

        public SfRichTextBoxAdv()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            TextWrapping = TextWrapping.Wrap;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            Selection = new SelectionAdv(this);
            CommandBindings.Add(new CommandBinding(NewDocumentCommand, (sender, e) => Clear()));
            CommandBindings.Add(new CommandBinding(InsertPictureCommand, (sender, e) => InsertPictureFromFile()));
            CommandBindings.Add(new CommandBinding(InsertTableCommand, (sender, e) => InsertTable(e.Parameter as int[] ?? AskTableSize())));
            // A text stand-in keeps no table formatting, so the table options have nothing to set.
            CommandBindings.Add(new CommandBinding(TableOptionsCommand, (sender, e) => { }));
        }

        /// <summary>The document as text; never null.</summary>
        public string Document
        {
            get { return Text; }
        }

        public string DocumentTitle { get; set; }

        public SelectionAdv Selection { get; }

        public HtmlImportExportSettings HtmlImportExportSettings { get; set; } = new HtmlImportExportSettings();

        /// <summary>Percent; 100 is normal size. Scales the view's text.</summary>
        public double ZoomFactor
        {
            get { return zoomFactor; }
            set
            {
                zoomFactor = value;
                FontSize = SystemFonts.MessageFontSize * value / 100;
            }
        }

        public void ResetZooming()
        {
            ZoomFactor = 100;
        }

        /// <summary>Loads a .docx through OpenXml, one paragraph a line, and any other file as UTF-8 text.</summary>
        public void Load(string path)
        {
            Text = Docx.IsDocx(path) ? string.Join(Environment.NewLine, Docx.ReadParagraphs(path)) : File.ReadAllText(path);
        }

        /// <summary>Saves a .docx through OpenXml, one paragraph a line, and any other file as UTF-8 text.</summary>
        public void Save(string path)
        {
            if (Docx.IsDocx(path))
                Docx.Write(path, Text.Split('\n').Select(line => line.TrimEnd('\r')));
            else
                File.WriteAllText(path, Text);
        }

        /// <summary>
        /// Writes the document as HTML in UTF-8 and leaves the stream open. Each img src goes through the
        /// ImageNodeVisited handlers, and the source they leave is written.
        /// </summary>
        public void Save(Stream stream, FormatType formatType)
        {
            byte[] html = ExportHtml();
            stream.Write(html, 0, html.Length);
        }

        public Task SaveAsync(Stream stream, FormatType formatType)
        {
            byte[] html = ExportHtml();
            return stream.WriteAsync(html, 0, html.Length);
        }

        private byte[] ExportHtml()
        {
            string html = Regex.Replace(Text, "(<img\\b[^>]*?\\bsrc\\s*=\\s*\")([^\"]*)(\")",
                image => image.Groups[1].Value + HtmlImportExportSettings.VisitImage(image.Groups[2].Value) + image.Groups[3].Value,
                RegexOptions.IgnoreCase);
            return Encoding.UTF8.GetBytes(html);
        }

        private void InsertPictureFromFile()
        {
            OpenFileDialog openFile = new OpenFileDialog { Filter = "Images (*.png;*.jpg;*.jpeg;*.gif;*.bmp)|*.png;*.jpg;*.jpeg;*.gif;*.bmp|All files (*.*)|*.*" };
            if (openFile.ShowDialog() == true)
                Selection.InsertPicture(openFile.FileName);
        }

        /// <summary>Inserts an HTML table of {rows, columns} empty cells; null inserts nothing.</summary>
        private void InsertTable(int[] size)
        {
            if (size == null)
                return;
            StringBuilder table = new StringBuilder("<table border=\"1\">" + Environment.NewLine);
            for (int row = 0; row < size[0]; row++)
                table.Append("<tr>" + string.Concat(Enumerable.Repeat("<td>&nbsp;</td>", size[1])) + "</tr>" + Environment.NewLine);
            Selection.InsertText(table.Append("</table>").ToString());
        }

        /// <summary>Asks for the rows and columns of a new table; null when cancelled or not two positive numbers.</summary>
        private int[] AskTableSize()
        {
            TextBox rows = new TextBox { Text = "2" };
            TextBox columns = new TextBox { Text = "2" };
            Button ok = new Button { Content = "OK", IsDefault = true, Margin = new Thickness(0, 5, 0, 0) };
            StackPanel panel = new StackPanel { Margin = new Thickness(10), MinWidth = 150 };
            panel.Children.Add(new Label { Content = "Rows" });
            panel.Children.Add(rows);
            panel.Children.Add(new Label { Content = "Columns" });
            panel.Children.Add(columns);
            panel.Children.Add(ok);
            Window dialog = new Window
            {
                Title = "Insert table",
                Content = panel,
                Owner = Window.GetWindow(this),
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            ok.Click += (sender, e) => dialog.DialogResult = true;
            int rowCount, columnCount;
            if (dialog.ShowDialog() == true && int.TryParse(rows.Text, out rowCount) && int.TryParse(columns.Text, out columnCount) && rowCount > 0 && columnCount > 0)
                return new[] { rowCount, columnCount };
            return null;
        }
    }
}
