/*
 * Draws an Ember+ routing matrix on three bitmap surfaces: a target label strip with text rotated
 * 270 degrees, a source label column, and a crosspoint grid where filled boxes mark connections.
 * All three share one cell size, so a mouse position or scroll value becomes a target or source
 * index by integer division of world coordinates by that size. The two scroll bars move the grid
 * together with the matching label strip. Four index fields hold hover and right-click state for
 * highlighting, and the matrix's Refresh event restarts a 100 ms timer so a burst of updates ends
 * in one repaint. Left clicks on the grid send connect requests through the matrix endpoint;
 * context menus request labels or parameter directories, and replies arrive through
 * IParameterUpdateSink into whichever submenu opened last.
 */
namespace EmberPlusView.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Dialogs;
    using EmberLib.Framing;
    using EmberLib.Glow;
    using EmberPlusView.Model;
    using renriTra.Base;
    using renriTra.Collections;
    using renriTra.Drawing;
    using renriTra.Wpf;

    public partial class MatrixView : UserControl, IParameterUpdateSink
    {
        /// <summary>
        /// Width and height in world pixels of one crosspoint cell and one label slot. Every
        /// index-to-pixel conversion here multiplies or divides by it, so changing it rescales
        /// grid, labels and scrolling together.
        /// </summary>
        private const int XpointSize = 16;

        /// <summary>
        /// A new value is routed to SetMatrix, which moves the Refresh subscription from the old
        /// matrix to the new one and resets the scroll ranges.
        /// </summary>
        public static readonly DependencyProperty MatrixProperty = DependencyProperty.Register(
            "Matrix",
            typeof(Matrix),
            typeof(MatrixView),
            new FrameworkPropertyMetadata(null, (obj, e) => ((MatrixView)obj).SetMatrix(e.NewValue as Matrix)));

        /// <summary>
        /// Each label surface is filled with this before its text is drawn, so the slots left over
        /// from the previous paint are covered.
        /// </summary>
        private readonly ColorArgb ItemBackgroundColor = ColorArgb.FromArgb(0xc0, 0xffffff);
        private readonly ColorArgb LineColor = ColorArgb.FromArgb(0x20, 0);
        /// <summary>
        /// Fills the slot of a hovered or selected label; the paint methods switch that slot's text
        /// to white so it stays readable on this fill.
        /// </summary>
        private readonly ColorArgb HilightedItemBackgroundColor = ColorArgb.FromArgb(0x80, 0);
        /// <summary>
        /// Placeholder shown in every parameter submenu until a reply arrives. A string array is
        /// not an IList&lt;ParameterWrapper&gt;, so the notify lambdas see it as "no list yet" and
        /// swap in a real list on the first parameter.
        /// </summary>
        private static readonly string[] InitialParametersMenuItemSource = new[] { "(None)..." };

        private Matrix _matrix;
        /// <summary>
        /// Used to delay repaints: each Refresh restarts it, and its tick invalidates all three
        /// surfaces once.
        /// </summary>
        private DispatcherTimer _refreshTimer;
        /// <summary>
        /// The hover fields follow the mouse and are -1 when the pointer is outside the grid. The
        /// selected fields are copied from them on a right-button press and go back to -1 when the
        /// matching context menu closes.
        /// </summary>
        private int _hilightedTargetIndex = -1;
        private int _hilightedSourceIndex = -1;
        private int _selectedTargetIndex = -1;
        private int _selectedSourceIndex = -1;
        /// <summary>
        /// Set by whichever parameter submenu opened last; NotifyParameter forwards every reply to
        /// it, so only that submenu receives entries.
        /// </summary>
        private Action<int[], GlowParameterBase> _notifyParameter;

        public MatrixView()
        {
            InitializeComponent();
            // Passing the dispatcher makes Tick run on the UI thread, where the surfaces can be
            // invalidated. This constructor overload starts the timer, so it is disabled on the
            // next line until the first Refresh arrives.
            _refreshTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(100), DispatcherPriority.Normal, refreshTimer_Tick, Dispatcher);
            _refreshTimer.IsEnabled = false;
        }


        internal Matrix Matrix 
        { 
            get { return (Matrix)GetValue(MatrixProperty); }
            set { SetValue(MatrixProperty, value); }
        }

        /// <summary>
        /// Updates the hover indices from the pointer position over the grid surface. Example:
        /// world X 52 gives target index 3 (52 / 16). An index past the last signal just matches no
        /// slot when painting, so nothing is highlighted. Only the label strips are invalidated
        /// because the grid draws no hover state.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            var pos = e.GetPosition(matrixSurface);
            if (pos.X >= 0 && pos.X < matrixSurface.ActualWidth)
            {
                var xpoint = matrixSurface.ViewToWorldX((int)pos.X);
                _hilightedTargetIndex = xpoint / XpointSize;
            }
            else
            {
                _hilightedTargetIndex = -1;
            }

            if (pos.Y >= 0 && pos.Y < matrixSurface.ActualHeight)
            {
                var ypoint = matrixSurface.ViewToWorldY((int)pos.Y);
                _hilightedSourceIndex = ypoint / XpointSize;
            }
            else
            {
                _hilightedSourceIndex = -1;
            }

            targetsSurface.Invalidate();
            sourcesSurface.Invalidate();
        }

        /// <summary>
        /// Clears both hover indices and repaints the label strips so no highlight stays behind
        /// after the pointer leaves the control.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            _hilightedTargetIndex = -1;
            _hilightedSourceIndex = -1;
            targetsSurface.Invalidate();
            sourcesSurface.Invalidate();
        }

        /// <summary>
        /// Unsubscribing before reassigning stops the old matrix from repainting this view. The
        /// scroll maxima start at the full signal counts; matrixSurface_ViewportSizeChanged later
        /// subtracts the number of visible cells.
        /// </summary>
        private void SetMatrix(Matrix newMatrix)
        {
            if (_matrix != null)
            {
                _matrix.Refresh -= View_Refresh;
            }

            _matrix = newMatrix;

            if (_matrix != null)
            {
                _matrix.Refresh += View_Refresh;
                scrollX.Maximum = _matrix.TargetCount;
                scrollY.Maximum = _matrix.SourceCount;
            }
            else
            {
                scrollX.Maximum = 0;
                scrollY.Maximum = 0;
            }

            targetsSurface.Invalidate();
            sourcesSurface.Invalidate();
            matrixSurface.Invalidate();
        }

        /// <summary>
        /// Prefers the provider's label. Otherwise it builds "S" or "T" plus the number padded to
        /// four digits: source 7 gives "S0007", and target 12345 gives "T12345", because the
        /// padding only sets a minimum width.
        /// </summary>
        private string GetSignalLabel(Signal signal, bool isTarget)
        {
            if (signal.Label != null)
            {
                return signal.Label;
            }

            if (!isTarget)
            {
                return "S" + signal.Number.ToString("0000");
            }

            return "T" + signal.Number.ToString("0000");
        }

        /// <summary>
        /// Steps a one-cell-wide slot across the strip, one target at a time, and draws only the
        /// slots that intersect the clip. The world rectangle is converted to view coordinates
        /// first, so when the strip is scrolled the earlier slots start at negative X and are
        /// skipped by the intersection test.
        /// </summary>
        private void targetsSurface_Paint(object sender, BitmapSurface.PaintRoutedEventArgs e)
        {
            if (_matrix == null)
            {
                return;
            }

            var clipRect = e.ClipRect;
            var clipBitmap = e.Bitmap;
            clipBitmap.FillRectangle(clipRect.Left, clipRect.Top, clipRect.Right, clipRect.Bottom, ItemBackgroundColor);

            using (var graphicsContext = AllocateGraphics(e.Bitmap))
            using (var stringFormat = new StringFormat(StringFormat.GenericDefault))
            using (var font = CreateSignalFont())
            {
                var graphics = graphicsContext.Graphics;
                stringFormat.Alignment = StringAlignment.Near;
                stringFormat.LineAlignment = StringAlignment.Center;

                // Slot 0 spans the full bitmap height; it moves right by one cell per target at
                // the end of the loop.
                var stringRect = targetsSurface.WorldToView(new IntegerRect(0, 0, XpointSize, clipBitmap.PixelHeight));
                var rectangle = new Rectangle(stringRect.X, stringRect.Y, stringRect.Width, stringRect.Height);

                for (var targetIndex = 0; targetIndex < _matrix.TargetCount; targetIndex++)
                {
                    var signal = _matrix.GetTargetByIndex(targetIndex);

                    if (stringRect.IntersectsWith(clipRect))
                    {
                        Brush brush = Brushes.Black;
                        // A target is highlighted while hovered or while its context menu
                        // selection is active.
                        if (targetIndex == _hilightedTargetIndex || targetIndex == _selectedTargetIndex)
                        {
                            brush = Brushes.White;
                            // The fill stops one pixel short on the right so the separator line
                            // drawn below stays visible.
                            clipBitmap.FillRectangle(stringRect.X, stringRect.Y, stringRect.Right - 1, stringRect.Bottom, HilightedItemBackgroundColor);
                        }

                        if (signal != null)
                        {
                            // Signals reported as not present are greyed, and this overrides the
                            // white highlight text.
                            if (!signal.IsPresent)
                            {
                                brush = Brushes.LightGray;
                            }

                            // After the 270-degree rotation a point (x, y) lands on device pixel
                            // (y, -x). A rectangle starting at x = -height and spanning the height
                            // therefore covers the full strip vertically, and y = slot X + 1
                            // places it in this slot's column. Near alignment makes the text start
                            // at the bottom and run upward.
                            var textRect = new Rectangle(-clipBitmap.PixelHeight, stringRect.X + 1, stringRect.Height, XpointSize);
                            // The container scopes the rotation and rendering settings to this one
                            // label. Without it each slot would add another 270 degrees to the
                            // transform.
                            var gcState = graphics.BeginContainer();
                            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                            graphics.RotateTransform(270);
                            graphics.DrawString(GetSignalLabel(signal, true), font, brush, textRect, stringFormat);
                            graphics.EndContainer(gcState);
                        }

                        // Vertical separator on the last pixel column of the slot.
                        clipBitmap.DrawLine(stringRect.Right - 1, stringRect.Top, stringRect.Right - 1, stringRect.Bottom, LineColor);
                    }

                    stringRect.X += XpointSize;
                    rectangle.X += XpointSize;
                }
            }
        }

        /// <summary>
        /// Works like targetsSurface_Paint but steps a full-width slot down one cell per source.
        /// Text is drawn unrotated and right-aligned, so labels end next to the grid column they
        /// name.
        /// </summary>
        private void sourcesSurface_Paint(object sender, BitmapSurface.PaintRoutedEventArgs e)
        {
            if (_matrix == null)
            {
                return;
            }

            var viewClipRect = e.ClipRect;
            var clipBitmap = e.Bitmap;
            clipBitmap.FillRectangle(viewClipRect.Left, viewClipRect.Top, viewClipRect.Right, viewClipRect.Bottom, ItemBackgroundColor);

            using (var graphicsContext = AllocateGraphics(clipBitmap))
            using (var stringFormat = new StringFormat(StringFormat.GenericDefault))
            using (var font = CreateSignalFont())
            {
                var graphics = graphicsContext.Graphics;
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                stringFormat.Alignment = StringAlignment.Far;
                stringFormat.LineAlignment = StringAlignment.Center;

                var stringRect = sourcesSurface.WorldToView(new IntegerRect(0, 0, clipBitmap.PixelWidth, XpointSize));
                var rectangle = new Rectangle(stringRect.X, stringRect.Y, stringRect.Width, stringRect.Height);

                for (var sourceIndex = 0; sourceIndex < _matrix.SourceCount; sourceIndex++)
                {
                    var signal = _matrix.GetSourceByIndex(sourceIndex);

                    Brush brush = Brushes.Black;
                    if (sourceIndex == _hilightedSourceIndex || sourceIndex == _selectedSourceIndex)
                    {
                        brush = Brushes.White;
                        // The highlight fill stops one row short so the bottom separator stays
                        // visible. It is drawn before the intersection test, so slots outside the
                        // clip may be filled too.
                        clipBitmap.FillRectangle(stringRect.X, stringRect.Y, stringRect.Right, stringRect.Bottom - 1, HilightedItemBackgroundColor);
                    }

                    if (stringRect.IntersectsWith(viewClipRect))
                    {
                        if (signal != null)
                        {
                            if (!signal.IsPresent)
                            {
                                brush = Brushes.LightGray;
                            }

                            graphics.DrawString(GetSignalLabel(signal, false), font, brush, rectangle, stringFormat);
                        }

                        // Horizontal separator on the last pixel row of the slot.
                        clipBitmap.DrawLine(stringRect.Left, stringRect.Bottom - 1, stringRect.Right, stringRect.Bottom - 1, LineColor);
                    }

                    stringRect.Y += XpointSize;
                    rectangle.Y += XpointSize;
                }
            }
        }

        /// <summary>
        /// Paints only the cells inside the clip. Example: a clip at world X 48 and 100 pixels wide
        /// gives start target 3 and end min(TargetCount, 3 + 6 + 1). The extra one covers a partly
        /// visible cell at the edge.
        /// </summary>
        private void matrixSurface_Paint(object sender, BitmapSurface.PaintRoutedEventArgs e)
        {
            if (_matrix == null)
            {
                return;
            }

            var viewClipRect = e.ClipRect;
            var worldClipRect = matrixSurface.ViewToWorld(viewClipRect);
            var clipBitmap = e.Bitmap;
            var startTargetIndex = worldClipRect.X / XpointSize;
            var startSourceIndex = worldClipRect.Y / XpointSize;
            var endTargetIndex = Math.Min(_matrix.TargetCount, startTargetIndex + (viewClipRect.Width / XpointSize) + 1);
            var endSourceIndex = Math.Min(_matrix.SourceCount, startSourceIndex + (viewClipRect.Height / XpointSize) + 1);
            // The matrix's pixel extent in view coordinates, clamped to the bitmap and reduced by
            // one, sets where grid lines end. Lines therefore stop at the last cell or at the
            // bitmap edge, whichever comes first.
            var matrixSize = matrixSurface.WorldToView((IntegerPoint)GetMatrixPixelSize());
            matrixSize.X = Math.Min(clipBitmap.PixelWidth, matrixSize.X) -1;
            matrixSize.Y = Math.Min(clipBitmap.PixelHeight, matrixSize.Y) - 1;

            using (var graphicsContext = AllocateGraphics(e.Bitmap, e.ClipRect))
            {
                var graphics = graphicsContext.Graphics;
                // Fill colour for connection boxes.
                var connectionColor = ColorArgb.FromRgb(128);
                var boxRect = matrixSurface.WorldToView(new IntegerRect(startTargetIndex * XpointSize, startSourceIndex * XpointSize, XpointSize, XpointSize));
                var boxX = boxRect.X;
                // Right-hand pixel column of the first visible target column; each vertical grid
                // line is drawn there and then moved one cell right.
                var boxRight = matrixSurface.WorldToViewX((startTargetIndex + 1) * XpointSize) - 1;

                for (var targetIndex = startTargetIndex; targetIndex < endTargetIndex; targetIndex++)
                {
                    var target = _matrix.GetTargetByIndex(targetIndex);

                    if (target != null)
                    {
                        // Connected source numbers are turned into Signal objects; a number the
                        // matrix cannot resolve is dropped and draws no box.
                        var connections = target.ConnectedSources.Select(number => new { number, source = _matrix.GetSourceByNumber(number) })
                            .Where(entry => entry.source != null)
                            .Select(entry => entry.source);
                        foreach (var source in connections)
                        {
                            // The box is inset one pixel and shrunk by four, so a 16-pixel cell
                            // gets a 12 by 12 box that does not touch the grid lines. Its row
                            // comes from the source's index, not its number.
                            var rect = new IntegerRect(boxRect.X + 1, matrixSurface.WorldToViewY(source.Index * XpointSize) + 1, boxRect.Width - 4, boxRect.Height - 4);
                            if (viewClipRect.IntersectsWith(rect))
                            {
                                clipBitmap.FillRectangle(rect, connectionColor);
                            }
                        }
                    }

                    clipBitmap.DrawLine(boxRight, 0, boxRight, matrixSize.Y, LineColor);
                    boxRight += XpointSize;
                    boxRect.X += XpointSize;
                }

                // boxRect still holds the first visible row. Each pass draws that row's bottom
                // line, then moves one cell down; resetting X has no effect on the lines.
                for (var sourceIndex = startSourceIndex; sourceIndex < endSourceIndex; sourceIndex++)
                {
                    clipBitmap.DrawLine(0, boxRect.Bottom - 1, matrixSize.X, boxRect.Bottom - 1, LineColor);
                    boxRect.X = boxX;
                    boxRect.Y += XpointSize;
                }
            }
        }

        /// <summary>
        /// Pairs a GDI+ Graphics with the Bitmap it draws into. Dispose releases the Graphics
        /// before the bitmap it targets, and nulling both fields makes a second Dispose call do
        /// nothing.
        /// </summary>
        private class GraphicsContext : IDisposable
        {
            private System.Drawing.Bitmap _gdiBitmap;

            public GraphicsContext(Graphics graphics, System.Drawing.Bitmap gdiBitmap)
            {
                Graphics = graphics;
                _gdiBitmap = gdiBitmap;
            }

            public Graphics Graphics { get; private set; }

            public void Dispose()
            {
                if (Graphics != null)
                {
                    Graphics.Dispose();
                    Graphics = null;
                }

                if (_gdiBitmap != null)
                {
                    _gdiBitmap.Dispose();
                    _gdiBitmap = null;
                }
            }
        }

        /// <summary>
        /// Sizes the scroll bars in whole cells rather than pixels. Example: 40 targets in a
        /// 320-pixel-wide viewport give 20 visible columns, so scrollX gets Maximum 20 and
        /// ViewportSize 20. It uses the matrix dimensions current at the time of the resize.
        /// </summary>
        private void matrixSurface_ViewportSizeChanged(object sender, RoutedPropertyChangedEventArgs<IntegerSize> e)
        {
            var matrixSize = GetMatrixDimensions();

            var xpointCount = e.NewValue.Width / XpointSize;
            var ypointCount = e.NewValue.Height / XpointSize;

            scrollX.Maximum = matrixSize.Width - xpointCount;
            scrollY.Maximum = matrixSize.Height - ypointCount;
            scrollX.ViewportSize = xpointCount;
            scrollY.ViewportSize = ypointCount;
        }

        /// <summary>
        /// The scroll value counts cells. It is truncated and multiplied by the cell size (3.7
        /// gives 48 pixels) and applied to the grid and the source column together, so rows stay
        /// aligned with their labels.
        /// </summary>
        private void scrollY_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var y = (int)e.NewValue * XpointSize;
            matrixSurface.VerticalOffset = y;
            sourcesSurface.VerticalOffset = y;
        }

        /// <summary>
        /// Same as scrollY_ValueChanged, applied to the grid and the target strip so columns stay
        /// aligned.
        /// </summary>
        private void scrollX_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var x = (int)e.NewValue * XpointSize;
            matrixSurface.HorizontalOffset = x;
            targetsSurface.HorizontalOffset = x;
        }

        /// <summary>
        /// Restarting on every Refresh pushes the repaint to 100 ms after the last event in a
        /// burst.
        /// </summary>
        private void View_Refresh(object sender, EventArgs e)
        {
            _refreshTimer.Stop();
            _refreshTimer.Start();
        }

        /// <summary>
        /// Stopping after one tick makes each burst of Refresh events cause exactly one repaint of
        /// all three surfaces.
        /// </summary>
        private void refreshTimer_Tick(object sender, EventArgs e)
        {
            matrixSurface.Invalidate();
            targetsSurface.Invalidate();
            sourcesSurface.Invalidate();
            _refreshTimer.Stop();
        }

        private IntegerSize GetMatrixDimensions()
        {
            if (_matrix != null)
            {
                return new IntegerSize(_matrix.TargetCount, _matrix.SourceCount);
            }

            return IntegerSize.Zero;
        }

        /// <summary>
        /// Pixel extent of the whole grid, zero when no matrix is set.
        /// </summary>
        private IntegerSize GetMatrixPixelSize()
        {
            if (_matrix != null)
            {
                return new IntegerSize(_matrix.TargetCount * XpointSize, _matrix.SourceCount * XpointSize);
            }

            return IntegerSize.Zero;
        }

        /// <summary>
        /// Wraps the render bitmap's pixel memory in a GDI+ Bitmap through its scan0 constructor,
        /// so GDI+ draws straight into the surface's pixels. This assumes those pixels use the
        /// 32-bit ARGB layout. The optional clip is in bitmap pixel coordinates. The caller must
        /// dispose the returned context while the render bitmap is still alive.
        /// </summary>
        private static GraphicsContext AllocateGraphics(RenderBitmap bitmap, IntegerRect? clipRect = null)
        {
            var gdiBitmap = new System.Drawing.Bitmap(bitmap.PixelWidth, bitmap.PixelHeight, bitmap.Stride, System.Drawing.Imaging.PixelFormat.Format32bppArgb, bitmap.Bits);
            var graphics = Graphics.FromImage(gdiBitmap);
            if (clipRect != null)
            {
                graphics.SetClip(new Rectangle(clipRect.Value.X, clipRect.Value.Y, clipRect.Value.Width, clipRect.Value.Height));
            }

            return new GraphicsContext(graphics, gdiBitmap);
        }

        /// <summary>
        /// Copies the opposite way: locks the GDI+ bitmap, copies stride times height bytes into a
        /// managed array, and unlocks before building the render bitmap, so the lock is not held by
        /// the result.
        /// </summary>
        private static RenderBitmap GetRenderBitmap(System.Drawing.Bitmap gdiBitmap)
        {
            var bitmapData = gdiBitmap.LockBits(new Rectangle(0, 0, gdiBitmap.Width, gdiBitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            var bits = new byte[bitmapData.Stride * bitmapData.Height];
            Marshal.Copy(bitmapData.Scan0, bits, 0, bits.Length);
            gdiBitmap.UnlockBits(bitmapData);

            return RenderBitmap.Create(bits, bitmapData.Width, bitmapData.Height);
        }

        /// <summary>
        /// A new font is made per paint call; each paint method disposes it with a using block.
        /// </summary>
        private System.Drawing.Font CreateSignalFont()
        {
            return new System.Drawing.Font("Arial", 8, System.Drawing.FontStyle.Regular);
        }

        /// <summary>
        /// Asks for the label directory under the chosen label base path, extended by 1 for targets
        /// or 2 for sources. Only the Value field is requested. The command is only issued here;
        /// nothing in this method waits for a reply.
        /// </summary>
        private void GetLabels(LabelInfo label, int sourcesOrTargetsId)
        {
            var getPath = label.BasePath.Append(new[] { sourcesOrTargetsId });
            var glowGetDirectory = new GlowCommand(GlowCommandType.GetDirectory)
            {
                DirFieldMask = GlowFieldFlags.Value,
            };
            _matrix.EndPoint.IssueCommand(getPath, glowGetDirectory);
        }

        /// <summary>
        /// Returns null while no target is selected (index -1); callers check for null before
        /// building paths.
        /// </summary>
        private Signal GetSelectedTarget()
        {
            if (_selectedTargetIndex >= 0)
            {
                return _matrix.GetTargetByIndex(_selectedTargetIndex);
            }

            return null;
        }

        private Signal GetSelectedSource()
        {
            if (_selectedSourceIndex >= 0)
            {
                return _matrix.GetSourceByIndex(_selectedSourceIndex);
            }

            return null;
        }

        /// <summary>
        /// Maps the click to a target and a source and sends a single-source connection. Example:
        /// world (35, 70) gives target 2 and source 4. Both must resolve, so clicks past the last
        /// signal send nothing. On an N-to-N matrix the click toggles: an existing connection is
        /// disconnected and a missing one is connected. For other matrix types Operation keeps the
        /// GlowConnection default.
        /// </summary>
        private void matrixSurface_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_matrix == null)
            {
                return;
            }

            var pos = e.GetPosition(matrixSurface);
            var worldPos = matrixSurface.ViewToWorld((int)pos.X, (int)pos.Y);
            var targetIndex = worldPos.X / XpointSize;
            var target = _matrix.GetTargetByIndex(targetIndex);

            if (target != null)
            {
                var sourceIndex = worldPos.Y / XpointSize;
                var source = _matrix.GetSourceByIndex(sourceIndex);

                if (source != null)
                {
                    var glowConnection = new GlowConnection(target.Number)
                    {
                        Sources = new[] { source.Number },
                    };

                    if (_matrix.Type == GlowMatrixType.NToN)
                    {
                        glowConnection.Operation = target.ConnectedSources.Contains(source.Number) ? GlowConnectionOperation.Disconnect : GlowConnectionOperation.Connect;
                    }

                    _matrix.EndPoint.IssueConnect(_matrix, glowConnection);
                }
            }
        }

        /// <summary>
        /// Shows the parameter's current value in a dialog and writes back the edited text. The
        /// text is parsed with the old value's type and the current culture; if parsing fails
        /// nothing is sent. The write uses the full path kept in the wrapper.
        /// </summary>
        private void handleParameterMenuItemClick(object sender, RoutedEventArgs e)
        {
            var menuItem = e.OriginalSource as MenuItem;
            if (menuItem != null && _matrix != null)
            {
                var parameter = menuItem.Header as ParameterWrapper;
                if (parameter != null)
                {
                    var glowValue = parameter.Parameter.Value;
                    if (glowValue != null)
                    {
                        var valueText = glowValue.ToString();
                        if (valueText != null)
                        {
                            var valueDialog = new ValueDialog
                            {
                                Owner = VisualExtensions.GetParentWindow(this),
                                ValueText = valueText,
                            };
                            if (valueDialog.ShowDialog() == true)
                            {
                                GlowValue value;
                                if (GlowValue.TryParse(valueDialog.ValueText, glowValue.Type, CultureInfo.CurrentCulture, out value))
                                {
                                    var glow = new GlowQualifiedParameter(parameter.Path) { Value = value };
                                    _matrix.EndPoint.BuildAndWriteRoot(glow);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The preview handler runs before the context menu opens, so the menu acts on the slot
        /// under the pointer. The slot stays highlighted until the menu closes.
        /// </summary>
        private void targetsSurface_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            _selectedTargetIndex = _hilightedTargetIndex;
        }

        /// <summary>
        /// Resets the parameters submenu to the placeholder for each opening. It is disabled when
        /// the matrix has no ParametersBasePath; the SubmenuOpened handler relies on that, because
        /// it appends to that path without checking it.
        /// </summary>
        private void targetsSurface_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            getTargetLabelsMenuItem.ItemsSource = _matrix != null ? _matrix.Labels : null;
            targetParametersMenuItem.ItemsSource = InitialParametersMenuItemSource;
            targetParametersMenuItem.IsEnabled = _matrix != null && _matrix.ParametersBasePath != null;
        }

        /// <summary>
        /// Menu item headers are LabelInfo objects from the matrix's label list; 1 selects the
        /// targets branch of that label path.
        /// </summary>
        private void targetLabelsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = e.OriginalSource as MenuItem;
            if (menuItem != null)
            {
                var labels = menuItem.Header as LabelInfo;
                if (labels != null)
                {
                    GetLabels(labels, 1);
                }
            }
        }

        /// <summary>
        /// Sends an Absolute connection for the selected target with no Sources set.
        /// </summary>
        private void disconnectTargetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (_matrix != null && _selectedTargetIndex >= 0)
            {
                var signal = _matrix.GetTargetByIndex(_selectedTargetIndex);
                if (signal != null)
                {
                    var connection = new GlowConnection(signal.Number) { Operation = GlowConnectionOperation.Absolute };
                    _matrix.EndPoint.IssueConnect(_matrix, connection);
                }
            }
        }

        /// <summary>
        /// Resets the submenu to the placeholder, which also drops entries from a previous opening.
        /// It then registers this view as the update sink for ParametersBasePath + 1 + target
        /// number and asks for that node's directory. Each parameter reported back goes through
        /// NotifyParameter to the lambda set here and is appended to the submenu's list.
        /// </summary>
        private void targetParametersMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            targetParametersMenuItem.ItemsSource = InitialParametersMenuItemSource;

            if (_matrix != null)
            {
                var target = GetSelectedTarget();

                if (target != null)
                {
                    var path = _matrix.ParametersBasePath.Append(1, target.Number);
                    _notifyParameter = (notifyPath, glow) =>
                    {
                        var list = targetParametersMenuItem.ItemsSource as IList<ParameterWrapper>;
                        if (list == null)
                        {
                            list = new ObservableCollectionEx<ParameterWrapper>();
                            targetParametersMenuItem.ItemsSource = list;
                        }

                        list.Add(new ParameterWrapper(notifyPath, glow));
                    };

                    _matrix.EndPoint.RegisterParameterUpdateSink(path, this);
                    _matrix.EndPoint.IssueCommand(path, new GlowCommand(GlowCommandType.GetDirectory));
                }
            }
        }

        /// <summary>
        /// Menu header for one reported parameter. WPF shows its ToString text, "identifier:
        /// value", and the path is kept so handleParameterMenuItemClick can write the value back.
        /// </summary>
        private class ParameterWrapper
        {
            public ParameterWrapper(int[] path, GlowParameterBase parameter)
            {
                Path = path;
                Parameter = parameter;
            }

            public int[] Path { get; private set; }

            public GlowParameterBase Parameter { get; private set; }

            public override string ToString()
            {
                return Parameter.Identifier + ": " + Parameter.Value;
            }
        }

        /// <summary>
        /// Unregisters the sink so later replies no longer reach a closed menu, then clears the
        /// selection and repaints to remove its highlight.
        /// </summary>
        private void targetsSurface_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            if (_matrix != null)
            {
                _matrix.EndPoint.UnregisterParameterUpdateSink(this);
            }

            _selectedTargetIndex = -1;
            targetsSurface.Invalidate();
        }

        private void sourcesSurface_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            _selectedSourceIndex = _hilightedSourceIndex;
        }

        private void sourcesSurface_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            getSourceLabelsMenuItem.ItemsSource = _matrix != null ? _matrix.Labels : null;
            sourceParametersMenuItem.ItemsSource = InitialParametersMenuItemSource;
            sourceParametersMenuItem.IsEnabled = _matrix != null && _matrix.ParametersBasePath != null;
        }

        /// <summary>
        /// 2 selects the sources branch of the label path.
        /// </summary>
        private void sourceLabelsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = e.OriginalSource as MenuItem;
            if (menuItem != null)
            {
                var labels = menuItem.Header as LabelInfo;
                if (labels != null)
                {
                    GetLabels(labels, 2);
                }
            }
        }

        /// <summary>
        /// Same flow as targetParametersMenuItem_SubmenuOpened, using branch 2 and the selected
        /// source's number.
        /// </summary>
        private void sourceParametersMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            sourceParametersMenuItem.ItemsSource = InitialParametersMenuItemSource;

            if (_matrix != null)
            {
                var source = GetSelectedSource();

                if (source != null)
                {
                    var path = _matrix.ParametersBasePath.Append(2, source.Number);
                    _notifyParameter = (notifyPath, glow) =>
                    {
                        var list = sourceParametersMenuItem.ItemsSource as IList<ParameterWrapper>;
                        if (list == null)
                        {
                            list = new ObservableCollectionEx<ParameterWrapper>();
                            sourceParametersMenuItem.ItemsSource = list;
                        }

                        list.Add(new ParameterWrapper(notifyPath, glow));
                    };

                    _matrix.EndPoint.RegisterParameterUpdateSink(path, this);
                    _matrix.EndPoint.IssueCommand(path, new GlowCommand(GlowCommandType.GetDirectory));
                }
            }
        }

        private void sourcesSurface_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            if (_matrix != null)
            {
                _matrix.EndPoint.UnregisterParameterUpdateSink(this);
            }

            _selectedSourceIndex = -1;
            sourcesSurface.Invalidate();
        }

        /// <summary>
        /// A right click on the grid selects both the target and the source under the pointer, so
        /// the crosspoint menu can build its path.
        /// </summary>
        private void matrixSurface_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            _selectedTargetIndex = _hilightedTargetIndex;
            _selectedSourceIndex = _hilightedSourceIndex;
        }

        private void matrixSurface_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            xpointParametersMenuItem.ItemsSource = InitialParametersMenuItemSource;
            xpointParametersMenuItem.IsEnabled = _matrix != null && _matrix.ParametersBasePath != null;
        }

        /// <summary>
        /// Same flow as the other parameter submenus, using branch 3 followed by the target number
        /// and then the source number. Both must resolve, otherwise only the placeholder is shown.
        /// </summary>
        private void xpointParametersMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            xpointParametersMenuItem.ItemsSource = InitialParametersMenuItemSource;

            if (_matrix != null)
            {
                var target = GetSelectedTarget();
                var source = GetSelectedSource();

                if (target != null && source != null)
                {
                    var path = _matrix.ParametersBasePath.Append(3, target.Number, source.Number);
                    _notifyParameter = (notifyPath, glow) =>
                    {
                        var list = xpointParametersMenuItem.ItemsSource as IList<ParameterWrapper>;
                        if (list == null)
                        {
                            list = new ObservableCollectionEx<ParameterWrapper>();
                            xpointParametersMenuItem.ItemsSource = list;
                        }

                        list.Add(new ParameterWrapper(notifyPath, glow));
                    };

                    _matrix.EndPoint.RegisterParameterUpdateSink(path, this);
                    _matrix.EndPoint.IssueCommand(path, new GlowCommand(GlowCommandType.GetDirectory));
                }
            }
        }

        /// <summary>
        /// Clears both selections and repaints both label strips, since both were highlighted while
        /// the crosspoint menu was open.
        /// </summary>
        private void matrixSurface_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            if (_matrix != null)
            {
                _matrix.EndPoint.UnregisterParameterUpdateSink(this);
            }

            _selectedSourceIndex = -1;
            _selectedTargetIndex = -1;
            sourcesSurface.Invalidate();
            targetsSurface.Invalidate();
        }

        /// <summary>
        /// Before any parameter submenu has opened there is no handler, and the notification is
        /// dropped.
        /// </summary>
        void IParameterUpdateSink.NotifyParameter(int[] path, GlowParameterBase glow)
        {
            if (_notifyParameter != null)
            {
                _notifyParameter(path, glow);
            }
        }
    }
}
