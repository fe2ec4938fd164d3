/*
 * A WPF Grid whose Image shows frames drawn on a background thread. Init sets the scene and starts
 * the render loop. Scene invalidation, size changes and Deinit all signal one AutoResetEvent that
 * wakes the loop. Each pass waits until the control is loaded and reads the viewport size under a
 * lock. It calls Resize when the size changed, then collects and draws the scene's renderables
 * under the scene's read lock. Finally it hands the frame to the UI thread to push the buffer and
 * update timing statistics. Subclasses supply buffer handling through PushBuffer, Resize and
 * CleanUp.
 */
using Callania.Rendering.Wpf.Base.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Callania.Rendering.Wpf.Base
{
    public abstract class RenderSurface2DBase : Grid, IRenderSurface2D
    {
        public static readonly DependencyProperty RenderInfoProperty = DependencyProperty.Register(
            "RenderInfo", typeof(RenderSurface2DRenderInfo), typeof(RenderSurface2DBase), new PropertyMetadata(default(RenderSurface2DRenderInfo)));

        public RenderSurface2DRenderInfo RenderInfo
        {
            get => (RenderSurface2DRenderInfo) GetValue(RenderInfoProperty);
            private set => SetValue(RenderInfoProperty, value);
        }

        private readonly Stopwatch _sw = Stopwatch.StartNew();
        private int _frameCount;
        private bool _hasRenderInfo;

        /// <summary>
        /// Counts every shown frame but publishes statistics at most about once a second; the first
        /// frame always publishes. Example: 45 frames over 1500 ms give 45 * 1000 / 1500 = 30 fps.
        /// The stopwatch is then restarted, so later frame timestamps count from that restart.
        /// </summary>
        private void CountFrame(RenderSurface2DRenderInfo renderInfo)
        {
            _frameCount++;
            if (_hasRenderInfo && _sw.ElapsedMilliseconds <= 1000)
                return;

            renderInfo.FrameTotalTimeMs = _sw.Elapsed.TotalMilliseconds - renderInfo.FrameBeginTimeMs;
            renderInfo.FramesPerSecond =
                _frameCount * 1000d / _sw.ElapsedMilliseconds;

            _sw.Restart();
            _frameCount = 0;
            _hasRenderInfo = true;

            Dispatcher.BeginInvoke(() => RenderInfo = renderInfo);
        }

        public static readonly DependencyProperty AutoRenderOnRenderSizeChangedProperty = DependencyProperty.Register(
            "AutoRenderOnRenderSizeChanged", typeof(bool), typeof(RenderSurface2DBase), new PropertyMetadata(true));

        /// <summary>
        /// Indicates whether the Grid should automatically render when the size changed.
        /// </summary>
        public bool AutoRenderOnRenderSizeChanged
        {
            get => (bool) GetValue(AutoRenderOnRenderSizeChangedProperty);
            set => SetValue(AutoRenderOnRenderSizeChangedProperty, value);
        }

        private IScene2D _scene;
        private bool _cancelRequested;
        private Size _viewportSize;
        private Size _lastViewportSizeRenderedAt;

        public IScene2D Scene
        {
            get => _scene;
            set
            {
                if (value == _scene)
                    return;
                // When the scene is swapped, the old scene's handler is removed and its collected
                // renderables are dropped, so stale objects are not kept.
                if (_scene != null)
                {
                    _scene.Invalidated -= OnSceneInvalidated;
                    CollectedRenderables = null;
                }

                _scene = value;
                if (_scene == null)
                    return;

                _scene.Invalidated += OnSceneInvalidated;
                // A newly set scene requests a render at once, so it shows without waiting for its
                // own first invalidation.
                OnSceneInvalidated(_scene, EventArgs.Empty);
            }
        }

        private void OnSceneInvalidated(object? sender, EventArgs e)
        {
            // Only the current scene may request a frame.
            if (sender != _scene)
                return;

            // An AutoResetEvent merges requests: several Set calls made before the loop waits
            // again release it just once.
            _waitForRenderRequest.Set();
        }

        public IList<IRenderable2D> CollectedRenderables { get; private set; }

        protected IRenderer2D Renderer;

        public FrameworkElement Init(IScene2D scene)
        {
            _cancelRequested = false;
            Scene = scene;
            // LongRunning asks for a dedicated thread, because the loop blocks on the event
            // between frames.
            Task.Factory.StartNew(RenderLoop, TaskCreationOptions.LongRunning);
            return this;
        }

        public void Deinit()
        {
            // Setting the event wakes a waiting loop, so it sees the flag, leaves, and releases
            // the renderer.
            _cancelRequested = true;
            _waitForRenderRequest.Set();
        }

        private readonly AutoResetEvent _waitForRenderRequest = new AutoResetEvent(false);
        private bool _loaded = false;

        private void RenderLoop()
        {
            // The try block is the loop body. A failing frame is traced and the loop waits for the
            // next request instead of ending; only cancellation exits.
            while (!_cancelRequested)
            try
            {
                // wait for next render request
                _waitForRenderRequest.WaitOne();

                // wait until we are loaded
                while (!_loaded && !_cancelRequested)
                    Thread.Sleep(TimeSpan.FromMilliseconds(1));

                // cancel?
                if (_cancelRequested)
                    break;

                // The scene is read once into a local, so a swap made on another thread cannot
                // change it partway through the frame.
                var scene = _scene;
                if (scene == null)
                    continue;

                Size viewport;
                // The size is written on the UI thread in OnRenderSizeChanged, so it is read under
                // the same lock.
                lock (_sizeLock)
                    viewport = _viewportSize;

                var renderInfo = new RenderSurface2DRenderInfo(viewport, _sw.Elapsed.TotalMilliseconds);

                // check if size changed and trigger reinitialization of renderer if neccessary.
                if (viewport != _lastViewportSizeRenderedAt)
                {
                    // Resize runs only when the viewport differs from the last rendered size. Its
                    // cost is recorded in FrameResizeTimeMs.
                    var resizeStart = _sw.Elapsed.TotalMilliseconds;
                    Resize(viewport);
                    renderInfo.FrameResizeTimeMs = _sw.Elapsed.TotalMilliseconds - resizeStart;
                    _lastViewportSizeRenderedAt = viewport;
                }

                // Frames are dropped until a subclass has assigned Renderer.
                if (Renderer == null)
                    continue;

                // The read lock keeps scene writers out for the whole collect-and-draw step.
                scene.ReadWriteLock.EnterReadLock();
                try
                {
                    // Each frame gets a fresh usage object, so any counts the renderer records
                    // cover this frame only.
                    Renderer.UsageInfo = renderInfo.FrameRenderer2DUsage;

                    Renderer.BeginFrame();

                    var collectStart = _sw.Elapsed.TotalMilliseconds;
                    var collectedRenderables = CollectedRenderables = scene.Collect(new SceneRenderContext2D(viewport, Renderer));
                    renderInfo.FrameCollectTimeMs = _sw.Elapsed.TotalMilliseconds - collectStart;

                    var renderStart = _sw.Elapsed.TotalMilliseconds;
                    // A null setting leaves the renderer's antialiasing or background untouched. A
                    // null collection draws nothing, but EndFrame still runs.
                    if (scene.AntialiasingEnabled is bool aa)
                        Renderer.AntialiasingEnabled = aa;
                    if (scene.ClearColor is {} clearColor)
                        Renderer.Clear(clearColor);
                    if (collectedRenderables != null)
                        for (int i = 0, l = collectedRenderables.Count; i < l; i++)
                            collectedRenderables[i].Render2D(Renderer);
                    Renderer.EndFrame();
                    renderInfo.FrameRenderTimeMs = _sw.Elapsed.TotalMilliseconds - renderStart;
                }
                finally
                {
                    scene.ReadWriteLock.ExitReadLock();
                }

                // Invoke blocks the render thread until the UI thread has pushed the buffer. The
                // next frame therefore cannot start drawing while this one is being shown.
                Dispatcher.Invoke(DispatcherPriority.Render, () => ShowFrame(renderInfo));
            }
            catch (Exception e)
            {
                Trace.TraceError($"{nameof(RenderSurface2DBase)}: frame failed: {e}");
            }

            // Reached only after cancellation. The renderer is disposed, the scene detached and
            // the image cleared on the UI thread before CleanUp runs.
            Renderer?.Dispose();
            Renderer = null;

            Scene = null;

            Dispatcher.Invoke(DispatcherPriority.Send, () => Image.Source = null);

            // Allows implementations to release their render resources.
            CleanUp();
        }

        private void ShowFrame(RenderSurface2DRenderInfo renderInfo)
        {
            var pushBufferStart = _sw.Elapsed.TotalMilliseconds;
            PushBuffer();
            renderInfo.FramePushBufferTimeMs = _sw.Elapsed.TotalMilliseconds - pushBufferStart;
            CountFrame(renderInfo);
        }

        /// <summary>
        /// Stretch.Fill scales whatever buffer a subclass provides to the control's full size.
        /// </summary>
        protected readonly Image Image = new Image() { Stretch = Stretch.Fill };

        protected abstract void PushBuffer();
        protected abstract void Resize(Size newSize);
        protected abstract void CleanUp();

        private readonly object _sizeLock = new object();

        protected RenderSurface2DBase()
        {
            Children.Add(Image);
            // The render loop polls the flag set here and does not draw before the control is
            // loaded.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e) => _loaded = true;

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // The new size is always stored. Only the automatic render request is optional, so any
            // later request still renders at the new size.
            lock (_sizeLock)
                _viewportSize = sizeInfo.NewSize;

            if (!AutoRenderOnRenderSizeChanged)
                return;

            _waitForRenderRequest.Set();
        }
    }
}
