/*
 * Reads the device's OpenGL major version and its feature support by reflection, from MonoGame's
 * GraphicsDevice and its GraphicsCapabilities object. The constructor walks every Support flag and
 * sets the flag when the capabilities object has a true bool property named Supports plus the
 * flag's name. Adding a flag therefore needs a property of exactly that name. The two limits are
 * queried from OpenGL directly.
 */
using Solteto.Backend.Platform.OpenGL;
using Solteto.Backend.Reflections;
using Microsoft.Xna.Framework.Graphics;

namespace Solteto.Backend.Platform;

public class Compatibilities
{
    [Flags]
    public enum Support : ulong
    {
        None                     = 0,
        SRgb                     = 1UL << 0,
        S3tc                     = 1UL << 1,
        Pvrtc                    = 1UL << 2,
        Etc1                     = 1UL << 3,
        Etc2                     = 1UL << 4,
        Atitc                    = 1UL << 5,
        FloatTextures            = 1UL << 6,
        HalfFloatTextures        = 1UL << 7,
        Normalized               = 1UL << 8,
        NonPowerOfTwo            = 1UL << 9,
        TextureFilterAnisotropic = 1UL << 10,
        Depth24                  = 1UL << 11,
        PackedDepthStencil       = 1UL << 12,
        DepthNonLinear           = 1UL << 13,
        Dxt1                     = 1UL << 14,
        TextureMaxLevel          = 1UL << 15,
        TextureArrays            = 1UL << 16,
        DepthClamp               = 1UL << 17,
        VertexTextures           = 1UL << 18,
        Instancing               = 1UL << 19,
        BaseIndexInstancing      = 1UL << 20,
        
        SeparateBlendStates = 1UL << 21,
        
        FramebufferObjectARB = 1UL << 22,
        FramebufferObjectEXT = 1UL << 23,
        FramebufferObjectIMG = 1UL << 24,
    }

    
    /// <summary>
    /// MaxTextureSlots queries OpenGL on every read. MaxVertexBuffers is a static field read once,
    /// when the type is first initialized, so its value comes from whatever OpenGL context is
    /// current at that moment.
    /// </summary>
    public static int MaxTextureSlots => LyGLApi.GetInteger(Enumeration.GetPName.MaxCombinedTextureImageUnits);
    public static int MaxVertexBuffers = LyGLApi.GetInteger(Enumeration.GetPName.MaxVertexAttribs);
    
    public readonly int GLMajorVersion;
    
    private readonly object capabilities;
    
    public Support Supports { get; private set; } = Support.None;

    public Compatibilities(GraphicsDevice device)
    {
        GLMajorVersion = Fields.Read<int>(device, "glMajorVersion") ;
        capabilities = Properties.Read<object>(device, "GraphicsCapabilities");

        foreach (var support in Enum.GetValues<Support>())
        {
            SetSupport(support);
        }
    }
    
    /// <summary>
    /// HasFlag on None is always true. A combined value is true only if every flag in it is set.
    /// </summary>
    public bool CheckSupport(Support support) => Supports.HasFlag(support);
    
    private void SetSupport(Support supportType)
    {
        if (supportType == Support.None) return;
        // For example, SRgb leads to reading the property SupportsSRgb.
        var supportValue = Enum.GetName(supportType);
        try
        {
            if (Properties.Read<bool>(capabilities, $"Supports{supportValue}"))
                Supports |= supportType;
        }
        catch (NullReferenceException e)
        {
            // A NullReferenceException from the read is rethrown with the property name, to show
            // which flag lacks a matching property.
            throw new NullReferenceException($"Field \"Supports{supportValue}\" does not exist", e);
        }
    }

}
