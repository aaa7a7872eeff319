/*
 * A WPF panel that lays its children out in a grid of equal cells, filled left to right and
 * wrapped to a new row after every Cols children. Rows and Cols are dependency properties.
 * Measuring gives each child one cell's share of the available size. Arranging works out the same
 * cell size from the final size, and substitutes defaults when Rows or Cols is not positive.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ExampleUserControls.Utilities
{
    [DesignTimeVisible(false)]
    public class GridLayoutPanel : Panel
    {
        public static readonly DependencyProperty RowsProperty =
            DependencyProperty.Register("Rows", typeof(int), typeof(GridLayoutPanel));

        public static readonly DependencyProperty ColsProperty =
            DependencyProperty.Register("Cols", typeof(int), typeof(GridLayoutPanel));

        public int Rows
        {
            get
            {
                return (int)GetValue(RowsProperty);
            }
            set
            {
                SetValue(RowsProperty, value);
            }
        }

        public int Cols
        {
            get
            {
                return (int)GetValue(ColsProperty);
            }
            set
            {
                SetValue(ColsProperty, value);
            }
        }


        protected override Size MeasureOverride(Size availableSize)
        {
            Size constraint = new Size();

            foreach (UIElement element in InternalChildren)
            {
                constraint.Height = availableSize.Height / Rows;
                constraint.Width = availableSize.Width / Cols;

                element.Measure(constraint);
            }



            return base.MeasureOverride(availableSize);
        }



        protected override Size ArrangeOverride(Size finalSize)
        {
            double offsetX = 0, offsetY = 0, maxWidth = 0;

            UIElementCollection element = this.InternalChildren;
            for (int i = 0; i < element.Count; i++)
            {
                // Counts that are not positive are replaced by 8 columns and 6 rows and written
                // back to the dependency properties, so these defaults stay in place after the
                // first arrange that has children.
                if (Cols <= 0)
                {
                    Cols = 8;
                }
                if (Rows <= 0)
                {
                    Rows = 6;
                }

                var width = finalSize.Width / Cols;
                var height = finalSize.Height / Rows;


                if (width <= 0)
                {
                    width = 15;
                }
                if (height <= 0)
                {
                    height = 25;
                }

                Rect rec = new Rect(offsetX, offsetY, width, height);

                element[i].Arrange(rec);
                offsetX += width;

                // Wraps after every Cols-th child. With an 800×600 final size and 8×6 cells, each
                // cell is 100×100. For 10 children the first row ends at i = 7, giving width 800
                // and y 100, and children 8 and 9 sit on the second row.
                if ((i + 1) % Cols == 0)
                {
                    if (maxWidth == 0) // Initialization, only needed the first time.
                    {
                        maxWidth = offsetX;
                    }

                    offsetY += height;
                    offsetX = 0;
                }
            }

            // The height counts only completed rows, and the width stays 0 until one row is full;
            // in the 10-child example the result is 800×100.
            return new Size(maxWidth, offsetY);
        }
    }
}
