/*
 * Creates each program on the first request for a unit pair and reuses it by the pair's hash;
 * Clear drops all cached references without disposing them.
 */
using System.Collections.Concurrent;

namespace Solteto.Backend.Platform.OpenGL;

public class GLShaderProgramCache
{
    private readonly Dictionary<int, GLShaderProgram> programCache = new();

    public void Clear()
    {
        programCache.Clear();
    }
    
    internal GLShaderProgram GetProgram(GLShaderUnit vertexShader, GLShaderUnit pixelShader)
    {
        var hash = GLShaderUnit.Hash(vertexShader, pixelShader);
        
        if (!programCache.ContainsKey(hash))
        {
            programCache.Add(hash, new GLShaderProgram(vertexShader, pixelShader));
        }

        return programCache[hash];
    }
}
