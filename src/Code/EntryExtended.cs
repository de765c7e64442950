/*
 * Declares an Entry subclass that adds no members of its own.
 */
using Xamarin.Forms;

namespace GarveVia.Code
{
    public class EntryExtended : Entry
    {
    }
}
