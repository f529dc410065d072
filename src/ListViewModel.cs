using Syncfusion.Windows.Controls.RichTextBoxAdv;
using System.ComponentModel;

namespace PersonalMailer
{
    /// <summary>
    /// The list of the editor's selection ("NoList", "_Bullet_Dot", "_Numbering_Number_Dot", "_List_Normal", ...),
    /// for the list buttons to bind to. Setting it applies the list through the selection; a changed selection
    /// makes it read again.
    /// </summary>
    public class ListViewModel : INotifyPropertyChanged
    {
        private readonly SfRichTextBoxAdv richTextBoxAdv;

        public ListViewModel(SfRichTextBoxAdv richTextBoxAdv)
        {
            this.richTextBoxAdv = richTextBoxAdv;
            richTextBoxAdv.SelectionChanged += (sender, e) => OnPropertyChanged();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string ListName
        {
            get { return richTextBoxAdv.Selection.CharacterFormat.ListName; }
            set
            {
                richTextBoxAdv.Selection.CharacterFormat.ListName = value;
                OnPropertyChanged();
            }
        }

        private void OnPropertyChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ListName)));
        }
    }
}
