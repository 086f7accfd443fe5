using System.Drawing.Imaging;

namespace LicenseManager.SharedDuplicates
{
    /// <summary>
    /// An extension to create a new grayscale matrix.
    /// </summary>
    public static class ColorMatrixExtensions
    {
        /// <summary>
        /// Desaturates a color matrix.
        /// </summary>
        /// <param name="matrix">The color matrix to desaturate.</param>
        /// <param name="strength">The degree of the desaturation in the range [0, 1].</param>
        /// <returns>The desaturated color matrix.</returns>
        public static ColorMatrix Desaturate(this ColorMatrix matrix, float strength)
        {
            // MathF.Lerp weights its first argument by t, so strength 1 gives full grey and
            // strength 0 leaves the matrix unchanged.
            float oMStrength = (1.0f - strength);
            // Each source channel row gets one luminance weight (red 0.3, green 0.59, blue 0.11)
            // in all three output columns, so R, G and B come out equal. Example: strength 1 on
            // the identity turns pure red (1,0,0) into (0.3,0.3,0.3).
            matrix.Matrix00 = MathF.Lerp(matrix.Matrix00, 0.3f, oMStrength);
            matrix.Matrix01 = MathF.Lerp(matrix.Matrix01, 0.3f, oMStrength);
            matrix.Matrix02 = MathF.Lerp(matrix.Matrix02, 0.3f, oMStrength);
            matrix.Matrix10 = MathF.Lerp(matrix.Matrix10, 0.59f, oMStrength);
            matrix.Matrix11 = MathF.Lerp(matrix.Matrix11, 0.59f, oMStrength);
            matrix.Matrix12 = MathF.Lerp(matrix.Matrix12, 0.59f, oMStrength);
            matrix.Matrix20 = MathF.Lerp(matrix.Matrix20, 0.11f, oMStrength);
            matrix.Matrix21 = MathF.Lerp(matrix.Matrix21, 0.11f, oMStrength);
            matrix.Matrix22 = MathF.Lerp(matrix.Matrix22, 0.11f, oMStrength);
            // The matrix passed in is modified in place and also returned.
            return matrix;
        }
    }
}
