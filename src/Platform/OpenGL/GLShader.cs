/*
 * Wraps a compiled MonoGame effect so the OpenGL backend can drive it directly. On construction it
 * reads private pass data from the effect by reflection and turns every pass of one technique into
 * a GLShaderApplication. It also wraps each effect parameter in a Parameter that keeps a change
 * counter and records texture assignments. Parameter writes feed DirtyTextures, UsedTextures and
 * StateKey, which the rendering side reads when applying the shader. Two shaders with the same
 * vertex and pixel units share a HashKey, yet they stay unequal because equality compares a
 * per-instance UUID.
 */
using System.Diagnostics;
using System.Reflection;

using Microsoft.Xna.Framework.Graphics;

using Solteto.Backend.Reflections;
using Solteto.Backend.Render;

namespace Solteto.Backend.Platform.OpenGL;

public abstract class GLShader : Effect
{
    /// <summary>
    /// Looked up once per type and reused for every pass read in GetShaderData.
    /// </summary>
    private static readonly FieldInfo VertexShaderField = Fields.Find(typeof(EffectPass), "_vertexShader");
    private static readonly FieldInfo PixelShaderField = Fields.Find(typeof(EffectPass), "_pixelShader");
    private static readonly FieldInfo BlendStateField = Fields.Find(typeof(EffectPass), "_blendState");
    private static readonly FieldInfo DepthStencilStateField = Fields.Find(typeof(EffectPass), "_depthStencilState");
    private static readonly FieldInfo RasterizerStateField = Fields.Find(typeof(EffectPass), "_rasterizerState");
    private static readonly PropertyInfo ConstantBuffersProp = Properties.Find<Effect>("ConstantBuffers");

    /// <summary>
    /// One entry per pass of the chosen technique, in pass order.
    /// </summary>
    private readonly GLShaderApplication[] shaderData;
    /// <summary>
    /// Wrappers for the effect's constant buffers in the effect's own order; each shader unit's
    /// BufferIndices are positions into this array.
    /// </summary>
    internal readonly GLCBuffer[] Buffers;
    protected internal readonly Parameter[] ShaderParameters;
    public readonly int HashKey;

    /// <summary>
    /// Parameter indices whose texture reference changed, added by Parameter.SetValue(Texture).
    /// </summary>
    internal readonly HashSet<int> DirtyTextures = [];
    /// <summary>
    /// Latest texture per parameter index, written on every texture assignment even when the
    /// texture is unchanged.
    /// </summary>
    internal readonly Dictionary<int, Texture> UsedTextures = [];
    /// <summary>
    /// New for every instance, clones included, so it alone decides equality.
    /// </summary>
    internal readonly string UUID = Guid.NewGuid().ToString();

    /// <summary>
    /// Maps a parameter name to its position in Parameters and ShaderParameters; with duplicate
    /// names the later index wins.
    /// </summary>
    protected readonly Dictionary<string, int> ShaderIndexMap = [];

    protected GLShader(GraphicsDevice device, byte[] bytecode, int technique = 0) : base(device, bytecode)
    {
        // Buffers must be filled before GetShaderData, because each GLShaderApplication built
        // there reads shader.Buffers through its units' buffer indices.
        Buffers = GetBuffers(this);
        shaderData = GetShaderData(this, technique);
        ShaderParameters = new Parameter[Parameters.Count];
        FillShaderParameters();
        // Computed last because it folds over the finished pass list.
        HashKey = CalculateHash(shaderData);
    }

    protected GLShader(Effect cloneSource, int technique = 0) : base(cloneSource)
    {
        // Same build order as the bytecode constructor; the clone gets its own UUID, Parameter
        // wrappers and StateKeys.
        Buffers = GetBuffers(this);
        shaderData = GetShaderData(this, technique);
        ShaderParameters = new Parameter[Parameters.Count];
        FillShaderParameters();
        HashKey = CalculateHash(shaderData);
    }

    internal IEnumerable<GLShaderApplication> Applications => shaderData.AsEnumerable();

    /// <summary>
    /// Returns null for an unknown name rather than throwing; if a subclass wrapper replaced the
    /// original through the Parameter copy constructor, the wrapper is returned.
    /// </summary>
    public Parameter ParameterOf(string name)
    {
        return ShaderIndexMap.TryGetValue(name, out var index)
            ? ShaderParameters[index]
            : null;
    }

    /// <summary>
    /// Empty by default, so subclasses override it only when they need it.
    /// </summary>
    protected internal virtual void OnSoltetoApply()
    {
    }


    private void FillShaderParameters()
    {
        for (var i = 0; i < Parameters.Count; i++)
        {
            var param = Parameters[i];
            ShaderIndexMap[param.Name] = i;
            ShaderParameters[i] = new Parameter(this, param, i);
        }
    }

