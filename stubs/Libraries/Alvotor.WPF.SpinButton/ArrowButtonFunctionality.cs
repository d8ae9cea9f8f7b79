// Stand-in for the Alvotor.WPF.SpinButton library: gives an empty button an up or down arrow.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Alvotor.WPF.SpinButton
{
    public enum SpinDirection
    {
        Up,
        Down
    }

    /// <summary>Puts an arrow pointing in the given direction into the button as its content.</summary>
    public class ArrowButtonFunctionality
    {
        public ArrowButtonFunctionality(Button button, SpinDirection direction)
        {
            Path arrow = new Path();
            arrow.Data = Geometry.Parse(direction == SpinDirection.Up ? "M 0,6 L 5,0 L 10,6 Z" : "M 0,0 L 10,0 L 5,6 Z");
            arrow.Margin = new Thickness(2);
            arrow.HorizontalAlignment = HorizontalAlignment.Center;
            arrow.VerticalAlignment = VerticalAlignment.Center;
            // Filled with the text colour the button's template gives its content, so a disabled button greys its arrow.
            arrow.SetBinding(Shape.FillProperty, new Binding { Path = new PropertyPath(TextElement.ForegroundProperty), RelativeSource = RelativeSource.Self });
            button.Content = arrow;
        }
    }
}
