/*
 * Draws a soft drop shadow to the right of and below its child. The static constructor sets the
 * default Margin to 4 on the right and bottom, and that margin sets the width of the shadow.
 * OnRender paints past ActualWidth and ActualHeight into the margin space, which is where the
 * shadow appears. All instances share six brushes created once: a translucent black fill, plus
 * gradient and radial brushes that fade from that black to transparent along the edges and
 * corners.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SetACL_Studio.Decorators
{
    /// <summary>
    /// Creates a drop shadow around its child control
    /// </summary>
    /// <remarks>
    /// Needs System.Windows.Controls.Decorator as parent class in order to contain the shadow
    /// </remarks>  
    class ShadowChrome: Decorator
    {
        private static SolidColorBrush _backgroundBrush;
        private static LinearGradientBrush _rightBrush;
        private static LinearGradientBrush _bottomBrush;
        private static RadialGradientBrush _bottomRightBrush;
        private static RadialGradientBrush _topRightBrush;
        private static RadialGradientBrush _bottomLeftBrush;

        static ShadowChrome()
        {
            // Tell framework about Margin->Thickness conversion
            Type typeofOwner = typeof(ShadowChrome);
            Thickness margin = new Thickness(0, 0, 4, 4);
            FrameworkPropertyMetadata metadata = new FrameworkPropertyMetadata(margin);
            // Only the default for this type changes; a Margin set on an instance still overrides
            // it.
            FrameworkElement.MarginProperty.OverrideMetadata(typeofOwner, metadata);

            // Create brushes
            CreateBrushes();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Draw shadow around child control
            Thickness thickness = this.Margin;
            // The smaller of Right and Bottom sets the shadow width, so the default margin
            // (0,0,4,4) gives 4, and a Right of 0 turns the shadow off.
            double marginSize = Math.Min(thickness.Right, thickness.Bottom);
            // This guard skips drawing when the element is smaller than twice the shadow width.
            // Without it, the edge lengths below would be negative and Rect would throw.
            if ((marginSize <= 0) ||
                (this.ActualWidth < marginSize * 2) ||
                (this.ActualHeight < marginSize * 2))
                return;

            // Paint the translucent chrome center
            Rect backgroundRect = new Rect(marginSize, marginSize, this.ActualWidth - marginSize, this.ActualHeight - marginSize);
            drawingContext.DrawRectangle(_backgroundBrush, null, backgroundRect);

            // Paint the top right chrome corner
            Rect topRightRect = new Rect(this.ActualWidth, marginSize, marginSize, marginSize);
            drawingContext.DrawRectangle(_topRightBrush, null, topRightRect);

            // Paint the right chrome
            Rect rightRect = new Rect(this.ActualWidth, marginSize * 2, marginSize, this.ActualHeight - marginSize * 2);
            drawingContext.DrawRectangle(_rightBrush, null, rightRect);

            // Paint the bottom right chrome corner
            Rect bottomRightRect = new Rect(this.ActualWidth, this.ActualHeight, marginSize, marginSize);
            drawingContext.DrawRectangle(_bottomRightBrush, null, bottomRightRect);		

            // Paint the bottom chrome
            Rect bottomRect = new Rect(marginSize * 2, this.ActualHeight, this.ActualWidth - marginSize * 2, marginSize);
            drawingContext.DrawRectangle(_bottomBrush, null, bottomRect);

            // Paint the bottom left chrome corner
            Rect bottomLeftRect = new Rect(marginSize, this.ActualHeight, marginSize, marginSize);
            drawingContext.DrawRectangle(_bottomLeftBrush, null, bottomLeftRect);		
        }

        private static void CreateBrushes()
        {
            // Create brushes
            Color translucentColor = Color.FromArgb(64, 0, 0, 0);
            Color transparentColor = Color.FromArgb(0, 0, 0, 0);

            // Create a shared gradient stop collection
            GradientStopCollection stops = new GradientStopCollection(2);
            // The color holds full shadow strength over the inner half of each strip, then fades
            // to transparent at the outer edge.
            stops.Add(new GradientStop(translucentColor, 0.5));
            stops.Add(new GradientStop(transparentColor, 1.0));

            _backgroundBrush = new SolidColorBrush(translucentColor);
            // Fades from left to right across the right edge; brush coordinates are relative to
            // each rectangle.
            _rightBrush = new LinearGradientBrush(stops, new Point(0, 0), new Point(1, 0));
            // Fades from top to bottom across the bottom edge.
            _bottomBrush = new LinearGradientBrush(stops, new Point(0, 0), new Point(0, 1));

            _bottomRightBrush = new RadialGradientBrush(stops);
            // Centered on the corner's top-left point, where it meets the right and bottom edges,
            // with radius 1, so the fade spreads outward into the corner.
            _bottomRightBrush.GradientOrigin = new Point(0, 0);
            _bottomRightBrush.Center = new Point(0, 0);
            _bottomRightBrush.RadiusX = 1;
            _bottomRightBrush.RadiusY = 1;

            _topRightBrush = new RadialGradientBrush(stops);
            // Centered on the bottom-left point, where this corner meets the right edge below it
            // and the offset fill.
            _topRightBrush.GradientOrigin = new Point(0, 1);
            _topRightBrush.Center = new Point(0, 1);
            _topRightBrush.RadiusX = 1;
            _topRightBrush.RadiusY = 1;

            _bottomLeftBrush = new RadialGradientBrush(stops);
            // Centered on the top-right point, where this corner meets the bottom edge and the
            // offset fill.
            _bottomLeftBrush.GradientOrigin = new Point(1, 0);
            _bottomLeftBrush.Center = new Point(1, 0);
            _bottomLeftBrush.RadiusX = 1;
            _bottomLeftBrush.RadiusY = 1;
        }
    }
}
