/*
 * Selects how rendered bitmap pixels combine with the destination: copied, alpha blended or
 * composited.
 */
namespace renriTra.Drawing
{
    /// <summary>
    /// <para>Blending function to use/applied on source and/or destination pixels.</para>
    /// </summary>
    public enum RenderBitmapBlendMode
    {
        Copy,
        AlphaBlend,
        AlphaComposite
    }
}
