using Xamarin.Forms;

namespace FormsPopup
{
    /// <summary>
    /// A layer over the page, hidden until Show. Its Body is placed at the proportional (0 to 1)
    /// position and size that the four requests give.
    /// </summary>
    public class Popup : AbsoluteLayout
    {
        View body;

        public Popup()
        {
            IsVisible = false;
        }

        public double XPositionRequest { get; set; }
        public double YPositionRequest { get; set; }
        public double ContentWidthRequest { get; set; }
        public double ContentHeightRequest { get; set; }

        public View Body
        {
            get { return body; }
            set
            {
                Children.Clear();
                body = value;
                if (body != null)
                {
                    Children.Add(body, BodyBounds(), AbsoluteLayoutFlags.All);
                }
            }
        }

        Rectangle BodyBounds()
        {
            return new Rectangle(XPositionRequest, YPositionRequest, ContentWidthRequest, ContentHeightRequest);
        }

        public void Show()
        {
            if (body != null)
            {
                SetLayoutBounds(body, BodyBounds());
            }
            IsVisible = true;
        }

        public void Hide()
        {
            IsVisible = false;
        }
    }
}
