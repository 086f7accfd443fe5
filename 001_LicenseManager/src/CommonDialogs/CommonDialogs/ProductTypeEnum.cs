/*
 * Four product kinds numbered 0 to 3; Visum is the default.
 */
namespace CommonDialogs.CommonDialogs
{
    public enum ProductTypeEnum
    {
        Visum,
        Vissim,
        VisWalk,
        Vistro,
    }
}
