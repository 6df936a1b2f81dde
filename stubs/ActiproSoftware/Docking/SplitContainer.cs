// Stand-in for the Actipro WPF controls: SplitContainer lays out its visible children side by side
// (Horizontal) or one above the other (Vertical), each in an equal share of the space.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Docking
{
    /// <summary>
    /// Children here get fixed equal shares with nothing between them; Actipro's SplitContainer
    /// puts draggable splitters between its children.
    /// </summary>
    public class SplitContainer : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation", typeof(Orientation), typeof(SplitContainer),
            new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            UIElement[] visible = VisibleChildren();
            bool horizontal = Orientation == Orientation.Horizontal;
            int n = Math.Max(visible.Length, 1);
            Size share = horizontal
                ? new Size(availableSize.Width / n, availableSize.Height)
                : new Size(availableSize.Width, availableSize.Height / n);
            double along = 0, across = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(share);
            }
            foreach (UIElement child in visible)
            {
                along += horizontal ? child.DesiredSize.Width : child.DesiredSize.Height;
                across = Math.Max(across, horizontal ? child.DesiredSize.Height : child.DesiredSize.Width);
            }
            return horizontal ? new Size(along, across) : new Size(across, along);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            UIElement[] visible = VisibleChildren();
            bool horizontal = Orientation == Orientation.Horizontal;
            int n = Math.Max(visible.Length, 1);
            double step = (horizontal ? finalSize.Width : finalSize.Height) / n;
            for (int i = 0; i < visible.Length; i++)
            {
                visible[i].Arrange(horizontal
                    ? new Rect(i * step, 0, step, finalSize.Height)
                    : new Rect(0, i * step, finalSize.Width, step));
            }
            return finalSize;
        }

        private UIElement[] VisibleChildren()
        {
            return InternalChildren.Cast<UIElement>().Where(c => c.Visibility != Visibility.Collapsed).ToArray();
        }
    }
}
