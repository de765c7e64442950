/*
 * Turns taps and swipes on a stack layout into events. A tap first closes any visible popup menu
 * and only otherwise raises OnTap; left and right swipe recognizers are added only on platforms
 * other than iOS, Windows and WinPhone. Every movement goes through DoDelayedMovement, which maps
 * a code to GoUp, GoDown, GoLeft or GoRight after a short delay.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GarveVia.Layout
{
    public class SwipeableStackLayout : StackLayout
    {
        /// <summary>
        /// Pan offsets tracked by OnPanUpdated; zero means not yet recorded.
        /// </summary>
        private double startX;
        private double endX;
        private double startY;
        private double endY;

        public event EventHandler GoRight;
        public event EventHandler GoLeft;
        public event EventHandler GoUp;
        public event EventHandler GoDown;
        public event EventHandler OnTap;

        public SwipeableStackLayout()
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s1, e1) =>
            {
                OnClickOrTap(s1, e1);
            };
            this.GestureRecognizers.Add(tapGestureRecognizer);

            if (Device.OS != TargetPlatform.iOS && Device.OS != TargetPlatform.Windows && Device.OS != TargetPlatform.WinPhone)
            {
                // A leftward swipe maps to code 1 and so raises GoRight; a rightward swipe raises
                // GoLeft.
                var left = new SwipeGestureRecognizer() { Direction = SwipeDirection.Left };
                left.Swiped += (object s, SwipedEventArgs e) =>
                {
                    DoDelayedMovement(1);
                };
                this.GestureRecognizers.Add(left);

                var right = new SwipeGestureRecognizer() { Direction = SwipeDirection.Right };
                right.Swiped += (object s, SwipedEventArgs e) =>
                {
                    DoDelayedMovement(-1);
                };
                this.GestureRecognizers.Add(right);
            }
        }

        /// <summary>
        /// While the popup is visible a tap only hides it and raises no OnTap; OnTap gets a null
        /// sender.
        /// </summary>
        protected void OnClickOrTap(object sender, EventArgs e)
        {
            // if the menu popup is showing we just want to hide it
            if (AppHelper.MenuPopUp.IsVisible)
            {
                AppHelper.MenuPopUp.Hide();
                return;
            }

            // Otherwise - lets just hanld a normal tap
            OnTap?.Invoke(null, new EventArgs());
        }

        /// <summary>
        /// Records the first non-zero TotalX and TotalY as the start and later ones as the end,
        /// then on completion passes them to CheckForSwipe and resets them before dispatching; a
        /// first reading of exactly 0 stays unrecorded.
        /// </summary>
        protected void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (e.StatusType == GestureStatus.Started)
            {
                startX = endX = startY = endY = 0;
            }
            else if (e.StatusType == GestureStatus.Running)
            {
                if (startX == 0)
                    startX = e.TotalX;
                else
                    endX = e.TotalX;

                if (startY == 0)
                    startY = e.TotalY;
                else
                    endY = e.TotalY;
            }
            else if (e.StatusType == GestureStatus.Completed)
            {
                int swipeMovement = AppHelper.CheckForSwipe(startX, endX, startY, endY);
                startX = endX = startY = endY = 0;
                DoDelayedMovement(swipeMovement);
            }
        }

        public async Task DoDelayedMovement(int swipeMovement)
        {
            // Handlers run after this await rather than inside the gesture callback; codes other
            // than -2, 2, -1 and 1 raise nothing.
            await Task.Delay(10);
            if (swipeMovement == -2)
                GoUp?.Invoke(null, new EventArgs());
            else if (swipeMovement == 2)
                GoDown?.Invoke(null, new EventArgs());
            else if (swipeMovement == -1)
                GoLeft?.Invoke(null, new EventArgs());
            else if (swipeMovement == 1)
                GoRight?.Invoke(null, new EventArgs());
        }
    }
}
