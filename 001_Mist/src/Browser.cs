/*
 * Shows a live off-screen Chromium page as a sprite's display resource on a doodad, sending mouse
 * and keyboard input into it and copying rendered frames back out to a texture. OneTimeInitialize
 * starts CEF through the engine's Browsers component, creates the browser and subscribes to its
 * callbacks. When the browser reports it is initialized, work is queued on the engine's
 * ThreadedEvents delegate queue to size the texture and connect input events. Each new frame is
 * copied out of a bitmap, reordered to RGBA and uploaded on that same queue. Until a page first
 * finishes loading, Texture returns FirstLoadTexture instead of the browser texture.
 */
using CefSharp;
using CefSharp.OffScreen;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Color = Microsoft.Xna.Framework.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Mist
{
    [AutoSerialize]
    [Dependency(typeof(Sprite))]
    [Dependency(typeof(Clickable))]
    [Dependency(typeof(GraphicsArea))]
    public class Browser : DoodadComponent, IDisplay2DResource, IHandle<IDisplay2DResource>
    {
        /// <summary>
        /// Backing field for Url; before Chrome exists it is only stored, and OneTimeInitialize
        /// then passes it to the browser constructor as the first address.
        /// </summary>
        private String UrlInternal = "https://www.google.com/";

        [AutoSerialize]
        [Property]
        public float ScrollSpeed = 100.0f;
        [AutoSerialize]
        [Property]
        public bool AutoInitialize = true;
        /// <summary>
        /// Stays null until OneTimeInitialize finds a Browsers component; every input handler and
        /// ContentBrowser.Initialize dereference it.
        /// </summary>
        public ChromiumWebBrowserWithCursor Chrome;
        public Sprite Sprite;
        public GraphicsArea Area;
        public Engine EngineReference = null;
        /// <summary>
        /// Last cursor mapped by OnCursorChanged; OnEngineUpdate applies it again on each engine
        /// update while the mouse is over the doodad.
        /// </summary>
        Cursor LastCursor;
        /// <summary>
        /// Written by the loading-state callback and read by Texture. It is only ever set to true,
        /// so later navigations keep showing the browser texture rather than the first-load
        /// texture.
        /// </summary>
        volatile bool CompletedFirstLoad = false;
        [AutoSerialize]
        [Property]
        public IHandle<Texture2DResource> FirstLoadTexture;
        [AutoSerialize]
        [Property]
        public Color BackgroundColor;
        /// <summary>
        /// Created by UpdateSize once the browser is initialized and recreated on every area
        /// change; null before that, so OnScreenshot and the input handlers must not run earlier.
        /// </summary>
        private Texture2D BrowserTexture;

        [AutoSerialize]
        [Property]
        public String Url
        {
            get
            {
                return UrlInternal;
            }
            set
            {
                UrlInternal = value;
                if (Chrome != null)
                    Chrome.Load(value);
            }
        }

        /// <summary>
        /// Makes the browser viewport and the upload texture the same pixel size. OnScreenshot
        /// drops any frame whose byte count does not match the texture, so both sizes must change
        /// together. Dimensions are clamped to at least 1; for example, an area of 0 x 300 gives a
        /// 1 x 300 browser and texture.
        /// </summary>
        void UpdateSize()
        {
            IntVec2 size = Area.Dimensions.ToIntVec2();
            if (size.X <= 0)
                size.X = 1;
            if (size.Y <= 0)
                size.Y = 1;

            Chrome.Size = new System.Drawing.Size(size.X, size.Y);
            // The old texture is disposed before it is replaced, so only one browser-sized texture
            // is held at a time.
            if (BrowserTexture != null)
                BrowserTexture.Dispose();
            var graphicsDevice = Engine.Get<Graphics>().Device;
            BrowserTexture = new Texture2D(graphicsDevice, size.X, size.Y, false, SurfaceFormat.Color);
        }

        public Vector2 Dimensions
        {
            get
            {
                // Derived from Texture, so before the first load finishes this reports the size of
                // the first-load texture.
                return Texture.GetDimensions();
            }
        }

        public Texture2D Texture
        {
            get
            {
                // Precondition: FirstLoadTexture must be assigned and resolvable until a page has
                // finished loading, because it is dereferenced with no null check.
                if (CompletedFirstLoad)
                    return BrowserTexture;
                else
                    return FirstLoadTexture.Value.Texture;
            }
        }

        public float TotalTime
        {
            get
            {
                // Constant value; Advance is empty, so display state never steps and the page is
                // shown as a single frame.
                return 1.0f;
            }
        }

        public IDisplay2DResource Value
        {
            get
            {
                // The browser is its own handle, which lets OnScreenshot assign it directly to
                // Sprite.Source.
                return this;
            }
        }

        public void Advance(ref Display2DState state, List<DisplayEvent> eventsOut)
        {
        }

        public Vector2? GetAttachmentPoint(ref Display2DState state, Color searchColor)
        {
            return null;
        }

        public Rectangle GetSourceRect(ref Display2DState state)
        {
            // Always the whole current texture, so it follows the switch from the first-load
            // texture to the browser texture.
            return new Rectangle(0, 0, Texture.Width, Texture.Height);
        }

        public override void Initialize()
        {
            base.Initialize();
            // With AutoInitialize off, a caller must invoke OneTimeInitialize itself before
            // anything reads Chrome.
            if (AutoInitialize)
                OneTimeInitialize();
        }

        public void OneTimeInitialize()
        {
            // EngineReference doubles as the run-once guard. It is set before the Browsers lookup,
            // so if that component is missing, this call and every later call return without
            // creating a browser.
            if (EngineReference != null)
                return;
            EngineReference = Engine;

            Browsers browsers = EngineReference.Get<Browsers>();
            if (browsers == null)
                return;

            // One time initialize CEF for this engine
            browsers.OneTimeInitialize();

            // Cached for UpdateSize and OnScreenshot, which run later on the queued delegates.
            Sprite = Owner.Get<Sprite>();
            Area = Owner.Get<GraphicsArea>();

            BrowserSettings settings = new BrowserSettings();
            // Frame rate requested from CEF for off-screen rendering, which paces how often new
            // frames arrive at OnScreenshot.
            settings.WindowlessFrameRate = 60;
            settings.BackgroundColor = BackgroundColor.PackedValue;
            var requestContext = new RequestContext(new RequestContextSettings()
            {
                // This would cache scripts, et al. within this directory
                CachePath = "cache",
            });
            Chrome = new ChromiumWebBrowserWithCursor(UrlInternal, settings, requestContext);

            // Handlers are attached after construction, so only events raised from this point on
            // reach the component.
            Chrome.NewScreenshot += OnScreenshot;
            Chrome.BrowserInitialized += OnBrowserInitialized;
            Chrome.CursorChanged += OnCursorChanged;
            Chrome.LoadingStateChanged += OnLoadingStateChanged;
        }

        private void OnLoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            // Any load that finishes, not just the first, sets the flag.
            if(e.IsLoading == false)
            {
                CompletedFirstLoad = true;
            }
        }

        /// <summary>
        /// Translates CEF cursor kinds into Mist cursors. Panning cursors map to the resize arrow
        /// on the same axis; for example, NorthPanning becomes SizeNS and MiddlePanning becomes
        /// SizeAll. Kinds that are not listed fall back to Arrow. The result is also stored for
        /// OnEngineUpdate.
        /// </summary>
        private void OnCursorChanged(object sender, CefCursorType e)
        {
            Cursor cursor = Cursor.Arrow;

            // Convert the cursor type to the structure we support for Mist
            switch (e)
            {
                case CefCursorType.Cross:
                    cursor = Cursor.Cross;
                    break;
                case CefCursorType.Hand:
                    cursor = Cursor.Hand;
                    break;
                case CefCursorType.IBeam:
                    cursor = Cursor.IBeam;
                    break;
                case CefCursorType.Wait:
                    cursor = Cursor.Wait;
                    break;
                case CefCursorType.Help:
                    cursor = Cursor.Help;
                    break;
                case CefCursorType.EastResize:
                case CefCursorType.WestResize:
                case CefCursorType.EastWestResize:
                case CefCursorType.ColumnResize:
                    cursor = Cursor.SizeWE;
                    break;
                case CefCursorType.NorthResize:
                case CefCursorType.SouthResize:
                case CefCursorType.NorthSouthResize:
                case CefCursorType.RowResize:
                    cursor = Cursor.SizeNS;
                    break;
                case CefCursorType.NortheastResize:
                case CefCursorType.SouthwestResize:
                case CefCursorType.NortheastSouthwestResize:
                    cursor = Cursor.SizeNESW;
                    break;
                case CefCursorType.NorthwestResize:
                case CefCursorType.SoutheastResize:
                case CefCursorType.NorthwestSoutheastResize:
                    cursor = Cursor.SizeNWSE;
                    break;
                case CefCursorType.MiddlePanning:
                    cursor = Cursor.SizeAll;
                    break;
                case CefCursorType.NorthPanning:
                case CefCursorType.SouthPanning:
                    cursor = Cursor.SizeNS;
                    break;
                case CefCursorType.EastPanning:
                case CefCursorType.WestPanning:
                    cursor = Cursor.SizeWE;
                    break;
                case CefCursorType.NortheastPanning:
                case CefCursorType.SouthwestPanning:
                    cursor = Cursor.SizeNESW;
                    break;
                case CefCursorType.NorthwestPanning:
                case CefCursorType.SoutheastPanning:
                    cursor = Cursor.SizeNWSE;
                    break;
                case CefCursorType.Move:
                    cursor = Cursor.SizeAll;
                    break;
                case CefCursorType.NoDrop:
                case CefCursorType.NotAllowed:
                    cursor = Cursor.No;
                    break;

                default:
                    cursor = Cursor.Arrow;
                    break;
            }
            LastCursor = cursor;
            MouseCursor.Set(cursor);
        }

        private void OnBrowserInitialized(object sender, EventArgs e)
        {
            // IsAlive is checked before queueing and again inside the delegate, because the
            // component can be destroyed between the two.
            if (IsAlive)
            {
                // Only run this after this method is called
                EngineReference.ThreadedEvents.QueueThreadedDelegate(() =>
                {
                    if (IsAlive)
                    {
                        // Get the actual size of the area
                        UpdateSize();

                        // Every area change re-runs UpdateSize, which keeps the viewport, the
                        // texture and the screenshot size check in agreement.
                        ConnectToSelf(GraphicsArea.Events.AreaChanged, OnAreaChanged);

                        // I believe these events should be posted into the GPU thread
                        // If not, then we will be in scenarios where we could be interacting
                        // with the BrowserTexture object outside of the GPU thread, this could
                        // be very bad
                        ConnectToSelf(Clickable.Events.MouseHover, OnMouseHover);
                        ConnectToSelf(Clickable.Events.MouseExit, OnMouseExit);
                        ConnectToSelf(Clickable.Events.MouseTriggered, OnMouseTriggered);
                        ConnectToSelf(Clickable.Events.MouseReleased, OnMouseReleased);
                        ConnectToSelf(Clickable.Events.MouseScrolled, OnMouseScrolled);

                        // We want to connect to these events without interfering with clickable, meaning
                        // The object might not have the mouse cursor above it
                        ConnectTo(Engine, InputKeyboard.Events.KeyTyped, OnKeyTyped);
                        ConnectTo(Engine, InputKeyboard.Events.RawKeyTriggered, OnKeyTriggered);
                        ConnectTo(Engine, InputKeyboard.Events.RawKeyReleased, OnKeyReleased);

                        // CEF is bugged where it continously sets this mouse cursor even when we're not 
                        // hovering over it. For now we'll just have to always set the mouse, even when it's not in focus
                        ConnectTo(Engine, Mist.Engine.Events.Update, OnEngineUpdate);
                    }
                });
            }
        }

        private void OnEngineUpdate(EngineUpdateEvent e)
        {
            // Tell mouse to update its representation
            // Note: Only updates when cef tells it to update
            if (Owner.Get<Clickable>().IsMouseOver == true)
            {
                MouseCursor.Set(LastCursor);
            }
        }

        private void OnAreaChanged(GraphicsAreaEvent e)
        {
            UpdateSize();
        }

        public override void Destroy()
        {
            // base.Destroy clears IsAlive first, so delegates that are still queued skip their
            // work once the browser and texture have been disposed here.
            base.Destroy();
            if (Chrome != null)
                Chrome.Dispose();

            if (BrowserTexture != null)
                BrowserTexture.Dispose();
        }

        /// <summary>
        /// Maps a hit point inside the sprite's bounding box to browser pixels, with Y flipped. For
        /// example, a hit at (150, 25) in a box from (100, 0) to (300, 100) gives fractions 0.25
        /// and 0.25. Y becomes 0.75 after the flip, so an 800 x 600 browser receives (200, 450).
        /// </summary>
        IntVec2 GetMousePosition(ViewportMouseEvent e)
        {
            // Map [min, max] down to [0, 1]
            float valX = e.HitPosition.X;
            float minX = e.Aabb.Min.X;
            float maxX = e.Aabb.Max.X;

            float valY = e.HitPosition.Y;
            float minY = e.Aabb.Min.Y;
            float maxY = e.Aabb.Max.Y;

            float dstX = (valX - minX) / (maxX - minX);
            float dstY = (valY - minY) / (maxY - minY);

            // In the sprite the bottom is 1, the top is 0
            dstY = 1 - dstY;

            // Convert to browser space
            System.Drawing.Size chromeSize = Chrome.Size;
            // The cast truncates, so a hit on the far edge maps to exactly Width or Height.
            int x = (int)(chromeSize.Width * dstX);
            int y = (int)(chromeSize.Height * dstY);

            return new IntVec2(x, y);
        }

        /// <summary>
        /// Builds CEF modifier flags from keyboard and mouse state read at call time, not from the
        /// state stored in the event. The left and right Shift, Control and Alt keys count alike,
        /// and the arrow keys set IsLeft and IsRight.
        /// </summary>
        CefEventFlags GetModifiers()
        {
            KeyboardState state = Engine.Get<InputKeyboard>().State;
            MouseState mouseState = Engine.Get<InputMouse>().State;
            CefEventFlags ret = CefEventFlags.None;
            if (state.IsKeyDown(Keys.LeftShift) || state.IsKeyDown(Keys.RightShift))
                ret |= CefEventFlags.ShiftDown;

            if (state.IsKeyDown(Keys.LeftControl) || state.IsKeyDown(Keys.RightControl))
                ret |= CefEventFlags.ControlDown;

            if (state.IsKeyDown(Keys.LeftAlt) || state.IsKeyDown(Keys.RightAlt))
                ret |= CefEventFlags.AltDown;

            if (mouseState.LeftButton == ButtonState.Pressed)
                ret |= CefEventFlags.LeftMouseButton;

            if (mouseState.MiddleButton == ButtonState.Pressed)
                ret |= CefEventFlags.MiddleMouseButton;

            if (mouseState.RightButton == ButtonState.Pressed)
                ret |= CefEventFlags.RightMouseButton;

            if (state.IsKeyDown(Keys.Left))
                ret |= CefEventFlags.IsLeft;

            if (state.IsKeyDown(Keys.Right))
                ret |= CefEventFlags.IsRight;

            return ret;
        }

        static MouseButtonType GetButton(ViewportMouseEvent e)
        {
            // Buttons that are not mapped are sent as Left.
            switch (e.Button)
            {
                case MouseButton.Left:
                    return MouseButtonType.Left;
                case MouseButton.Middle:
                    return MouseButtonType.Middle;
                case MouseButton.Right:
                    return MouseButtonType.Right;
                default:
                    return MouseButtonType.Left;
            }
        }

        void OnMouseHover(ViewportMouseEvent e)
        {
            IntVec2 pos = GetMousePosition(e);
            Chrome.GetBrowser().GetHost().SendMouseMoveEvent(pos.X, pos.Y, false, GetModifiers());
        }

        void OnMouseExit(ViewportMouseEvent e)
        {
            IntVec2 pos = GetMousePosition(e);
            // Same move message as a hover, but with the mouse-leave flag set so the page sees the
            // pointer leave.
            Chrome.GetBrowser().GetHost().SendMouseMoveEvent(pos.X, pos.Y, true, GetModifiers());
        }

        void OnMouseTriggered(ViewportMouseEvent e)
        {
            // Back navigation button
            if (e.Button == MouseButton.Back)
            {
                if (Chrome.CanGoBack)
                    Chrome.Back();
                return;
            }

            // Forward navigation button
            if (e.Button == MouseButton.Forward)
            {
                if (Chrome.CanGoForward)
                    Chrome.Forward();
                return;
            }

            IntVec2 pos = GetMousePosition(e);
            // Press half of a click, sent with a click count of 1 at the mapped position.
            Chrome.GetBrowser().GetHost().SendMouseClickEvent(pos.X, pos.Y, GetButton(e), false, 1, GetModifiers());
        }

        void OnMouseReleased(ViewportMouseEvent e)
        {
            IntVec2 pos = GetMousePosition(e);
            Chrome.GetBrowser().GetHost().SendMouseClickEvent(pos.X, pos.Y, GetButton(e), true, 1, GetModifiers());
        }

        void OnMouseScrolled(ViewportMouseEvent e)
        {
            IntVec2 pos = GetMousePosition(e);
            // Only vertical scrolling is sent. A wheel delta of 1 with the default ScrollSpeed of
            // 100 sends 100, and the horizontal delta is always 0.
            Chrome.GetBrowser().GetHost().SendMouseWheelEvent(pos.X, pos.Y, 0, (int)(e.ScrollWheelDelta * ScrollSpeed), GetModifiers());
        }

        void OnKeyTyped(KeyTypedEvent e)
        {
            // A typed character is sent as a Char event, using the character value as both the
            // native and the Windows key code.
            Chrome.GetBrowser().GetHost().SendKeyEvent(new KeyEvent()
            {
                Type = KeyEventType.Char,
                Modifiers = GetModifiers(),
                NativeKeyCode = e.Character,
                WindowsKeyCode = e.Character,
            });
        }

        void OnKeyTriggered(RawKeyboardEvent e)
        {
            // Raw key presses send the engine's key value, cast to an integer, as both key codes.
            Chrome.GetBrowser().GetHost().SendKeyEvent(new KeyEvent()
            {
                Type = KeyEventType.KeyDown,
                Modifiers = GetModifiers(),
                NativeKeyCode = (Int32)e.Key,
                WindowsKeyCode = (Int32)e.Key,
            });
        }

        void OnKeyReleased(RawKeyboardEvent e)
        {
            Chrome.GetBrowser().GetHost().SendKeyEvent(new KeyEvent()
            {
                Type = KeyEventType.KeyUp,
                Modifiers = GetModifiers(),
                NativeKeyCode = (Int32)e.Key,
                WindowsKeyCode = (Int32)e.Key,
            });
        }

        /// <summary>
        /// Copies each new frame into a managed byte array while the bitmap is locked, so the
        /// queued upload never touches the bitmap that the using block disposes. Frames whose size
        /// differs from the texture are dropped; for example, a stale 800 x 600 frame (1,920,000
        /// bytes) arriving after a resize to 640 x 480 is ignored.
        /// </summary>
        void OnScreenshot(object sender, EventArgs e)
        {
            // The size of the image produced is generally equivalent to the window size
            using (Bitmap bitmap = Chrome.ScreenshotOrNull(PopupBlending.Popup))
            {
                if (bitmap != null)
                {
                    BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
                        ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                    int bytes = data.Stride * data.Height;
                    var values = new byte[bytes];
                    Marshal.Copy(data.Scan0, values, 0, bytes);
                    bitmap.UnlockBits(data);

                    // Convert GDI BGRA to Pixel Format with bytes in the proper order (RGBA)
                    for (int i = 0; i < bytes; i += 4)
                    {
                        byte temp = values[i];
                        values[i] = values[i + 2];
                        values[i + 2] = temp;
                    }

                    if (IsAlive)
                    {
                        EngineReference.ThreadedEvents.QueueThreadedDelegate(() =>
                        {
                            if (IsAlive)
                            {
                                const int pixelSize = 4;
                                int expectedSize = BrowserTexture.Width * BrowserTexture.Height * pixelSize;
                                if (values.Length == expectedSize)
                                {
                                    BrowserTexture.SetData(values);
                                    // The sprite is pointed at this browser only after a frame has
                                    // actually been uploaded.
                                    Sprite.Source = this;
                                }
                            }
                        });
                    }
                }
            }
        }
    }
}