    private GLShaderApplication[] GetShaderData(Effect effect, int technique = 0)
    {
        // Builds one application per pass, wrapping each pass's vertex and pixel shader objects in
        // new GLShaderUnit instances, so units are never shared between passes even when the
        // underlying shader object is.
        return effect.Techniques[technique].Passes.Select(pass =>
        {
            var vertexShader = new GLShaderUnit(VertexShaderField.GetValue(pass));
            var pixelShader = new GLShaderUnit(PixelShaderField.GetValue(pass));
            var blendState = Fields.Read<BlendState>(pass, BlendStateField);
            var depthStencilState = Fields.Read<DepthStencilState>(pass, DepthStencilStateField);
            var rasterizerState = Fields.Read<RasterizerState>(pass, RasterizerStateField);
            
            return new GLShaderApplication(this, vertexShader, pixelShader, blendState, depthStencilState, rasterizerState);
        }).ToArray();
    }

    private static int CalculateHash(GLShaderApplication[] applications)
    {
        // Folds from 0 with HashCode.Combine, so pass order changes the result; for one pass the
        // key is Combine(0, h), where h is the unit pair's hash. HashCode.Combine is seeded per
        // process, so keys are only comparable within one run.
        return applications.Aggregate(0, (current, application) => HashCode.Combine(current, GLShaderUnit.Hash(application.VertexShader, application.PixelShader)));
    }

    private static GLCBuffer[] GetBuffers(Effect effect)
    {
        // Reads the protected ConstantBuffers property as object[] and converts each entry with
        // GLCBuffer.FromDynamic, keeping positions so buffer indices stay valid.
        var cbuffers = Properties.Read<object[]>(effect, ConstantBuffersProp);
        var glBuffers = new GLCBuffer[cbuffers.Length];
        for (var i = 0; i < cbuffers.Length; i++)
            glBuffers[i] = GLCBuffer.FromDynamic(cbuffers[i]);
        return glBuffers;
    }

    public override bool Equals(object obj)
    {
        // Identity by UUID: two shaders built from the same bytecode compare unequal, while
        // GetHashCode still returns the same HashKey for both.
        return obj is GLShader shader && UUID == shader.UUID;
    }

    public override int GetHashCode()
    {
        return HashKey;
    }

    public static bool operator ==(GLShader shader1, GLShader shader2)
    {
        // Null-aware on both sides, so comparing with null never calls Equals on a null reference.
        return shader1 is null ? shader2 is null : shader1.Equals(shader2);
    }

    public static bool operator !=(GLShader shader1, GLShader shader2)
    {
        return shader1 is null ? shader2 is not null : !shader1.Equals(shader2);
    }

    [DebuggerDisplay("{DebugDisplayString}")]
    public class Parameter
    {
        private static readonly PropertyInfo DataProp = Properties.Find<EffectParameter>("Data");
        private static readonly PropertyInfo ElementsProp = Properties.Find<EffectParameter>("Elements");
        
        public readonly EffectParameter MonoGameParam;
        internal GLShader Shader;
        internal object Data;
        internal readonly Parameter[] Elements;
        /// <summary>
        /// Version of the last write; keys come from the shared static counter, so no two writes
        /// get the same value.
        /// </summary>
        internal ulong StateKey { get; private set; }
        /// <summary>
        /// Global across all shaders and parameters; it is incremented on construction and on every
        /// SetValue.
        /// </summary>
        internal static ulong NextStateKey { get; private set; }

        private readonly int index;

        /// <summary>
        /// Copy constructor for subclasses: it takes over the source's state and key, then replaces
        /// the source in its shader's ShaderParameters so later lookups return the new object. With
        /// null it gets a fresh key, no elements, index -1 and no shader, and registers nowhere.
        /// </summary>
        protected Parameter(Parameter parameter)
        {
            MonoGameParam = parameter?.MonoGameParam;
            StateKey = parameter?.StateKey ?? NextStateKey++;
            Data = parameter?.Data;
            Elements = parameter?.Elements ?? [];
            Shader = parameter?.Shader;
            index = parameter?.index ?? -1;
            if(Shader is null)
                return;

            for (var i = 0; i < Shader.ShaderParameters.Length; ++i)
            {
                // Reference comparison, since Parameter does not override equality.
                if (Shader.ShaderParameters[i] != parameter)
                    continue;

                Shader.ShaderParameters[i] = this;
                break;
            }
        }
        
        internal Parameter(GLShader shader, EffectParameter monoGameParam, int index)
        {
            Shader = shader;
            MonoGameParam = monoGameParam;
            StateKey = NextStateKey++;
            Data = DataProp.GetValue(monoGameParam);
            this.index = index;
            // Array elements are wrapped recursively and take the parent's index, so a texture
            // write on an element lands in the parent's slot of UsedTextures and DirtyTextures.
            Elements = Properties.Read<EffectParameterCollection>(monoGameParam, ElementsProp).Select(parameter => new Parameter(shader, parameter, index)).ToArray();
        }

        public virtual void SetValue(int[] value)
        {
            MonoGameParam.SetValue(value);
            StateKey = NextStateKey++;
        }

        public virtual void SetValue(bool value)
        {
            MonoGameParam.SetValue(value);
            StateKey = NextStateKey++;
        }
        
