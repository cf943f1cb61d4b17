/*
 * Bundles the constant buffers for the vertex and pixel stages of one shader program, so both are
 * applied, or refreshed from shader parameters, together; either buffer may be null and is then
 * skipped.
 */
namespace Solteto.Backend.Render;

using Platform.OpenGL;

internal readonly struct ConstantBufferData {
    private readonly GLCBuffer vertexBuffer;
    private readonly GLCBuffer pixelBuffer;
    public readonly bool InUse = true;

    public ConstantBufferData(GLCBuffer vertexBuffer, GLCBuffer pixelBuffer) {
        this.vertexBuffer = vertexBuffer;
        this.pixelBuffer = pixelBuffer;
    }

    public void Apply(GLShaderProgram program) {
        vertexBuffer?.PlatformApply(program);
        pixelBuffer?.PlatformApply(program);
    }

    public void Update(GLShader shader) {
        vertexBuffer?.Update(shader.ShaderParameters);
        pixelBuffer?.Update(shader.ShaderParameters);
    }
}
