/*
 * A WPF control that keeps a device-pixel WriteableBitmap the size of its template container. It
 * asks handlers of the bubbling Paint event to draw only the regions that need it. OnApplyTemplate
 * finds the template parts and builds the first buffer, and SetBuffer shows it and publishes its
 * pixel size as ViewportSize. A resize builds a new buffer and either copies the old pixels and
 * requests the new strips, or requests a full repaint. An offset change shifts pixels in place and
 * requests the exposed band. Every pass locks the buffer, lets handlers draw into its back buffer,
 * marks a dirty rectangle and unlocks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using renriTra.Base;
using renriTra.Drawing;

namespace renriTra.Wpf
{
    /// <summary>
    /// A control to display a <see cref="WriteableBitmap"/> with intelligent redraw logic within a WPF application.
    /// </summary>
    public class BitmapSurface : Control
    {
        #region Public Fields

        /// <summary>
        /// Identifies the <see cref="Paint"/> routed event.
        /// </summary>
        public static readonly RoutedEvent PaintEvent = EventManager.RegisterRoutedEvent(
            "Paint", RoutingStrategy.Bubble, typeof(PaintRoutedEventHandler), typeof(BitmapSurface));

        /// <summary>
        /// Identifies the <see cref="ViewportSizeChanged"/> routed event.
        /// </summary>
        public static readonly RoutedEvent ViewportSizeChangedEvent = EventManager.RegisterRoutedEvent(
            "ViewportSizeChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<IntegerSize>), typeof(BitmapSurface));

        /// <summary>
        /// Identifies the <see cref="VerticalOffset"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register(
            "VerticalOffset", typeof(int), typeof(BitmapSurface), new FrameworkPropertyMetadata(0,
                (obj, e) => ((BitmapSurface)obj).OnVerticalOffsetChanged((int)e.NewValue, (int)e.OldValue)));

        /// <summary>
        /// Identifies the <see cref="HorizontalOffset"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register(
            "HorizontalOffset", typeof(int), typeof(BitmapSurface), new FrameworkPropertyMetadata(0,
                (obj, e) => ((BitmapSurface)obj).OnHorizontalOffsetChanged((int)e.NewValue, (int)e.OldValue)));

        /// <summary>
        /// Identifies the <see cref="ViewportSize"/> dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey ViewportSizePropertyKey = DependencyProperty.RegisterReadOnly(
            "ViewportSize", typeof(IntegerSize), typeof(BitmapSurface), new FrameworkPropertyMetadata(IntegerSize.Zero,
                (obj, e) => ((BitmapSurface)obj).RaiseViewportSizeChangedEvent((IntegerSize)e.OldValue, (IntegerSize)e.NewValue)));

        /// <summary>
        /// Identifies the <see cref="ViewportSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewportSizeProperty = ViewportSizePropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="IsClearBackgroundEnabled"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsClearBackgroundEnabledProperty = DependencyProperty.Register(
            "IsClearBackgroundEnabled", typeof(bool), typeof(BitmapSurface), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="IsDifferentialResizeEnabled"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDifferentialResizeEnabledProperty = DependencyProperty.Register(
            "IsDifferentialResizeEnabled", typeof(bool), typeof(BitmapSurface), new FrameworkPropertyMetadata(true));

        #endregion

        #region Private Fields

        private Image m_image;
        private FrameworkElement m_imageContainer;
        private WriteableBitmap m_buffer;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes the <see cref="BitmapSurface" /> class.
        /// </summary>
        static BitmapSurface()
        {
            // Points the default style key at this type, so WPF looks up a theme style keyed by
            // BitmapSurface. That style's template must supply the PART_Image and
            // PART_ImageContainer parts that OnApplyTemplate looks for.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(BitmapSurface), new FrameworkPropertyMetadata(typeof(BitmapSurface)));
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when the surface needs to be drawn.
        /// </summary>
        public event PaintRoutedEventHandler Paint
        {
            add
            {
                // Handlers are stored by the routed event system rather than in a delegate field.
                // Because the event bubbles, ancestors can also handle Paint from this control.
                AddHandler(PaintEvent, value);
            }
            remove
            {
                RemoveHandler(PaintEvent, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="Paint"/> event.
        /// </summary>
        /// <param name="bitmap">The bitmap to be painted upon.</param>
        /// <param name="hint">The reason for the paint event.</param>
        private void RaisePaintEvent(RenderBitmap bitmap, IntegerRect clipRect, RedrawHint hint)
        {
            // The bitmap handed to handlers is disposed by the caller right after this returns, so
            // handlers should use it only during the call. ClipRect tells them which pixels were
            // cleared or exposed.
            var args = new PaintRoutedEventArgs(PaintEvent, this, bitmap, clipRect, hint);
            RaiseEvent(args);
        }

        /// <summary>
        /// Occurs when the viewport size changes.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<IntegerSize> ViewportSizeChanged
        {
            add
            {
                AddHandler(ViewportSizeChangedEvent, value);
            }
            remove
            {
                RemoveHandler(ViewportSizeChangedEvent, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="ViewportSizeChanged"/> event.
        /// </summary>
        /// <param name="oldValue">The old size.</param>
        /// <param name="newValue">The new size.</param>
        private void RaiseViewportSizeChangedEvent(IntegerSize oldValue, IntegerSize newValue)
        {
            // RoutedPropertyChangedEventArgs has no constructor that takes the routed event.
            // RoutedEvent and Source are therefore set afterwards, and RaiseEvent needs
            // RoutedEvent set before it is called.
            var args = new RoutedPropertyChangedEventArgs<IntegerSize>(oldValue, newValue);

            args.RoutedEvent = ViewportSizeChangedEvent;
            args.Source = this;

            RaiseEvent(args);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The Y axis offset of the world relative to the view.
        /// </summary>
        public int VerticalOffset
        {
            // The offset is in whole device pixels. Setting it to a new value runs
            // OnVerticalOffsetChanged, which shifts the existing buffer contents instead of
            // repainting everything.
            get { return (int)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        /// <summary>
        /// The X axis offset of the world relative to the view.
        /// </summary>
        public int HorizontalOffset
        {
            // Also used by all the view/world mapping methods, so changing it moves every mapped X
            // coordinate by the same amount.
            get { return (int)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        /// <summary>
        /// The size of the area that can be drawn on.
        /// </summary>
        public IntegerSize ViewportSize
        {
            // Always equals the current buffer's pixel size, or zero when there is no buffer. Only
            // SetBuffer writes it, through the private key, and each change raises
            // ViewportSizeChanged.
            get { return (IntegerSize)GetValue(ViewportSizeProperty); }
            private set { SetValue(ViewportSizePropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the buffer should be automatically cleared.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the buffer should be automatically cleared; otherwise, <c>false</c>.
        /// </value>
        ///
        public bool IsClearBackgroundEnabled
        {
            // When true, every area about to be repainted is filled with transparent pixels before
            // Paint is raised, so handlers draw onto an empty region.
            get { return (bool)GetValue(IsClearBackgroundEnabledProperty); }
            set { SetValue(IsClearBackgroundEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the buffer should attempt to redraw differentially.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the buffer should attempt to redraw differentially; otherwise, <c>false</c>.
        /// </value>
        ///
        public bool IsDifferentialResizeEnabled
        {
            // When true, a resize copies the old pixels into the new buffer and requests only the
            // added strips. When false, the whole new buffer is painted with the SizeChanged hint.
            get { return (bool)GetValue(IsDifferentialResizeEnabledProperty); }
            set { SetValue(IsDifferentialResizeEnabledProperty, value); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // A template can be applied more than once, so the handler is removed from the
            // previous container before new parts are looked up. Otherwise, size changes of a
            // discarded template would still rebuild the buffer.
            base.OnApplyTemplate();

            // unregister existing listener
            if (m_imageContainer != null)
            {
                m_imageContainer.SizeChanged -= imageContainer_SizeChanged;
            }

            // acquire new template parts
            m_image = GetTemplateChild("PART_Image") as Image;
            // The "as" casts give null when a part is missing or of another type. Every later use
            // checks for null, so the control then simply never draws.
            m_imageContainer = GetTemplateChild("PART_ImageContainer") as FrameworkElement;

            // register a listener
            if (m_imageContainer != null)
            {
                m_imageContainer.SizeChanged += imageContainer_SizeChanged;
            }

            // initialize buffer size
            if (m_image != null)
            {
                // If the container has not been laid out yet, CreateBuffer returns null and
                // ViewportSize becomes zero. The first SizeChanged with a positive size then
                // creates the real buffer.
                SetBuffer(CreateBuffer());
            }
        }

        /// <summary>
        /// Invalidates the entire surface and causes a redraw to occur.
        /// </summary>
        public void Invalidate()
        {
            if (m_buffer != null)
            {
                // The rectangle covers the buffer in its own pixel coordinates, which are view
                // coordinates, not world coordinates. With no buffer the call does nothing.
                Invalidate(new IntegerRect(0, 0, m_buffer.PixelWidth, m_buffer.PixelHeight));
            }
        }

        /// <summary>
        /// Invalidates the specified region of the surface and causes a redraw to occur.
        /// </summary>
        public void Invalidate(IntegerRect clipRect)
        {
            // Public invalidations always carry the Manual hint, which lets handlers tell them
            // apart from scroll and resize repaints.
            Invalidate(clipRect, RedrawHint.Manual);
        }

        /// <summary>
        /// Maps a point relative to the view to the world.
        /// </summary>
        /// <param name="x">The X axis position of the point relative to the view.</param>
        /// <returns>The X axis position of the point relative to the world.</returns>
        public int ViewToWorldX(int x)
        {
            // World equals view plus offset. For example, with a HorizontalOffset of 100, view X
            // 10 maps to world X 110.
            return x + HorizontalOffset;
        }

        /// <summary>
        /// Maps a point relative to the view to the world.
        /// </summary>
        /// <param name="y">The Y axis position of the point relative to the view.</param>
        /// <returns>The Y axis position of the point relative to the world.</returns>
        public int ViewToWorldY(int y)
        {
            return y + VerticalOffset;
        }

        /// <summary>
        /// Maps a rectangle relative to the view to the world.
        /// </summary>
        /// <param name="rect">The rectangle relative to the view.</param>
        /// <returns>The rectangle relative to the world.</returns>
        public Int32Rect ViewToWorld(Int32Rect rect)
        {
            // Only the position moves; width and height are kept as they are.
            return new Int32Rect(rect.X + HorizontalOffset, rect.Y + VerticalOffset, rect.Width, rect.Height);
        }

        /// <summary>
        /// Maps a rectangle relative to the view to the world.
        /// </summary>
        /// <param name="rect">The rectangle relative to the view.</param>
        /// <returns>The rectangle relative to the world.</returns>
        public IntegerRect ViewToWorld(IntegerRect rect)
        {
            // Same translation as the Int32Rect overload, done by IntegerRect.Offset with the
            // positive offsets.
            return IntegerRect.Offset(rect, HorizontalOffset, VerticalOffset);
        }

        /// <summary>
        /// Maps a point relative to the view to the world.
        /// </summary>
        /// <param name="x">The X axis position of the point relative to the view.</param>
        /// <param name="y">The Y axis position of the point relative to the view.</param>
        /// <returns>The point relative to the world.</returns>
        public IntegerPoint ViewToWorld(int x, int y)
        {
            return new IntegerPoint(x + HorizontalOffset, y + VerticalOffset);
        }

        /// <summary>
        /// Maps a point relative to the view to the world.
        /// </summary>
        /// <param name="point">The point relative to the view.</param>
        /// <returns>The point relative to the world.</returns>
        public IntegerPoint ViewToWorld(IntegerPoint point)
        {
            // With offsets (100, 50), the view point (10, 10) becomes world (110, 60).
            return new IntegerPoint(point.X + HorizontalOffset, point.Y + VerticalOffset);
        }

        /// <summary>
        /// Maps a point relative to the world to the view.
        /// </summary>
        /// <param name="x">The X axis position of the point relative to the world.</param>
        /// <returns>The X axis position of the point relative to the view.</returns>
        public int WorldToViewX(int x)
        {
            // This is the inverse of ViewToWorldX: with a HorizontalOffset of 100, world X 110
            // maps back to view X 10.
            return x - HorizontalOffset;
        }

        /// <summary>
        /// Maps a point relative to the world to the view.
        /// </summary>
        /// <param name="y">The Y axis position of the point relative to the world.</param>
        /// <returns>The Y axis position of the point relative to the view.</returns>
        public int WorldToViewY(int y)
        {
            return y - VerticalOffset;
        }

        /// <summary>
        /// Maps a rectangle relative to the world to the view.
        /// </summary>
        /// <param name="rect">The rectangle relative to the world.</param>
        /// <returns>The rectangle relative to the view.</returns>
        public Int32Rect WorldToView(Int32Rect rect)
        {
            // Subtracting the offsets reverses ViewToWorld(Int32Rect), so a round trip returns the
            // original rectangle.
            return new Int32Rect(rect.X - HorizontalOffset, rect.Y - VerticalOffset, rect.Width, rect.Height);
        }

        /// <summary>
        /// Maps a rectangle relative to the world to the view.
        /// </summary>
        /// <param name="rect">The rectangle relative to the world.</param>
        /// <returns>The rectangle relative to the view.</returns>
        public IntegerRect WorldToView(IntegerRect rect)
        {
            // The offsets are negated, so this undoes ViewToWorld(IntegerRect).
            return IntegerRect.Offset(rect, -HorizontalOffset, -VerticalOffset);
        }

        /// <summary>
        /// Maps a point relative to the world to the view.
        /// </summary>
        /// <param name="x">The X axis position of the point relative to the world.</param>
        /// <param name="y">The Y axis position of the point relative to the world.</param>
        /// <returns>The point relative to the view.</returns>
        public IntegerPoint WorldToView(int x, int y)
        {
            return new IntegerPoint(x - HorizontalOffset, y - VerticalOffset);
        }

        /// <summary>
        /// Maps a point relative to the world to the view.
        /// </summary>
        /// <param name="point">The point relative to the world.</param>
        /// <returns>The point relative to the view.</returns>
        public IntegerPoint WorldToView(IntegerPoint point)
        {
            // With offsets (100, 50), the world point (110, 60) becomes view (10, 10).
            return new IntegerPoint(point.X - HorizontalOffset, point.Y - VerticalOffset);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns a new buffer sized to fit the destination
        /// </summary>
        /// <returns></returns>
        private WriteableBitmap CreateBuffer()
        {
            if (m_imageContainer != null)
            {
                // RenderSize is in device-independent units, which is why it is mapped through the
                // composition target below.
                var screenSize = m_imageContainer.RenderSize;

                // create new buffer using the most recent footprint size
                if (screenSize.Width > 0 && screenSize.Height > 0)
                {
                    // TransformToDevice carries the display's DPI scale. For example, at 144 DPI
                    // it scales by 1.5, so a 200 by 100 container becomes a 300 by 150 pixel
                    // buffer.
                    var compositionTarget = PresentationSource.FromVisual(m_image).CompositionTarget;
                    var compositionTransform = compositionTarget.TransformToDevice;

                    var topLeft = compositionTransform.Transform(new Point(0, 0));
                    var bottomRight = compositionTarget.TransformToDevice.Transform(
                        new Point(screenSize.Width, screenSize.Height));

                    // Rounding to whole pixels lets the buffer match the display one to one. The
                    // corners are subtracted so that any translation in the transform cancels out.
                    var windowWidth = (int)Math.Round(bottomRight.X - topLeft.X);
                    var windowHeight = (int)Math.Round(bottomRight.Y - topLeft.Y);

                    // A minimum of 1 keeps the WriteableBitmap constructor from receiving zero.
                    // The 96 DPI setting makes one bitmap pixel display as one device pixel at the
                    // scale above. Bgra32 gives four bytes per pixel, with alpha for the
                    // transparent fills.
                    return new WriteableBitmap(
                        Math.Max(1, windowWidth),
                        Math.Max(1, windowHeight),
                        96,
                        96,
                        PixelFormats.Bgra32,
                        null);
                }
            }

            // Returned when there is no container or it has no positive area. Callers treat null
            // as "keep what is there" or "no buffer".
            return null;
        }

        /// <summary>
        /// Sets the new buffer to the specified buffer.
        /// </summary>
        private void SetBuffer(WriteableBitmap newBuffer)
        {
            // update new buffer
            m_buffer = newBuffer;

            if (m_image != null)
            {
                // Showing the buffer in the Image is what makes later AddDirtyRect calls visible
                // on screen.
                m_image.Source = newBuffer;
            }

            // update viewport size
            if (newBuffer != null)
            {
                // Assigning ViewportSize raises ViewportSizeChanged through the property callback
                // whenever the value changes. Callers therefore finish painting a new buffer
                // before calling SetBuffer.
                ViewportSize = new IntegerSize(newBuffer.PixelWidth, newBuffer.PixelHeight);
            }
            else
            {
                ViewportSize = IntegerSize.Zero;
            }
        }

        /// <summary>
        /// Invalidates the specified region of the surface and causes a redraw to occur.
        /// </summary>
        private void Invalidate(IntegerRect clipRect, RedrawHint hint)
        {
            // mark dirty region
            if (m_buffer != null)
            {
                try
                {
                    // Lock makes BackBuffer writable and holds WPF's presentation of the bitmap
                    // until Unlock. All drawing and the dirty mark happen in between.
                    m_buffer.Lock();

                    using (var bitmap = RenderBitmap.Create(m_buffer.BackBuffer, m_buffer.PixelWidth, m_buffer.PixelHeight))
                    {
                        if (IsClearBackgroundEnabled)
                        {
                            // FillRectangle is given the right and bottom edges, not the width and
                            // height. For example, the clip rectangle (10, 20, 30, 40) clears from
                            // x 10 to 40 and from y 20 to 60.
                            bitmap.FillRectangle(clipRect.X, clipRect.Y, clipRect.Right, clipRect.Bottom, ColorArgb.Transparent);
                        }

                        // Handlers draw synchronously into the locked back buffer. When this
                        // returns, the RenderBitmap wrapper is disposed.
                        RaisePaintEvent(bitmap, clipRect, hint);
                    }

                    // Only the clip rectangle is marked dirty, so WPF re-presents just that area
                    // of the bitmap.
                    m_buffer.AddDirtyRect(new Int32Rect(clipRect.X, clipRect.Y, clipRect.Width, clipRect.Height));
                    m_buffer.Unlock();
                }
                catch (ArgumentOutOfRangeException)
                {
                    // the buffer was invalidated after creation, but before this event actually fired. just give up,
                    // unlocked, so that later paints still reach the screen.
                    m_buffer.Unlock();
                }
            }
        }

        /// <summary>
        /// Occurs when the container surrounding the image changes in size.
        /// </summary>
        private void imageContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (m_image != null)
            {
                // create a new buffer
                var newBuffer = CreateBuffer();

                // nothing to do if there isn't a new buffer to work with
                if (newBuffer != null)
                {
                    // Stays true only when there was no old buffer. In that case nothing is
                    // painted into the new buffer here, and a full Invalidate follows after
                    // SetBuffer.
                    bool invalidateBuffer = true;

                    if (m_buffer != null)
                    {
                        // lock the buffers to copy
                        newBuffer.Lock();
                        m_buffer.Lock();

                        // The new and old buffers share the same top-left origin, so the overlap
                        // starts at (0, 0).
                        var destRect = new IntegerRect(0, 0, newBuffer.PixelWidth, newBuffer.PixelHeight);

                        if (IsDifferentialResizeEnabled)
                        {
                            var sourceRect = new IntegerRect(0, 0, m_buffer.PixelWidth, m_buffer.PixelHeight);

                            using (var destBitmap = RenderBitmap.Create(
                                newBuffer.BackBuffer, destRect.Width, destRect.Height))
                            {
                                using (var sourceBitmap = RenderBitmap.Create(
                                    m_buffer.BackBuffer, sourceRect.Width, sourceRect.Height))
                                {
                                    // Growing from 200 by 100 to 250 by 120 gives an overlap of
                                    // (0, 0, 200, 100). Shrinking gives the new size, so only
                                    // pixels that still fit are copied.
                                    var copyBounds = IntegerRect.Intersect(destRect, sourceRect);

                                    // copy pixels
                                    destBitmap.Blit(copyBounds.X, copyBounds.Y, sourceBitmap, copyBounds);

                                    // fill in changes
                                    // bottom strip
                                    if (destRect.Height > sourceRect.Height)
                                    {
                                        // With the sizes above, this strip is (0, 100, 250, 20)
                                        // across the full new width. It covers the bottom-right
                                        // corner too.
                                        var stripRect = new IntegerRect(
                                            destRect.X, sourceRect.Bottom, destRect.Width, destRect.Bottom - sourceRect.Bottom);

                                        RaisePaintEvent(destBitmap, stripRect, RedrawHint.HeightChanged);
                                    }

                                    // right strip
                                    if (destRect.Width > sourceRect.Width)
                                    {
                                        // With the sizes above, this strip is (200, 0, 50, 120)
                                        // over the full new height. The bottom-right corner of 50
                                        // by 20 is therefore requested twice, once per hint.
                                        // Neither strip is requested when the buffer only shrinks.
                                        var stripRect = new IntegerRect(
                                            sourceRect.Right, destRect.Y, destRect.Right - sourceRect.Right, destRect.Height);

                                        RaisePaintEvent(destBitmap, stripRect, RedrawHint.WidthChanged);
                                    }
                                }
                            }

                            m_buffer.Unlock();
                        }
                        else
                        {
                            using (var destBitmap = RenderBitmap.Create(
                                newBuffer.BackBuffer, destRect.Width, destRect.Height))
                            {
                                // The whole new buffer is requested at once, and old pixels are
                                // not copied.
                                RaisePaintEvent(destBitmap, destRect, RedrawHint.SizeChanged);
                            }

                            m_buffer.Unlock();
                        }

                        // The entire new buffer is marked dirty because all of it is new to WPF,
                        // including the copied region.
                        newBuffer.AddDirtyRect(new Int32Rect(0, 0, newBuffer.PixelWidth, newBuffer.PixelHeight));
                        newBuffer.Unlock();
                        invalidateBuffer = false;
                    }

                    // SetBuffer runs only after painting has finished. Paint handlers therefore
                    // still see the old ViewportSize, and ViewportSizeChanged fires after the new
                    // buffer is already filled.
                    SetBuffer(newBuffer);

                    if (invalidateBuffer)
                    {
                        // Runs after SetBuffer, so m_buffer is the new buffer and the repaint
                        // covers its full size with the Manual hint.
                        Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Called when the vertical offset is changed.
        /// </summary>
        private void OnVerticalOffsetChanged(int newValue, int oldValue)
        {
            if (m_buffer != null)
            {
                m_buffer.Lock();
                var pixelWidth = m_buffer.PixelWidth;
                var pixelHeight = m_buffer.PixelHeight;
                // Only the size of the change matters for the shift distance; the direction is
                // taken from comparing newValue with oldValue below. The property callback runs
                // only when the value changes, so the delta is at least 1.
                var offsetDelta = Math.Abs(newValue - oldValue);

                using (var bitmap = RenderBitmap.Create(m_buffer.BackBuffer, pixelWidth, pixelHeight))
                {
                    // jumped a completely new window
                    if (offsetDelta >= (pixelHeight / 3))
                    {
                        var sourceRect = new IntegerRect(0, 0, pixelWidth, pixelHeight);

                        if (IsClearBackgroundEnabled)
                        {
                            bitmap.FillRectangle(0, 0, sourceRect.Right, sourceRect.Bottom, ColorArgb.Transparent);
                        }

                        // The Wrap hint is chosen only when the jump exceeds the buffer height.
                        // For example, a delta of 350 rows on 300 gives VerticalOffsetChangedWrap,
                        // and 150 gives VerticalOffsetChanged.
                        RaisePaintEvent(
                            bitmap, sourceRect, offsetDelta > pixelHeight ? RedrawHint.VerticalOffsetChangedWrap : RedrawHint.VerticalOffsetChanged);
                    }
                    // scrolled down
                    else if (newValue > oldValue)
                    {
                        // shift existing pixels
                        var oldPixels = new IntegerRect(0, offsetDelta, pixelWidth, pixelHeight - offsetDelta);
                        var newPixels = new IntegerRect(0, 0, pixelWidth, oldPixels.Height);
                        // Scrolling from 0 to 40 on 300 rows moves rows 40 to 299 up to rows 0 to
                        // 259. The existing content slides up by the delta.
                        bitmap.MoveBits(newPixels.X, newPixels.Y, oldPixels);

                        // fill background
                        if (IsClearBackgroundEnabled)
                        {
                            // Clears the rows left behind at the bottom. In the example that is y
                            // 260 up to 300.
                            bitmap.FillRectangle(0, newPixels.Bottom, newPixels.Right, newPixels.Bottom + offsetDelta, ColorArgb.Transparent);
                        }

                        // newly visible piece
                        var newlyVisible = new IntegerRect(0, newPixels.Bottom - offsetDelta, newPixels.Right, offsetDelta * 3);
                        // The band starts one delta above the cleared strip and is three deltas
                        // tall. In the example it is y 220 with height 120, so it reaches y 340,
                        // past the 300-row bitmap.
                        RaisePaintEvent(bitmap, newlyVisible, RedrawHint.VerticalOffsetChanged);
                    }
                    // scrolled up
                    else
                    {
                        // shift existing pixels
                        var oldPixels = new IntegerRect(0, 0, pixelWidth, pixelHeight - offsetDelta);
                        var newPixels = new IntegerRect(0, offsetDelta, oldPixels.Width, oldPixels.Height);
                        // Scrolling from 40 to 0 on 300 rows moves rows 0 to 259 down to rows 40
                        // to 299, leaving rows 0 to 39 to be redrawn.
                        bitmap.MoveBits(newPixels.TopLeft, oldPixels);

                        // fill background
                        if (IsClearBackgroundEnabled)
                        {
                            bitmap.FillRectangle(0, 0, newPixels.Right, offsetDelta, ColorArgb.Transparent);
                        }

                        // newly visible piece
                        var newlyVisible = new IntegerRect(0, 0, newPixels.Right, offsetDelta * 3);
                        // In the example the band is (0, 0, width, 120), three deltas tall from
                        // the top edge, covering the cleared rows and the two deltas below them.
                        RaisePaintEvent(bitmap, newlyVisible, RedrawHint.VerticalOffsetChanged);
                    }
                }

                // The whole buffer is marked dirty on every path, because moving bits changes
                // every row.
                m_buffer.AddDirtyRect(new Int32Rect(0, 0, pixelWidth, pixelHeight));
                m_buffer.Unlock();
            }
        }

        /// <summary>
        /// Called when the horizontal offset is changed.
        /// </summary>
        private void OnHorizontalOffsetChanged(int newValue, int oldValue)
        {
            if (m_buffer != null)
            {
                m_buffer.Lock();
                var pixelWidth = m_buffer.PixelWidth;
                var pixelHeight = m_buffer.PixelHeight;
                var offsetDelta = Math.Abs(newValue - oldValue);

                using (var bitmap = RenderBitmap.Create(m_buffer.BackBuffer, pixelWidth, pixelHeight))
                {
                    // jumped a completely new window
                    if (offsetDelta >= (pixelWidth / 3))
                    {
                        var sourceRect = new IntegerRect(0, 0, pixelWidth, pixelHeight);

                        if (IsClearBackgroundEnabled)
                        {
                            bitmap.FillRectangle(0, 0, sourceRect.Right, sourceRect.Bottom, ColorArgb.Transparent);
                        }

                        // Wrap is chosen when the delta exceeds the width.
                        RaisePaintEvent(bitmap, sourceRect, offsetDelta > pixelWidth ? RedrawHint.HorizontalOffsetChangedWrap : RedrawHint.HorizontalOffsetChanged);
                    }
                    // scrolled right
                    else if (newValue > oldValue)
                    {
                        // shift existing pixels
                        var oldPixels = new IntegerRect(offsetDelta, 0, pixelWidth - offsetDelta, pixelHeight);
                        var newPixels = new IntegerRect(0, 0, oldPixels.Width, oldPixels.Height);
                        // Scrolling right from 0 to 40 on 300 columns moves columns 40 to 299 left
                        // to columns 0 to 259.
                        bitmap.MoveBits(newPixels.TopLeft, oldPixels);

                        // fill background
                        if (IsClearBackgroundEnabled)
                        {
                            // Clears the columns exposed on the right. In the example that is x
                            // 260 up to 300, using edge coordinates as with the other fills.
                            bitmap.FillRectangle(newPixels.Right, 0, newPixels.Right + offsetDelta, newPixels.Bottom, ColorArgb.Transparent);
                        }

                        // newly visible piece
                        var newlyVisible = new IntegerRect(newPixels.Right - offsetDelta, newPixels.Y, offsetDelta * 3, newPixels.Height);
                        // Mirrors the vertical case. In the example the band starts at x 220 and
                        // is 120 wide, over the full height.
                        RaisePaintEvent(bitmap, newlyVisible, RedrawHint.HorizontalOffsetChanged);
                    }
                    // scrolled left
                    else
                    {
                        // shift existing pixels
                        var oldPixels = new IntegerRect(0, 0, pixelWidth - offsetDelta, pixelHeight);
                        var newPixels = new IntegerRect(offsetDelta, 0, oldPixels.Width, oldPixels.Height);
                        // Scrolling left from 40 to 0 moves columns 0 to 259 right to columns 40
                        // to 299.
                        bitmap.MoveBits(newPixels.TopLeft, oldPixels);

                        // fill background
                        if (IsClearBackgroundEnabled)
                        {
                            // Clears the columns exposed on the left, x 0 up to the delta, over
                            // the full height.
                            bitmap.FillRectangle(0, 0, offsetDelta, newPixels.Bottom, ColorArgb.Transparent);
                        }

                        // newly visible piece
                        var newlyVisible = new IntegerRect(0, newPixels.Y, offsetDelta * 3, newPixels.Height);
                        // The band starts at the left edge and is three deltas wide. In the
                        // example it is (0, 0, 120, height).
                        RaisePaintEvent(bitmap, newlyVisible, RedrawHint.HorizontalOffsetChanged);
                    }
                }

                // The full buffer is marked dirty, since the shift moved every column.
                m_buffer.AddDirtyRect(new Int32Rect(0, 0, pixelWidth, pixelHeight));
                m_buffer.Unlock();
            }
        }

        #endregion

        #region RoutedEventArgs

        /// <summary>
        /// Stores information about a <see cref="BitmapSurface.Paint"/> event.
        /// </summary>
        public class PaintRoutedEventArgs : RoutedEventArgs
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="PaintRoutedEventArgs" /> class.
            /// </summary>
            /// <param name="bitmap">The bitmap to be painted upon.</param>
            /// <param name="hint">The reason the bitmap was painted.</param>
            public PaintRoutedEventArgs(
                RoutedEvent routedEvent, object source, RenderBitmap bitmap, IntegerRect clipRect, RedrawHint hint)
                : base(routedEvent, source)
            {
                // The setters are private, so handlers can read these values but cannot change
                // them for later handlers on the bubble route.
                Bitmap = bitmap;
                ClipRect = clipRect;
                Hint = hint;
            }

            /// <summary>
            /// Gets the object that requires drawing.
            /// </summary>
            /// <value>
            /// The requested bitmap.
            /// </value>
            public RenderBitmap Bitmap
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets the clip region for the redraw operation.
            /// </summary>
            /// <value>The clip rectangle.</value>
            public IntegerRect ClipRect
            {
                // Given in buffer pixel coordinates, which are view coordinates. Use ViewToWorld
                // to find the matching world area.
                get;
                private set;
            }

            /// <summary>
            /// Gets the reason this redraw operation was requested.
            /// </summary>
            /// <value>
            /// The hint regarding the cause for redrawing.
            /// </value>
            public RedrawHint Hint
            {
                // Handlers can use this to tell a full redraw (Manual, SizeChanged, the Wrap
                // hints) from a strip or band request after a resize or scroll.
                get;
                private set;
            }
        }

        /// <summary>
        /// Represents a callback that handles routed events.
        /// </summary>
        public delegate void PaintRoutedEventHandler(object sender, PaintRoutedEventArgs e);

        #endregion
    }
}
