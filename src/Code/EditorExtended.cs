/*
 * An Editor subclass that adds no members of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarveVia.Code
{
	public class EditorExtended:Editor
	{
		public EditorExtended()
		{
		}
	}
}
