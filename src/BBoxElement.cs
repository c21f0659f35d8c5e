/*
 * Draws a resizable selection box as a Grid holding a frame rectangle and eight small handles
 * pinned by alignment to its corners and edge midpoints. Pressing the frame and moving reports
 * each step through Dragged, and listeners do the actual moving. Pressing a handle and moving
 * changes the box's own Width and Height, then reports the step and which edges are held through
 * ControlPointDragged. Each gesture keeps its last mouse point in its own nullable field. The
 * field is set with mouse capture on button down and cleared on button up, so moves without a
 * press do nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

#region CLASS BBoxElement
namespace UnderGradFlash
{

    /// <summary>
    /// Width and Height must hold numbers before a handle is dragged: with an unset Height the sum
    /// is NaN, fails the positive check, and the size never changes.
    /// </summary>
    public class BBoxElement : Grid
    {
        /// <summary>
        /// Sent on each handle move with the step since the last move and the edge flags described
        /// in controlPoint_MouseMove.
        /// </summary>
        public delegate void OnControlPointDragged(object sender, double offsetX, double offsetY, int draggingBits);

        public event OnControlPointDragged ControlPointDragged;

        public delegate void OnDragged(object sender, double offsetX, double offsetY);

        public event OnDragged Dragged;

        private static readonly int thumbSize = 9;

        private static readonly Brush solidLineColor = new SolidColorBrush(
            Color.FromArgb(255, 100, 149, 237)
        );
        private static readonly Brush controlPointColor = new SolidColorBrush(
            Color.FromArgb(255, 100, 149, 237)
        );
        private static readonly Brush controlPointFillColor = new SolidColorBrush(
            Colors.White
        );

        /// <summary>
        /// A frame that drags the whole box, with a handle on each corner and each edge.
        /// </summary>
        public BBoxElement()
        {
            Rectangle frame = new Rectangle();
            frame.Stroke = solidLineColor;
            frame.StrokeThickness = 1.0;
            // A transparent fill, unlike no fill, makes the whole interior hit-testable, so a
            // press anywhere inside starts a drag, not just a press on the one-pixel stroke.
            frame.Fill = new SolidColorBrush(Colors.Transparent);
            frame.MouseLeftButtonDown += rectangle_MouseDown;
            frame.MouseMove += rectangle_MouseMove;
            frame.MouseLeftButtonUp += rectangle_MouseUp;
            // The frame is added before the handles, so the handles, as later Grid children, draw
            // over it and take the clicks on the border.
            Children.Add(frame);
            foreach (VerticalAlignment va in new[] { VerticalAlignment.Top, VerticalAlignment.Center, VerticalAlignment.Bottom })
            {
                foreach (HorizontalAlignment ha in new[] { HorizontalAlignment.Left, HorizontalAlignment.Center, HorizontalAlignment.Right })
                {
                    // Skips the middle cell, leaving eight handles: four corners and four edge
                    // midpoints.
                    if (va != VerticalAlignment.Center || ha != HorizontalAlignment.Center)
                    {
                        AddControlPoint(ha, va);
                    }
                }
            }
        }

        private void controlPoint_MouseMove(object sender, MouseEventArgs e)
        {
            // Null unless a handle was pressed, so hovering over a handle does nothing.
            if (lastMousePosition != null)
            {
                Rectangle rectangle = sender as Rectangle;
                // Root coordinates keep the step independent of the box, which resizes under the
                // pointer during the drag.
                Point position = e.GetPosition(null);

                double offsetX = 0.0;
                double offsetY = 0.0;
                // True for every handle in the top or bottom row, and false only for the left and
                // right midpoints, which change width alone.
                if (rectangle.HorizontalAlignment == HorizontalAlignment.Center || rectangle.VerticalAlignment != VerticalAlignment.Center)
                {
                    // Top handles flip the sign so moving outward grows the box: a top handle
                    // going from Y 100 to 90 gives -10 * -1 = +10, and Height 100 becomes 110.
                    offsetY = (position.Y - lastMousePosition.Value.Y) * ((rectangle.VerticalAlignment == VerticalAlignment.Top) ? -1 : 1);

                    double newHeight = Height + offsetY;
                    // Shrinking to zero or below is refused, but offsetY is still reported below
                    // as computed.
                    if (newHeight > 0.0)
                    {
                        Height = newHeight;
                    }
                }

                // True for every handle in the left or right column, and false only for the top
                // and bottom midpoints.
                if (rectangle.VerticalAlignment == VerticalAlignment.Center || rectangle.HorizontalAlignment != HorizontalAlignment.Center)
                {
                    offsetX = (position.X - lastMousePosition.Value.X) * ((rectangle.HorizontalAlignment == HorizontalAlignment.Left) ? -1 : 1);

                    double newWidth = Width + offsetX;
                    if (newWidth > 0.0)
                    {
                        Width = newWidth;
                    }
                }

                // Edge flags (DragDirection): a top-left corner reports Top | Left, a bottom-right
                // corner Bottom | Right, a right-middle handle Right.
                int draggingBits = 0;
                if (rectangle.VerticalAlignment == VerticalAlignment.Top)
                {
                    draggingBits |= (int)DragDirection.Top;
                }

                if (rectangle.VerticalAlignment == VerticalAlignment.Bottom)
                {
                    draggingBits |= (int)DragDirection.Bottom;
                }

                if (rectangle.HorizontalAlignment == HorizontalAlignment.Right)
                {
                    draggingBits |= (int)DragDirection.Right;
                }

                if (rectangle.HorizontalAlignment == HorizontalAlignment.Left)
                {
                    draggingBits |= (int)DragDirection.Left;
                }

                if (ControlPointDragged != null)
                {
                    ControlPointDragged(this, offsetX, offsetY, draggingBits);
                }
                // Saved after every move so each event carries only the step since the previous
                // one.
                lastMousePosition = position;
            }
        }

        private void controlPoint_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            lastMousePosition = null;
            (sender as Rectangle).ReleaseMouseCapture();
        }

        private void controlPoint_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capture keeps moves and the release coming to this handle even after the pointer
            // leaves its small square.
            lastMousePosition = e.GetPosition(null);
            (sender as Rectangle).CaptureMouse();
            // Stops the press from bubbling to the box's ancestors.
            e.Handled = true;
        }

        private void AddControlPoint(HorizontalAlignment ha, VerticalAlignment va)
        {
            Rectangle rectangle = new Rectangle();
            rectangle.StrokeThickness = 1.0;
            // Integer division makes 9 / 2 = 4, so a margin of -4 on every side lets the 9-pixel
            // handle straddle the frame edge, centred on it within a pixel.
            rectangle.Margin = new Thickness(-thumbSize / 2, -thumbSize / 2, -thumbSize / 2, -thumbSize / 2);
            rectangle.Cursor = GetCursor(ha, va);
            rectangle.Stroke = controlPointColor;
            rectangle.Fill = controlPointFillColor;
            rectangle.Width = thumbSize;
            rectangle.Height = thumbSize;
            rectangle.HorizontalAlignment = ha;
            rectangle.VerticalAlignment = va;
            Children.Add(rectangle);
            rectangle.MouseMove += controlPoint_MouseMove;
            rectangle.MouseLeftButtonUp += controlPoint_MouseLeftButtonUp;
            rectangle.MouseLeftButtonDown += controlPoint_MouseLeftButtonDown;
        }
        private Cursor GetCursor(HorizontalAlignment ha, VerticalAlignment va)
        {
            // Edge midpoints are checked first; of the corners, top-left and bottom-right share
            // one diagonal cursor, and top-right and bottom-left share the other.
            if (va == VerticalAlignment.Center)
            {
                return Cursors.SizeWE;
            }

            if (ha == HorizontalAlignment.Center)
            {
                return Cursors.SizeNS;
            }

            if (va == VerticalAlignment.Top)
            {
                if (ha == HorizontalAlignment.Left)
                {
                    return Cursors.SizeNWSE;
                }
                return Cursors.SizeNESW;
            }

            if (va == VerticalAlignment.Bottom)
            {
                if (ha == HorizontalAlignment.Left)
                {
                    return Cursors.SizeNESW;
                }
                return Cursors.SizeNWSE;
            }

            // Reached only for a Stretch vertical alignment with a non-centre horizontal one,
            // which the constructor never passes.
            throw new ArgumentOutOfRangeException();
        }


        #region Initial MouseDown, MouseMove and MouseUp
        /// <summary>
        /// Last mouse point while dragging the whole box.
        /// </summary>
        private Point? lastDragPosition = null;

        /// <summary>
        /// Last mouse point.
        /// </summary>
        private Point? lastMousePosition = null;

        private void rectangle_MouseMove(object sender, MouseEventArgs e)
        {
            if (lastDragPosition != null)
            {
                Point position = e.GetPosition(null);
                if (Dragged != null)
                {
                    // The delta is reported but the box is not moved here; its position stays as
                    // it is unless a listener moves it.
                    Dragged(this, position.X - lastDragPosition.Value.X, position.Y - lastDragPosition.Value.Y);
                }
                lastDragPosition = position;
            }
        }

        private void rectangle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing this means any later move reaches the check in rectangle_MouseMove as null
            // and is ignored.
            lastDragPosition = null;
            (sender as Rectangle).ReleaseMouseCapture();
        }

        private void rectangle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Save starting point, used later when determining how much to move.
            lastDragPosition = e.GetPosition(null);

            // Capture the mouse so they can drag out of the window.
            (sender as Rectangle).CaptureMouse();

            // Finish the Processing of the Event.
            e.Handled = true;
        }
        #endregion
    }
}
#endregion
