namespace LicenseManager.SharedDuplicates
{
    /// <summary>
    /// Some math functions required for this project working with .NET Framework.
    /// </summary>
    public static class MathF
    {
        /// <summary>
        /// Linear blend of two values.
        /// </summary>
        /// <param name="a">The first value.</param>
        /// <param name="b">The second value.</param>
        /// <param name="t">The blend factor: 1 for first value, 0 for second one and anything in between for blending according to factor.</param>
        public static float Lerp(float a, float b, float t)
        {
            // A t of 1 gives a and a t of 0 gives b, the opposite of the usual Lerp order, as the
            // callers expect.
            return a * t + b * (1 - t);
        }
    }
}
