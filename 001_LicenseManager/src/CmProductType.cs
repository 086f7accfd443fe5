/*
 * Product item kinds are numbered 0 to 3, and BaseItem is the zero default.
 */
namespace LicenseManager
{
    public enum CmProductType
    {
        BaseItem = 0,
        ModuleItem,
        NoVisionItem,
        VisionDummy,
    }
}
