/*
 * Lists three shadow modes: none, projective and stencil shadows, numbered 0 to 2.
 */
using Purple;
using Purple.Math;
using Purple.Graphics;
using Purple.Graphics.Core;
using Purple.Graphics.Effect;
using Purple.Graphics.Geometry;
using Purple.Graphics.Geometry.Importer;


namespace PunchNCrunch
{
    public enum ShadowMode
    {
        None,
        Projective,
        StencilShadow
    }
}
