/*
 * Lays children out left to right in rows that all have the same column count. MeasureOverride
 * finds a column count whose per-column widest children fit the available width, then records each
 * column's widest child and each row's tallest child. ArrangeOverride reads those arrays, so it
 * depends on the latest measure pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace renriTra.Wpf
{
    public class TilePanel : Panel
    {
        /// <summary>
        /// Both arrays stay null until a measure pass sees at least one child.
        /// </summary>
        private double[] _rowHeights;
        private double[] _columnWidths;

        protected override Size MeasureOverride(Size availableSize)
        {
            // int.MaxValue means there is no wrap limit yet, so the first pass puts every child in
            // one row to find where it first overflows.
            int columns = int.MaxValue;
            int rows;
            Size constraint = new Size(double.PositiveInfinity, double.PositiveInfinity);

            int total = Children.Count;
            Size size;
            double height = 0.0;
            double width = 0.0;

            if (total > 0)
            {
                // Measure the controls initially with no constraint just to get an idea of sizes.
                // At the end of the first run, we know the overall desired size of the
                // panel when the child controls are layeout out in one row.  If this is
                // greater than the availiableSize.Width var, we calculate a new value for 
                // 'columns'. The algorithm tries to make the each row as full as possible without
                // being greater than the availiableSize.Width value.  If this value is greater than 
                // the availableSize.Width var (which usually means that the panel will be cut off), 
                // restart the algorithm with the new maximum number of controls in the row
                bool measureAgain = false;

                // We store the measures so that we don't have to call Measure again
                // on these objects below
                Size?[] childMeasures = new Size?[total];

                // Holds the widest child seen so far for each column index across all rows of the
                // current pass. It is cleared every pass because a new column count regroups the
                // children.
                List<double> childWidthsForColumns = new List<double>();

                double columnWidth;

                do
                {
                    // Stores cumulative width
                    double maxWidth = 0.0;

                    // Stores index for current column
                    int column = 0;

                    measureAgain = false;

                    childWidthsForColumns.Clear();

                    for (int i = 0; i < total; i++)
                    {
                        UIElement child = Children[i];

                        if (childMeasures[i] == null)
                        {
                            // Measure the child
                            child.Measure(constraint);
                            // Get the size after measuring
                            size = child.DesiredSize;

                            // Store the measure for next time
                            childMeasures[i] = size;
                        }
                        else
                        {
                            size = (Size)childMeasures[i];
                        }

                        // Check to see if we are beyond our column count 
                        // (for first pass, we don't know the columnWidths yet)
                        if (column < childWidthsForColumns.Count)
                        {
                            // Keep track of widest control in selected column.
                            columnWidth = Math.Max(childWidthsForColumns[column], size.Width);

                            // Store the new width for the group
                            childWidthsForColumns[column] = columnWidth;
                        }
                        else
                        {
                            columnWidth = size.Width;
                            childWidthsForColumns.Add(columnWidth);
                        }

                        // Check max width.  If we have exceeded the width of the layout, push to new line
                        if (maxWidth + columnWidth > availableSize.Width)
                        {
                            // If the column equals 0, we are not going to fit more than one per row,
                            // so just go with it
                            columns = Math.Max(1, column);
                            // Example: available width 100 and three children 40 wide. Pass one
                            // reaches 80, then 80 + 40 > 100 at column 2, so columns becomes 2 and
                            // the loop runs again. Pass two fits 40 + 40, wraps, and places the
                            // third child at column 0.
                            measureAgain = true;
                            // If the first child of a row already overflows, columns is forced to
                            // 1 and the while condition ends the loop. Otherwise each rerun breaks
                            // at a smaller index.
                            break;
                        }
                        else
                        {
                            // Still fit in existing column, so add the width
                            maxWidth += columnWidth;
                        }

                        // Increment column count
                        column++;

                        // This only fires once columns is finite, so during the first pass every
                        // child stays in one row.
                        if (column >= columns)
                        {
                            column = 0;
                            maxWidth = 0.0;
                        }
                    }

                    // This is reached only when the first pass never overflowed, so the column
                    // count is the child count. With infinite available width this is always the
                    // outcome.
                    if (columns == int.MaxValue)
                    {
                        columns = column;
                    }
                }
                while (measureAgain && columns > 1);

                // calculate the rows num
                rows = (total / columns) + 1;

                // Store the row and column sizes
                _columnWidths = new double[columns];
                // These are filled from the stored DesiredSize values, so the grid uses the final
                // maxima rather than the running widths from the fitting passes.
                _rowHeights = new double[rows];

                // Measure the rows and columns
                int columnCount = 0;
                int rowCount = 0;

                foreach (UIElement child in Children)
                {
                    size = child.DesiredSize;

                    // Build list of row heights so we can arrange the children in the next step
                    if (size.Height > _rowHeights[rowCount])
                    {
                        _rowHeights[rowCount] = size.Height;
                    }

                    // Build list of column widths so we can arrange the children in the next step
                    if (size.Width > _columnWidths[columnCount])
                    {
                        _columnWidths[columnCount] = size.Width;
                    }

                    columnCount++;

                    // The last-child test closes a partly filled final row. With 3 children and 2
                    // columns, rowCount ends at 2.
                    if (columnCount == columns || child == Children[total - 1])
                    {
                        columnCount = 0;
                        rowCount++;
                    }
                }

                // Calculate the new desired size

                // Start with the width & lengths calculated by measuring the children
                foreach (double rowHeight in _rowHeights)
                {
                    height += rowHeight;
                }
                foreach (double childWidth in _columnWidths)
                {
                    width += childWidth;
                }
            }

            // The desired size is the sum of the row heights by the sum of the column widths. When
            // a single child is wider than availableSize, this exceeds it.
            return new Size(width, height);

        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            int column = 0;
            int row = 0;
            double x = 0.0;
            double y = 0.0;


            // The null checks cover an arrange that comes before any measure pass with children
            // has filled the arrays.
            if (Children.Count > 0 && _columnWidths != null && _rowHeights != null)
            {
                foreach (UIElement child in Children)
                {
                    // Each child gets its whole cell, so the child handles its own alignment
                    // inside that cell.
                    child.Arrange(new Rect(x, y, _columnWidths[column], _rowHeights[row]));

                    // Calculate next x offset
                    x += _columnWidths[column];

                    column++;

                    if (column == _columnWidths.Length)
                    {
                        column = 0;
                        // Calculate next Y offset
                        y += _rowHeights[row];
                        x = 0.0;
                        row++;
                    }
                }
            }

            // The full offered size is always returned.
            return finalSize;
        }

    }


}
