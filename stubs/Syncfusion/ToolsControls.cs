// Stand-in for Syncfusion's WPF tool controls (tabs, ribbon, drop-down and split buttons, colour palette, table
// picker): plain WPF controls that lay out their children; Themes/Generic.xaml gives them their parts.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Syncfusion.Windows.Tools.Controls
{
    public enum SizeForm
    {
        Small,
        Large
    }

    /// <summary>
    /// Adds nothing to TabControl, so the close buttons and tab list menu of Syncfusion's
    /// TabControlExt are absent.
    /// </summary>
    public class TabControlExt : TabControl
    {
    }

    public class TabItemExt : TabItem
    {
    }

    public class RibbonComboBox : ComboBox
    {
    }

    public class Ribbon : ItemsControl
    {
    }

    public class RibbonTab : ItemsControl
    {
        static RibbonTab()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonTab), new FrameworkPropertyMetadata(typeof(RibbonTab)));
        }

        public string Caption { get; set; }

        public bool IsChecked { get; set; }
    }

    public class RibbonBar : HeaderedItemsControl
    {
        static RibbonBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonBar), new FrameworkPropertyMetadata(typeof(RibbonBar)));
        }
    }

    public class RibbonButton : Button
    {
        public string Label
        {
            get { return Content as string; }
            set { Content = value; }
        }

        /// <summary>
        /// SizeForm is stored but never read, so Small and Large buttons look alike. Syncfusion's
        /// ribbon uses it to lay a button out small or large.
        /// </summary>
        public SizeForm SizeForm { get; set; }
    }

    /// <summary>
    /// Shows its children in a drop-down; they stay its logical children. Its main part opens the drop-down.
    /// </summary>
    public class DropDownButton : ItemsControl
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(DropDownButton));
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(DropDownButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        static DropDownButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(typeof(DropDownButton)));
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        /// <summary>
        /// Stored but never read, as on RibbonButton, so it has no effect on the layout here.
        /// </summary>
        public SizeForm SizeForm { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_Button") is ButtonBase mainPart)
                mainPart.Click += (sender, e) =>
                {
                    e.Handled = true;
                    OnMainPartClick(e);
                };
        }

        protected virtual void OnMainPartClick(RoutedEventArgs e)
        {
            IsDropDownOpen = true;
        }
    }

    /// <summary>
    /// A drop-down button whose main part raises Click instead of opening the drop-down.
    /// </summary>
    public class SplitButton : DropDownButton
    {
        public event RoutedEventHandler Click;

        protected override void OnMainPartClick(RoutedEventArgs e)
        {
            Click?.Invoke(this, new RoutedEventArgs(e.RoutedEvent, this));
        }
    }

    public class ColorItem
    {
        public Brush Color { get; set; }
    }

    public class SelectedBrushChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A few colour swatches. Picking one sets Color, puts it first among the recently used and raises
    /// SelectedBrushChanged.
    /// </summary>
    public class ColorPickerPalette : ItemsControl
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(ColorPickerPalette),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ColorPickerPalette()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
            // Only these eight fixed swatches are offered. There are no theme colours, standard
            // colour rows or more-colours dialog as in Syncfusion's palette.
            foreach (Color swatch in new[] { Colors.Black, Colors.Red, Colors.Orange, Colors.Yellow, Colors.Green, Colors.Blue, Colors.Purple, Colors.Gray })
            {
                Button button = new Button { Background = new SolidColorBrush(swatch), Width = 20, Height = 20, Margin = new Thickness(1) };
                button.Click += (sender, e) => Pick(swatch);
                Items.Add(button);
            }
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public ObservableCollection<ColorItem> RecentlyUsedCollection { get; } = new ObservableCollection<ColorItem>();

        public event EventHandler<SelectedBrushChangedEventArgs> SelectedBrushChanged;

        private void Pick(Color color)
        {
            Color = color;
            RecentlyUsedCollection.Insert(0, new ColorItem { Color = new SolidColorBrush(color) });
            SelectedBrushChanged?.Invoke(this, new SelectedBrushChangedEventArgs());
        }
    }

    public class TablePickerCell
    {
        public TablePickerCell(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row { get; }

        public int Column { get; }
    }

    /// <summary>
    /// A grid of cells. The pressed cell becomes SelectedCell (zero-based) before Click is raised, so a Click
    /// handler can set the CommandParameter that the Command then receives.
    /// </summary>
    public class TablePickerUI : Button
    {
        private const int RowCount = 8;
        private const int ColumnCount = 10;

        public TablePickerUI()
        {
            UniformGrid cells = new UniformGrid { Rows = RowCount, Columns = ColumnCount };
            for (int row = 0; row < RowCount; row++)
                for (int column = 0; column < ColumnCount; column++)
                    cells.Children.Add(new Border
                    {
                        Width = 14,
                        Height = 14,
                        Margin = new Thickness(1),
                        BorderThickness = new Thickness(1),
                        BorderBrush = Brushes.Gray,
                        Background = Brushes.Transparent,
                        Tag = new TablePickerCell(row, column)
                    });
            Content = cells;
        }

        public TablePickerCell SelectedCell { get; private set; } = new TablePickerCell(0, 0);

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if ((e.OriginalSource as FrameworkElement)?.Tag is TablePickerCell cell)
                SelectedCell = cell;
            base.OnPreviewMouseLeftButtonDown(e);
        }
    }
}
