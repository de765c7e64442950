/*
 * Names the parts of a popup, such as border, backdrop, header, body and footer, as flag values.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace FormsPopup
{
    [System.Flags]
    public enum PopupSectionType
    {
        NotSet = 0,
        Border = 1,
        Backdrop = 2,
        Header = 3,
        Body = 4,
        Footer = 5
    }
}
