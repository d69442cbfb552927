/*
 * A WPF dialog for picking a color: a slider picks a hue into LineColor, and a point on a canvas
 * picks how far that hue is mixed toward white (horizontal) and toward black (vertical). Both
 * paths go through ShowNowColor, which rebuilds Selected from the shared LineColor, LeftP and
 * TopP, then updates the preview rectangle and hex text. The OK button sets DialogResult so the
 * caller can read Selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Q.Editor.Views
{
    /// <summary>
    /// ColorWnd.xaml 的交互逻辑
    /// </summary>
    public partial class ColorWnd : Window
    {
        private Color _selectedColor;

        public Color Selected
        {
            get { return _selectedColor; }
            set { _selectedColor = value; }
        }

        public ColorWnd()
        {
            this.InitializeComponent();

            // Red is the starting hue; since LeftP and TopP start at 0, the first color shown is
            // white.
            LineColor = Colors.Red;

            this.Loaded += ColorWnd_Loaded;
        }

        private void ColorWnd_Loaded(object sender, RoutedEventArgs e)
        {
            ShowNowColor();
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Slider changes raised before the window has loaded are ignored.
            if (!IsLoaded) return;

            // The slider value is reversed, so NewValue 0 becomes 1536, lands in the last band
            // with g = 0 and gives pure red.
            int value = (int)(1536 - e.NewValue);
            byte r = 0;
            byte g = 0;
            byte b = 0;
            // Six 256-wide bands each ramp one channel while another stays at 255, going round the
            // hue circle; value 300 gives r = 212, b = 255. The falling ramps start at 256, so they
            // are held to 255 at the band's first value instead of wrapping to 0.
            if (value < 256)
            {
                r = 255; b = (byte)value;
            }
            else if (value < 512)
            {
                r = (byte)System.Math.Min(512 - value, 255); b = 255;
            }
            else if (value < 768)
            {
                g = (byte)(value - 512); b = 255;
            }
            else if (value < 1024)
            {
                g = 255; b = (byte)System.Math.Min(1024 - value, 255);
            }
            else if (value < 1280)
            {
                g = 255; r = (byte)(value - 1024);
            }
            else
            {
                r = 255; g = (byte)System.Math.Min(1536 - value, 255);
            }
            LineColor = new Color { R = r, G = g, B = b, A = 255 };
            selectColor.Color = LineColor;

            ShowNowColor();
        }

        private void SelectColorMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing the mouse keeps move events coming when the pointer leaves the canvas,
            // until the capture is released on mouse up.
            e.Device.Target.CaptureMouse();
            Point pt = e.GetPosition(e.Device.Target);
            // The down point is used as is; only moves are clamped to the canvas.
            SelectBorderColor(sender as Canvas, pt);
        }

        private void SelectColorMouseMove(object sender, MouseEventArgs e)
        {
            if (e.Device.Target.IsMouseCaptured)
            {
                Point pt = e.GetPosition(e.Device.Target);
                Canvas s = sender as Canvas;
                if (pt.X < 0)
                {
                    pt.X = 0;
                }
                if (pt.Y < 0)
                {
                    pt.Y = 0;
                }
                if (pt.Y > s.ActualHeight)
                {
                    pt.Y = s.ActualHeight;
                }
                if (pt.X > s.ActualWidth)
                {
                    pt.X = s.ActualWidth;
                }
                SelectBorderColor(s, pt);
            }
        }

        private void SelectBorderColor(Canvas s, Point pt)
        {
            // The marker is placed 6 units up and left of the picked point.
            Canvas.SetLeft(SelectColorMoveBorder, pt.X - 6);
            Canvas.SetTop(SelectColorMoveBorder, pt.Y - 6);
            // For clamped points these fractions lie between 0 and 1.
            LeftP = pt.X / s.ActualWidth;
            TopP = pt.Y / s.ActualHeight;
            ShowNowColor();
        }

        private Color LineColor;
        private double LeftP;
        private double TopP;

        private void ShowNowColor()
        {
            // The hue is mixed toward 255 as LeftP falls, then scaled toward 0 as TopP rises.
            // Example with red, LeftP 0.5 and TopP 0: g = 255 × 0.5 + 0 = 127.5, which truncates
            // to 127.
            byte r = (byte)(((255 - LineColor.R) * (1 - LeftP) + LineColor.R) * (1 - TopP));

            byte g = (byte)(((255 - LineColor.G) * (1 - LeftP) + LineColor.G) * (1 - TopP));

            byte b = (byte)(((255 - LineColor.B) * (1 - LeftP) + LineColor.B) * (1 - TopP));

            Selected = new Color { R = r, G = g, B = b, A = 255 };

            ///搞颜色
            SelectedRectangle.Fill = new SolidColorBrush(Selected);

            // X2 writes each channel as two uppercase hex digits, with no alpha part.
            txtColor.Text = "#" + r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
        }

        private void SelectColorMouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Device.Target.ReleaseMouseCapture();
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog.
            DialogResult = true;
        }
    }
}