        public virtual void SetValue(int value)
        {
            MonoGameParam.SetValue(value);
            StateKey = NextStateKey++;
        }
        
        public virtual void SetValue(float value)
        {
            MonoGameParam.SetValue(value);
            StateKey = NextStateKey++;
        }
        
        /// <summary>
        /// Besides the library write, records the texture under this parameter's index and marks
        /// the index dirty only when the reference differs from the stored Data. Setting the same
        /// texture twice marks it once; switching to another texture marks it again.
        /// </summary>
        public virtual void SetValue(Texture value)
        {
            Shader.UsedTextures[index] = value;
            
            if (!ReferenceEquals(Data, value))
                Shader.DirtyTextures.Add(index);

            Data = value;
            MonoGameParam.SetValue(value);
            StateKey = NextStateKey++;
        }
        
        public virtual void SetValue(Microsoft.Xna.Framework.Vector2 value)
        {
            MonoGameParam.SetValue(value);
            StateKey = NextStateKey++;
        }
        
        public virtual void SetValue(Microsoft.Xna.Framework.Vector3 value)
        {
            MonoGameParam.SetValue(value);
            StateKey = NextStateKey++;
        }
        
        public virtual void SetValue(Microsoft.Xna.Framework.Vector4 value)
        {
            MonoGameParam.SetValue(value);
            StateKey = NextStateKey++;
        }
        
        public virtual void SetValue(Microsoft.Xna.Framework.Vector2[] value)
        {
            MonoGameParam.SetValue(value);
            StateKey = NextStateKey++;
        }
        
        public virtual void SetValue(Microsoft.Xna.Framework.Vector3[] value)
        {
            MonoGameParam.SetValue(value);
            StateKey = NextStateKey++;
        }
        
        public virtual void SetValue(Microsoft.Xna.Framework.Vector4[] value)
        {
            MonoGameParam.SetValue(value);
            StateKey = NextStateKey++;
        }
        
        public virtual void SetValue(Microsoft.Xna.Framework.Matrix value)
        {
            MonoGameParam.SetValue(value);
            StateKey = NextStateKey++;
        }

        public virtual bool GetValueBoolean() => MonoGameParam.GetValueBoolean();
        public virtual float GetValueSingle() => MonoGameParam.GetValueSingle();
        public virtual int GetValueInt32() => MonoGameParam.GetValueInt32();
        /// <summary>
        /// Returns the locally stored Data, which for textures is what the last SetValue(Texture)
        /// stored.
        /// </summary>
        public virtual Texture GetValueTexture() => (Texture)Data;
        public virtual Texture2D GetValueTexture2D() => MonoGameParam.GetValueTexture2D();
        public virtual Texture3D GetValueTexture3D() => MonoGameParam.GetValueTexture3D();
        public virtual Microsoft.Xna.Framework.Vector4 GetValueVector4() => MonoGameParam.GetValueVector4();
        public virtual Microsoft.Xna.Framework.Vector2 GetValueVector2() => MonoGameParam.GetValueVector2();
        public virtual Microsoft.Xna.Framework.Vector3 GetValueVector3() => MonoGameParam.GetValueVector3();
        public virtual Microsoft.Xna.Framework.Matrix GetValueMatrix() => MonoGameParam.GetValueMatrix();
        /// <summary>
        /// Unchecked cast of Data; a T that does not match fails at the cast.
        /// </summary>
        public virtual T GetDynamic<T>() => (T)Data;

        public override string ToString() => $"[{MonoGameParam.ParameterClass} {MonoGameParam.ParameterType}] {MonoGameParam.Name} : {{{Data}}}";

        private string DebugDisplayString
        {
            get
            {
                var semantic = string.Empty;
                if (!string.IsNullOrEmpty(MonoGameParam.Semantic))
                    semantic = " <" + MonoGameParam.Semantic + ">";

                return $"[{MonoGameParam.ParameterClass} {MonoGameParam.ParameterType}]{semantic} {MonoGameParam.Name} : {GetDataValueString()}";
            }
        }


        /// <summary>
        /// With no Data, joins the elements' own strings; otherwise formats by parameter class. A
        /// Vector with Data {1, 2, 3} shows as "{1 2 3}", a Scalar shows only its first array
        /// entry, and a Matrix shows "{...}".
        /// </summary>
        private string GetDataValueString()
        {
            string value;
            if (Data is null)
            {
                value = string.Join(", ", Elements.Select(e => e.GetDataValueString()));
            }
            else
            {
                value = MonoGameParam.ParameterClass switch
                {
                    EffectParameterClass.Scalar => (Data as Array).GetValue(0).ToString(),
                    EffectParameterClass.Vector => string.Join(" ", (Data as Array).Cast<object>().Select(o => o.ToString())),
                    EffectParameterClass.Matrix => "...",
                    EffectParameterClass.Object => Data.ToString(),
                    _ => Data.ToString()
                };
            }

            return "{" + value + "}";
        }
    }
}
