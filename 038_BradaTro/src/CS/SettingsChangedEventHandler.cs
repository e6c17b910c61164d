namespace BradaTro.CS
{
    /// <summary>
    /// Represents the method that handles a change of settings
    /// </summary>
    public delegate void SettingsChangedEventHandler(object sender, SettingsEventArgs e);
}
