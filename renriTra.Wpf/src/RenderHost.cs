/*
 * Lets outside code draw this element. Each time WPF renders it, OnRender raises a bubbling Render
 * routed event that carries the render pass's DrawingContext, and handlers draw into that context.
 */
using System.Windows;
using System.Windows.Media;


namespace renriTra.Wpf
{
    public class RenderHost : FrameworkElement
    {
        public static readonly RoutedEvent RenderEvent =
          EventManager.RegisterRoutedEvent("Render",
            RoutingStrategy.Bubble, typeof(RenderRoutedEventHandler), typeof(RenderHost));

        public delegate void RenderRoutedEventHandler(object sender,
          RenderRoutedEventArgs e);

        public class RenderRoutedEventArgs : RoutedEventArgs
        {
            public RenderRoutedEventArgs(RoutedEvent routedEvent, object source, DrawingContext dc)
              : base(routedEvent, source)
            {
              DrawingContext = dc;
            }

            public DrawingContext DrawingContext { get; private set; }
        }

        public event RenderRoutedEventHandler Render
        {
            add { AddHandler(RenderEvent, value); }
            remove { RemoveHandler(RenderEvent, value); }
        }

        private void RaiseRenderEvent(DrawingContext dc)
        {
            RenderRoutedEventArgs renderRoutedEventArgs = 
              new RenderRoutedEventArgs(RenderEvent, this, dc);

            RaiseEvent(renderRoutedEventArgs);
        }

        /// <summary>
        /// Handlers must draw during this call, because the context belongs to the current render
        /// pass. With bubble routing, ancestors that subscribe through AddHandler can also draw
        /// here.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            RaiseRenderEvent(drawingContext);
        }
    }
}
