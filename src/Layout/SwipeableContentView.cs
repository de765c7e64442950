/*
 * A ContentView that turns a finished pan gesture into one of four direction events. Panning is
 * attached only on iOS and UWP. Start and end offsets are collected while the pan runs and handed
 * to AppHelper.CheckForSwipe on completion. The code it returns picks which event fires.
 */
using System;
using Xamarin.Forms;

namespace GarveVia.Layout
{
    public class SwipeableContentView : ContentView
    {
        public event EventHandler GoRight;
        public event EventHandler GoLeft;
        public event EventHandler GoUp;
        public event EventHandler GoDown;

		private double startX;
        private double endX;
		private double startY;
		private double endY;
		/// <summary>
		/// When true, pan updates are ignored and no direction event fires.
		/// </summary>
		public bool DisableEvents;

        public SwipeableContentView()
        {
            
            if (Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "UWP")
            {

                PanGestureRecognizer panGesture = new PanGestureRecognizer();
                panGesture.PanUpdated += (s, e) =>
                {
                    OnPanUpdated(s, e);
                };

                GestureRecognizers.Add(panGesture);

            }


        }

        protected void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {

			if (!DisableEvents)
			{

				if (e.StatusType == GestureStatus.Started)
				{

					// Zero means "not yet captured" for all four offsets.
					startX = endX = startY = endY = 0;

				}

				else if (e.StatusType == GestureStatus.Running)
				{

					// The first nonzero running offset becomes the start and later offsets
					// overwrite the end. A sample of exactly 0 is not kept, so the next one is
					// taken as the start.
					if (startX == 0)
					{
						startX = e.TotalX;
					}
					else
					{
						endX = e.TotalX;
					}

					if (startY == 0)
					{
						startY = e.TotalY;
					}
					else
					{
						endY = e.TotalY;
					}

				}

				else if (e.StatusType == GestureStatus.Completed)
				{

					var handleSwipe = AppHelper.CheckForSwipe(startX, endX, startY, endY);

					

					// Codes used here: -2 up, 2 down, -1 left, 1 right. Any other code fires
					// nothing.
					if (handleSwipe == -2)
					{

                        GoUp?.Invoke(null, new System.EventArgs());

					}
					else if (handleSwipe == 2)
					{

                        GoDown?.Invoke(null, new System.EventArgs());

					}
					else if (handleSwipe == -1)
					{

                        GoLeft?.Invoke(null, new System.EventArgs());

					}
					else if(handleSwipe == 1)
					{

                        GoRight?.Invoke(null, new System.EventArgs());

					}

					// Reset after every completed gesture, so each new pan starts from zero.
					startX = endX = startY = endY = 0;

				}
			}

        }

    }
    }
