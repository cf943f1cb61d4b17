/*
 * Translates vertex element formats into the component count, component type and normalization
 * flag that a GL vertex attribute pointer takes. Any format not listed throws ArgumentException.
 * For example, Vector3 becomes three floats, HalfVector4 four half floats, and Color four unsigned
 * bytes.
 */
using System;
using Solteto.Backend.Platform.OpenGL.Enumeration;
using Microsoft.Xna.Framework.Graphics;

namespace Solteto.Backend.Util;

public static class VertexElementExtensions
{
    /// <summary>
    /// Packed formats count as their component count: Color and Byte4 are four bytes each, so each
    /// forms one attribute of four components.
    /// </summary>
    internal static int OpenGLNumberOfElements(this VertexElementFormat elementFormat)
    {
        return elementFormat switch
        {
            VertexElementFormat.Single => 1,
            VertexElementFormat.Vector2 => 2,
            VertexElementFormat.Vector3 => 3,
            VertexElementFormat.Vector4 => 4,
            VertexElementFormat.Color => 4,
            VertexElementFormat.Byte4 => 4,
            VertexElementFormat.Short2 => 2,
            VertexElementFormat.Short4 => 4,
            VertexElementFormat.NormalizedShort2 => 2,
            VertexElementFormat.NormalizedShort4 => 4,
            VertexElementFormat.HalfVector2 => 2,
            VertexElementFormat.HalfVector4 => 4,
            _ => throw new ArgumentException()
        };
    }

    /// <summary>
    /// Normalized and plain short formats share the Short type. They differ only in the flag
    /// returned by OpenGLVertexAttribNormalized.
    /// </summary>
    internal static VertexAttribPointerType OpenGLVertexAttribPointerType(this VertexElementFormat elementFormat)
    {
        return elementFormat switch
        {
            VertexElementFormat.Single => VertexAttribPointerType.Float,
            VertexElementFormat.Vector2 => VertexAttribPointerType.Float,
            VertexElementFormat.Vector3 => VertexAttribPointerType.Float,
            VertexElementFormat.Vector4 => VertexAttribPointerType.Float,
            VertexElementFormat.Color => VertexAttribPointerType.UnsignedByte,
            VertexElementFormat.Byte4 => VertexAttribPointerType.UnsignedByte,
            VertexElementFormat.Short2 => VertexAttribPointerType.Short,
            VertexElementFormat.Short4 => VertexAttribPointerType.Short,
            VertexElementFormat.NormalizedShort2 => VertexAttribPointerType.Short,
            VertexElementFormat.NormalizedShort4 => VertexAttribPointerType.Short,
            VertexElementFormat.HalfVector2 => VertexAttribPointerType.HalfFloat,
            VertexElementFormat.HalfVector4 => VertexAttribPointerType.HalfFloat,
            _ => throw new ArgumentException()
        };
    }

    internal static bool OpenGLVertexAttribNormalized(this VertexElement element)
    {
        // For colors, normalization follows the usage: any element used as a color is normalized
        // whatever its format. So Color bytes 0 to 255 reach the shader as 0 to 1, while a Byte4
        // element with another usage arrives as 0 to 255.
        if (element.VertexElementUsage == VertexElementUsage.Color)
        {
            return true;
        }

        // Normalized short formats map the signed 16-bit range to -1 to 1. Short2 and Short4 are
        // passed as plain integer values converted to float.
        if (element.VertexElementFormat is VertexElementFormat.NormalizedShort2 or VertexElementFormat.NormalizedShort4)
        {
            return true;
        }

        return false;
    }
}
