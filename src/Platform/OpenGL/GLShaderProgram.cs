/*
 * Links one vertex unit and one pixel unit into an OpenGL program, then activates it so the
 * attribute lookup and sampler uniform writes target it. Uniform locations are looked up once per
 * name and cached, including -1 for names the program lacks.
 */
namespace Solteto.Backend.Platform.OpenGL;

internal class GLShaderProgram : GLResource
{
    internal readonly GLShaderUnit VertexShader;
    internal readonly GLShaderUnit PixelShader;
    
    private readonly Dictionary<string, int> uniformLocations = new();

    public GLShaderProgram(GLShaderUnit vertexShader, GLShaderUnit pixelShader)
    {
        VertexShader = vertexShader;
        PixelShader = pixelShader;

        // On link failure, writes the info log to the console, queues this object for disposal and
        // throws.
        if (!LyGLApi.CreateShaderProgram(vertexShader, pixelShader, out var shaderProgram))
        {
            Console.WriteLine(LyGLApi.Delegates.GetProgramInfoLog(shaderProgram));
            ID = shaderProgram;
            LyBackend.Threading.DisposeOf(this);
            throw new InvalidOperationException("Unable to link effect program");
        }

        ID = shaderProgram;

        // Activation must come before UpdateSamplerTextureUnits, because glUniform writes go to
        // the current program.
        Activate();

        vertexShader.UpdateAttributeLocations(ID);
        pixelShader.UpdateSamplerTextureUnits(this);
    }
    
    public void Activate() => LyGLApi.UseShaderProgram(this);
    
    public int GetUniformLocation(string name)
    {
        if (uniformLocations.TryGetValue(name, out var value))
            return value;
        
        var location = LyGLApi.Delegates.GetUniformLocation(ID, name);
        uniformLocations[name] = location;
        return location;
    }

    ~GLShaderProgram()
    {
        Dispose();
    }
    
    
    /// <summary>
    /// Same value the program cache uses as its key.
    /// </summary>
    public override int GetHashCode() => GLShaderUnit.Hash(VertexShader, PixelShader);
}
