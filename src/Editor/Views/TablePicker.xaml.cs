/*
 * A 10 by 10 grid of buttons for choosing a table size. Hovering shades the block from the
 * top-left cell to the hovered cell and shows its size, and a click raises AddTableComplated with
 * the column and row counts. Each button's Tag stores its position as column * 10 + row, which
 * both handlers decode. A separate button opens TableWnd as a modal dialog.
 */
using Q.Editor.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace Q.Editor.Views
{
    /// <summary>
    /// TablePicker.xaml 的交互逻辑
    /// </summary>
    public partial class TablePicker : UserControl
    {
        /// <summary>
        /// Indexed as [column, row], matching SetColumn(i) and SetRow(j) below; the elements stay
        /// null until the first load.
        /// </summary>
        Button[,] buttons;
        public event EventHandler<AddTableModel> AddTableComplated;
        public TablePicker()
        {
            buttons = new Button[10, 10];
            InitializeComponent();
            this.Loaded += TablePicker_Loaded;
        }

        private void TablePicker_Loaded(object sender, RoutedEventArgs e)
        {
            // The cells are built once; the picker loads again each time its popup opens.
            this.Loaded -= TablePicker_Loaded;
            // Content must be a Grid, otherwise grid is null and the first Add throws.
            var grid = Content as Grid;
            for (int i = 0; i < 10; i++)
            {
                for (int j = 0; j < 10; j++)
                {
                    buttons[i, j] = new Button();
                    buttons[i, j].Click += TablePicker_Click;
                    buttons[i, j].MouseEnter += TablePicker_MouseEnter;
                    // Column 3, row 7 gives 37; the encoding stays unique because both indexes are
                    // below 10.
                    buttons[i, j].Tag = i * 10 + j;

                    grid.Children.Add(buttons[i, j]);
                    Grid.SetColumn(buttons[i, j], i);
                    Grid.SetRow(buttons[i, j], j);
                }
            }
        }

        private void TablePicker_MouseEnter(object sender, MouseEventArgs e)
        {
            // Decodes the Tag back: 37 gives col = 3 and row = 7; the text counts from
            // one, so the top-left cell reads 1 x 1.
            int col = ((int)((sender as Button).Tag)) / 10;
            int row = ((int)((sender as Button).Tag)) % 10;
            txtShow.Text = $"{col + 1} 列 x {row + 1} 行";

            // Hovering Tag 37 shades columns 0 to 3 and rows 0 to 7, a block of 32 cells, and
            // resets all other cells to white.
            for (int i = 0; i < 10; i++)
            {
                for (int j = 0; j < 10; j++)
                {
                    if (i <= col && j <= row)
                    {
                        buttons[i, j].Background = Brushes.AliceBlue;
                    }
                    else
                    {
                        buttons[i, j].Background = Brushes.White;
                    }
                }
            }
        }

        private void TablePicker_Click(object sender, RoutedEventArgs e)
        {
            // Counts are one-based like the hover text, so the top-left cell sends 1 column and
            // 1 row.
            AddTableComplated?.Invoke(
                this,
                new AddTableModel()
                {
                    ColCount = (uint)(((int)((sender as Button).Tag)) / 10 + 1),
                    RowCount = (uint)(((int)((sender as Button).Tag)) % 10 + 1),
                }
                );
        }

        private void DetailTableBtn_Click(object sender, RoutedEventArgs e)
        {
            // GetWindow returns null when the picker is not inside a window, and the dialog then
            // has no owner.
            Window w = Window.GetWindow(this);
            TableWnd tw = new TableWnd();
            tw.Owner = w;
            // Blocks until the dialog closes; nothing is read back from it.
            tw.ShowDialog();
        }
    }
}
