/*
 * A Forms Switch subtype that adds nothing beyond the base constructor.
 */
using Xamarin.Forms;
using DataNirvana.AppHelper;

namespace GarveVia.Code
{
    public class SwitchWrapper : Switch
    {
        public SwitchWrapper()
            : base()
        { }

    }
}
