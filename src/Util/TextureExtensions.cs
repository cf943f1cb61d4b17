/*
 * Reads a texture's GL id and target. A GLTexture exposes them directly. Any other Texture has its
 * glTexture and glTarget fields read by reflection, using FieldInfo looked up once when the class
 * initializes.
 */
using System.Reflection;

using Solteto.Backend.Platform.OpenGL;
using Solteto.Backend.Platform.OpenGL.Enumeration;
using Solteto.Backend.Reflections;

using Microsoft.Xna.Framework.Graphics;

namespace Solteto.Backend.Util;

internal static class TextureExtensions
{

    private static readonly FieldInfo TextureIdField = Fields.Find<Texture>("glTexture");
    private static readonly FieldInfo TextureTargetField = Fields.Find<Texture>("glTarget");
    
    public static int GetTextureId(this Texture texture)
        => texture switch
        {
            GLTexture glTexture => glTexture.ID,
            _                   => Fields.Read<int>(texture, TextureIdField)
        };
    
    public static TextureTarget GetTextureTarget(this Texture texture)
        => texture switch
        {
            GLTexture glTexture => glTexture.TextureTarget,
            _               => Fields.Read<TextureTarget>(texture, TextureTargetField),
        };
    
    
}
