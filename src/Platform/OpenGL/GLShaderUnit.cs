/*
 * Wraps one of MonoGame's internal shader objects, reading its attributes, samplers, hash key,
 * constant buffer indices and GL handle through reflection. A GLShaderProgram calls
 * UpdateAttributeLocations and UpdateSamplerTextureUnits after linking, and
 * CreateAttributeElements then maps a vertex declaration's elements onto the locations found. The
 * attribute and sampler arrays are reinterpreted from the library's own arrays, so the private
 * struct layouts here must match them field for field.
 */
using System.Reflection;
using System.Runtime.CompilerServices;

using Solteto.Backend.Reflections;
using Solteto.Backend.Util;

using Microsoft.Xna.Framework.Graphics;

namespace Solteto.Backend.Platform.OpenGL;

public class GLShaderUnit
{
    /// <summary>
    /// Internal library type found by name once and shared by every unit.
    /// </summary>
    private static readonly Type ShaderType = Classes.GetType("Shader", LyBackend.Dependencies.MonoGame);
    private static readonly PropertyInfo AttributesProperty = Properties.Find(ShaderType, "Attributes");
    private static readonly PropertyInfo SamplersProperty = Properties.Find(ShaderType, "Samplers");
    private static readonly PropertyInfo HashKeyProperty = Properties.Find(ShaderType, "HashKey");
    private static readonly PropertyInfo CBuffersProperty = Properties.Find(ShaderType, "CBuffers");
    private static readonly Method GetShaderHandle = Methods.Find(ShaderType, "GetShaderHandle");

    private object monoGameShader;
    private readonly VertexAttribute[] attributes;
    private readonly int hashCode;
    internal readonly Dictionary<int, SamplerInfo> Samplers;
    internal readonly int[] BufferIndices;
    private int shaderHandle;
    
    public GLShaderUnit(object mgShader)
    {
        monoGameShader = mgShader;
        attributes = GetVertexAttributes(monoGameShader);
        // Taken from the library's own key, so two units over the same shader hash alike.
        hashCode = Properties.Read<int>(monoGameShader, HashKeyProperty);
        // Keyed by effect parameter index; duplicate indices would make ToDictionary throw.
        Samplers = GetSamplers(monoGameShader).ToDictionary(s => s.Parameter, s => s);
        // Positions into the owning GLShader.Buffers.
        BufferIndices = Properties.Read<int[]>(monoGameShader, CBuffersProperty);
        shaderHandle = -1;
    }

    /// <summary>
    /// Fetched from the library on first access and then cached; -1 marks not yet fetched.
    /// </summary>
    public int Handle => shaderHandle != -1
        ? shaderHandle
        : (shaderHandle = GetShaderHandle.Invoke<int>(monoGameShader, []));

    #region Program binding
    
    public override int GetHashCode() => hashCode;

    /// <summary>
    /// Locations are stored in the unit itself, so they reflect the last program this unit was
    /// linked into.
    /// </summary>
    internal void UpdateAttributeLocations(int program)
    {
        for(int i = 0; i < attributes.Length; i++)
            attributes[i].Location = LyGLApi.Delegates.GetAttribLocation(program, attributes[i].Name);
    }
    
    /// <summary>
    /// Points each sampler uniform at its texture slot and skips samplers the program lacks
    /// (location -1); the program must be active.
    /// </summary>
    internal void UpdateSamplerTextureUnits(GLShaderProgram program)
    {
        foreach (var sampler in Samplers.Values)
        {
            var location = program.GetUniformLocation(sampler.Name);
            if (location != -1)
            {
                LyGLApi.Delegates.Uniform1(location, sampler.TextureSlot);
            }
        }
    }

    /// <summary>
    /// Elements without a matching attribute are left out, and EnabledAttributes is only sized
    /// here; this relies on UpdateAttributeLocations having run.
    /// </summary>
    internal VertexAttributeElements CreateAttributeElements(VertexDeclaration declaration, int maxVertexBuffers)
    {
        var attributeElements = new VertexAttributeElements(maxVertexBuffers);
        foreach (var element in declaration.GetVertexElements())
        {
            var attribLocation = GetAttribLocation(element.VertexElementUsage, element.UsageIndex);
            if (attribLocation >= 0)
                attributeElements.Elements.Add(new VertexAttributeElements.Element
                {
                    Offset = element.Offset,
                    AttributeLocation = attribLocation,
                    NumberOfElements = element.VertexElementFormat.OpenGLNumberOfElements(),
                    VertexAttribPointerType = element.VertexElementFormat.OpenGLVertexAttribPointerType(),
                    Normalized = element.OpenGLVertexAttribNormalized()
                });
        }

        return attributeElements;
    }
    
    /// <summary>
    /// The first attribute matching both usage and usage index wins, and -1 means none matched;
    /// TextureCoordinate with index 1 matches only an attribute with that usage and Index 1.
    /// </summary>
    private int GetAttribLocation(VertexElementUsage usage, int index)
    {
        for (var i = 0; i < attributes.Length; ++i)
        {
            if (attributes[i].Usage != usage || attributes[i].Index != index)
                continue;

            return attributes[i].Location;
        }

        return -1;
    }
    
    #endregion

    /// <summary>
    /// Bitwise OR of both hashes, so swapping the two units gives the same value.
    /// </summary>
    public static int Hash(GLShaderUnit vertexShader, GLShaderUnit pixelShader) => vertexShader.GetHashCode() | pixelShader.GetHashCode();

    private static VertexAttribute[] GetVertexAttributes(object shader)
    {
        // Unsafe.As reinterprets the reference without any type check or conversion.
        return Unsafe.As<VertexAttribute[]>(AttributesProperty.GetValue(shader));
    }
    
    private static SamplerInfo[] GetSamplers(object shader)
    {
        return Unsafe.As<SamplerInfo[]>(SamplersProperty.GetValue(shader));
    }
    

    #region Private classes / structs / enums

    private struct VertexAttribute
    {
        public VertexElementUsage Usage;

        public int Index;

        public string Name;

        public int Location;
    }
    
    internal class VertexAttributeElements(int maxVertexAttributes)
    {
        internal bool[] EnabledAttributes = new bool[maxVertexAttributes];
        internal List<Element> Elements = [];

        internal class Element
        {
            public int Offset;

            public int AttributeLocation;

            public int NumberOfElements;

            public Platform.OpenGL.Enumeration.VertexAttribPointerType VertexAttribPointerType;

            public bool Normalized;
        }
    }

    internal struct SamplerInfo
    {
        // Sampler2D, SamplerCube, SamplerVolume, Sampler1D
        public SamplerType Type;

        public int TextureSlot;

        public int SamplerSlot;

        // Variable name
        public string Name;

        // Sampler state
        public SamplerState State;

        // Destination uniform index in the effect
        public int Parameter;
    }

    /// <summary>
    /// Declaration order fixes the values 0 to 3, which must agree with the reinterpreted source
    /// data.
    /// </summary>
    internal enum SamplerType
    {
        Sampler2D,
        SamplerCube,
        SamplerVolume,
        Sampler1D
    }
    
    #endregion
}
