/*
 * Home page variant that requests background download and the whizzer without upload, then hides
 * the popup menu and sets the current view again after the base constructor has run.
 */
using System;
using GarveVia.Code;

namespace GarveVia.Layout
{
    public class UpdateCheck : Home
    {
        public UpdateCheck() : base(true, false, true)
        {
            try
            {
                AppHelper.MenuPopUp.Hide();
                Default.CurrentView = ViewController.Homepage;
            }
            catch (Exception e)
            {
                ManageErrors.LogError(10, "Problem setting up the UpdateCheck page", e, this.GetType().Name, "UpdateCheck");
            }
        }

    }
}
