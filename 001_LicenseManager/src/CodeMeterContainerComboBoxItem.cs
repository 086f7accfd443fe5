/*
 * Bundles a CodeMeter container's serial, display text, container object, type and creation flags
 * into one combo box entry. ToString returns VisibleText, which is the text list controls display.
 */
using SharedResources.Properties;

namespace LicenseManager
{
    public class CodeMeterContainerComboboxItem
    {
        public string SerialNumber { get; set; }

        public string VisibleText { get; set; }

        public bool HasActivationWithCurrentBinding { get; set; }

        public bool IsSoftContainerCreation { get; set; }

        public CmContainer Container { get; set; }

        public JsonCmContainerType ContainerType { get; set; }

        public object Value { get; set; }

        public override string ToString()
        {
            return VisibleText;
        }
    }
}
