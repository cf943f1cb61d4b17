/*
 * Base for OpenGL texture types, adding a GL texture target that is set only at initialization and
 * a GL object ID that subclasses assign.
 */
using Microsoft.Xna.Framework.Graphics;

using Solteto.Backend.Reflections;
using Solteto.Backend.Platform.OpenGL.Enumeration;

using Color = Microsoft.Xna.Framework.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Solteto.Backend.Platform.OpenGL;

public abstract class GLTexture : Texture
{
    public abstract TextureTarget TextureTarget { get; protected init; }
    public abstract int ID { get; protected set; }

    protected GLTexture()
    {
    }
}
