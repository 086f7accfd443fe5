namespace LicenseManager.GUI
{
    /// <summary>
    /// A bool passed by reference, e.g. the state of a "don't ask again" checkbox.
    /// </summary>
    public class WrappedBool
    {
        public bool BoolValue { get; set; }
    }
}
