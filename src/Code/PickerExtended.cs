/*
 * Declares a Picker subclass that adds no members of its own.
 */
using Xamarin.Forms;

namespace GarveVia.Code
{
    public class PickerExtended : Picker
    {
    }
}
