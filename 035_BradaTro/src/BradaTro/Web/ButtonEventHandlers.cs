using System;

namespace BradaTro.Web
{
    //====================================================================================================
    public delegate void CancelButtonPressedEventHandler(object sender, EventArgs e);

    //====================================================================================================
    public delegate void SaveButtonPressedEventHandler(object sender, EventArgs e);
}//BradaTro.Web
