/*
 * The diagnostics namespace of the library, imported by the viewer; it holds no types yet.
 */
namespace renriTra.Diagnostics
{
}
