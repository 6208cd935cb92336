/*
 * Shows a swipe control: a draggable image plus two arrow images that alternate every 250 ms, with
 * horizontal drag positions reported to a registered listener. Each constructor runs CreateView,
 * which inflates the layout, registers this class for touches on the image, reads the screen width
 * and density, and starts the blink timer. The timer stops when the view is detached from the
 * window and starts again when it is attached. During a drag, OnTouch passes the raw screen x to
 * the listener only inside a band 100 dp from the left edge and 100 dp plus the image width from
 * the right edge.
 */
namespace WelriVo
{
    using Android.Content;
    using Android.OS;
    using Android.Runtime;
    using Android.Util;
    using Android.Views;
    using Android.Widget;
    using WelriVo.Model;
    using System;

    public class ImageTouchSlider : RelativeLayout, View.IOnTouchListener
    {
        public interface OnImageSliderChangedListener
        {
            void OnChanged(float xPosition, ImageTouchSlider slider);
        }

        private Context context;
        private ImageView image;
        private int screenWidthInPixel;
        private int screenWidthInDp;
        private float density;
        /// <summary>
        /// Margin in dp; OnTouch multiplies it by density to get the pixel margin.
        /// </summary>
        private int paddingInDp = 100;
        private int lengthOfSlider;
        private System.Timers.Timer swipeTimer;
        private OnImageSliderChangedListener onImageSliderChangedListener;

        public ImageTouchSlider(Context context) : base(context)
        {
            this.context = context;
            this.CreateView();
        }

        public ImageTouchSlider(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.context = context;
            this.CreateView();
        }

        public ImageTouchSlider(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            this.context = context;
            this.CreateView();
        }

        public void CreateView()
        {
            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            View view = inflater.Inflate(Resource.Layout.imagetouch_slider_accept, this, true);
            image = view.FindViewById<ImageView>(Resource.Id.swipe);
            image.SetOnTouchListener(this);

            IWindowManager wm = context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            Display display = wm.DefaultDisplay;
            DisplayMetrics outMetrics = new DisplayMetrics();
            display.GetMetrics(outMetrics);
            density = this.Resources.DisplayMetrics.Density;// convert pixel device to back device pixel
            screenWidthInPixel = outMetrics.WidthPixels;// width of screen in pixel
            // Example: 1080 px at density 2.0 gives 540 dp, and lengthOfSlider becomes 540 − 200 =
            // 340 dp.
            screenWidthInDp = (int)(screenWidthInPixel / density);
            lengthOfSlider = screenWidthInDp - (paddingInDp * 2);

            ImageView swipeArrows = view.FindViewById<ImageView>(Resource.Id.swipe_arrows);
            ImageView swipeArrowsDark = view.FindViewById<ImageView>(Resource.Id.swipe_arrows_dark);

            // The timer lambda captures this counter, so it keeps its value between ticks. Odd
            // ticks show the dark arrows and even ticks the light ones.
            int blinkCounter = 0;

            swipeTimer = new System.Timers.Timer();
            swipeTimer.Interval = 250;
            swipeTimer.Enabled = true;
            // The timer ticks on a pool thread; the views are changed on the main thread.
            swipeTimer.Elapsed += (sender, e) => Post(() =>
            {
                if (blinkCounter % 2 == 1)
                {
                    swipeArrows.Visibility = ViewStates.Invisible;
                    swipeArrowsDark.Visibility = ViewStates.Visible;
                }
                else
                {
                    swipeArrows.Visibility = ViewStates.Visible;
                    swipeArrowsDark.Visibility = ViewStates.Invisible;
                }

                blinkCounter++;
            });
            swipeTimer.Start();
        }

        // The arrows blink only while the slider is shown in a window.
        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            swipeTimer.Start();
        }

        protected override void OnDetachedFromWindow()
        {
            swipeTimer.Stop();
            base.OnDetachedFromWindow();
        }

        //swipe local left/right
        bool View.IOnTouchListener.OnTouch(View v, MotionEvent e)
        {
            if (v != null && e != null)
            {
                int sliderWidth = v.Width;
                float xPosition = e.RawX;

                // Down and Up are consumed without any action. Returning true for Down is what
                // makes the platform deliver the following Move events to this listener.
                switch (e.Action)
                {
                    case MotionEventActions.Down:

                        break;

                    case MotionEventActions.Up:

                        break;

                    case MotionEventActions.Move:

                        // RawX is a screen coordinate, not one relative to the view. Example: a
                        // 1080 px screen at density 2.0 with a 120 px image reports only positions
                        // strictly between 200 and 760.
                        if (xPosition < (screenWidthInPixel - sliderWidth - (paddingInDp * density)) && xPosition > (paddingInDp * density))
                        {
                            // The listener is called without a null check, so
                            // SetOnImageSliderChangedListener must run before the first drag.
                            onImageSliderChangedListener.OnChanged(xPosition, this);
                        }

                        break;
                }

                return true;
            }

            return false;
        }

        public void SetOnImageSliderChangedListener(OnImageSliderChangedListener listener)
        {
            onImageSliderChangedListener = listener;
        }
    }
}
