/*
 * Attached property that turns a Geometry into an Image's Source, painted with the Foreground the
 * Image inherits from its button. Setting the property runs OnGeometryChanged, which rebuilds the
 * drawing each time.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace Q.MainExecute.Views.WPF
{
    /// <summary>
    /// 图标：Image 显示所设的 Geometry，颜色随所在按钮的前景色
    /// </summary>
    public static class IconElement
    {
        public static Geometry GetGeometry(DependencyObject obj)
        {
            return (Geometry)obj.GetValue(GeometryProperty);
        }

        public static void SetGeometry(DependencyObject obj, Geometry value)
        {
            obj.SetValue(GeometryProperty, value);
        }

        public static readonly DependencyProperty GeometryProperty =
            DependencyProperty.RegisterAttached("Geometry", typeof(Geometry), typeof(IconElement), new PropertyMetadata(null, OnGeometryChanged));

        /// <summary>
        /// The target must be an Image. Because the brush is bound rather than copied, a later
        /// change of the inherited Foreground repaints the icon without setting the geometry again;
        /// a null geometry draws nothing.
        /// </summary>
        private static void OnGeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var drawing = new GeometryDrawing { Geometry = e.NewValue as Geometry };
            BindingOperations.SetBinding(drawing, GeometryDrawing.BrushProperty, new Binding { Source = d, Path = new PropertyPath(TextElement.ForegroundProperty) });
            (d as Image).Source = new DrawingImage(drawing);
        }
    }
}
