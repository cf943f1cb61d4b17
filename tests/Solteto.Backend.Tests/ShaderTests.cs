/*
 * Checks GLShader over BasicEffect techniques, running each test body on the GL thread through
 * GLThread.Run. Parameter writes read back and raise StateKey. A texture write fills UsedTextures
 * at the parameter's index and marks that index dirty only when the texture changes. Shaders over
 * the same technique share HashKey and a cached program but stay distinct objects.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Solteto.Backend.Platform.OpenGL;
using Solteto.Backend.Reflections;

using Xunit;

namespace Solteto.Backend.Tests;

public class ShaderTests
{
    [Fact]
    public void ParametersReadBackWhatWasWrittenAndRaiseTheStateKey()
    {
        GLThread.Run(() =>
        {
            var effect = new BasicEffect(GLThread.Device);
            var shader = new TestShader(effect, "BasicEffect_VertexColor");
            // There is one application per pass of the chosen technique, so the count follows the
            // effect's own pass list.
            Assert.Equal(effect.Techniques["BasicEffect_VertexColor"].Passes.Count, shader.Applications.Count());
            // An unknown name yields null rather than throwing.
            Assert.Null(shader.ParameterOf("NoSuchParameter"));

            var diffuse = shader.ParameterOf("DiffuseColor");
            var key = diffuse.StateKey;
            diffuse.SetValue(new Vector4(0.25f, 0.5f, 0.75f, 1f));
            Assert.Equal(new Vector4(0.25f, 0.5f, 0.75f, 1f), diffuse.GetValueVector4());
            // Taking the key before the write lets the test see that SetValue moves it upward.
            Assert.True(diffuse.StateKey > key);

            var world = shader.ParameterOf("WorldViewProj");
            world.SetValue(Matrix.CreateTranslation(1, 2, 3));
            Assert.Equal(Matrix.CreateTranslation(1, 2, 3), world.GetValueMatrix());
            // A write to a different parameter gets a larger key than the earlier write, so keys
            // grow in write order across the shader's parameters.
            Assert.True(world.StateKey > diffuse.StateKey);

            shader.ParameterOf("SpecularPower").SetValue(3f);
            Assert.Equal(3f, shader.ParameterOf("SpecularPower").GetValueSingle());
        });
    }

    [Fact]
    public void TextureWritesRecordUsedAndDirtyTextures()
    {
        GLThread.Run(() =>
        {
            var shader = new TestShader(new BasicEffect(GLThread.Device), "BasicEffect_Texture");
            var first = new Texture2D(GLThread.Device, 1, 1);
            var second = new Texture2D(GLThread.Device, 1, 1);
            var parameter = shader.ParameterOf("Texture");
            // The parameter's position in Parameters is the slot used in UsedTextures and
            // DirtyTextures.
            var index = shader.Parameters.ToList().FindIndex(p => p.Name == "Texture");

            parameter.SetValue(first);
            Assert.Same(first, shader.UsedTextures[index]);
            Assert.Equal([index], shader.DirtyTextures);
            Assert.Same(first, parameter.GetValueTexture());
            Assert.Same(first, parameter.GetValueTexture2D());

            // Once the dirty list is emptied, writing the same texture again leaves it empty; only
            // a change of texture marks the slot.
            shader.DirtyTextures.Clear();
            parameter.SetValue(first);
            Assert.Empty(shader.DirtyTextures);

            parameter.SetValue(second);
            Assert.Same(second, shader.UsedTextures[index]);
            Assert.Equal([index], shader.DirtyTextures);
        });
    }

    [Fact]
    public void ShadersOverTheSameUnitsShareHashKeyAndProgramButNotIdentity()
    {
        GLThread.Run(() =>
        {
            // Reads BasicEffect's compiled bytecode from MonoGame's internal EffectResource by
            // reflection, so the second shader is built from bytes rather than from an Effect.
            var bytecode = Properties.Read<byte[]>(
                Fields.Read<object>(Classes.GetType("EffectResource", LyBackend.Dependencies.MonoGame), "BasicEffect"), "Bytecode");
            var clone = TestShader.VertexColor();
            var fromBytecode = new TestShader(GLThread.Device, bytecode, "BasicEffect_VertexColor");
            var textured = new TestShader(new BasicEffect(GLThread.Device), "BasicEffect_Texture");

            Assert.Equal(clone.HashKey, fromBytecode.HashKey);
            Assert.Equal(clone.HashKey, clone.GetHashCode());
            Assert.NotEqual(clone.HashKey, textured.HashKey);
            // HashKey matches across both shaders, yet equality is by reference: only the same
            // instance compares equal.
            Assert.False(clone.Equals(fromBytecode));
            Assert.True(clone != fromBytecode);
            var same = clone;
            Assert.True(clone == same);
            Assert.False(clone == null);

            var cache = new GLShaderProgramCache();
            GLShaderProgram ProgramOf(GLShader shader)
            {
                var application = shader.Applications.Single();
                // Single requires the technique to have exactly one pass, and the program is
                // looked up by that pass's vertex and pixel shader pair.
                return cache.GetProgram(application.VertexShader, application.PixelShader);
            }
            var program = ProgramOf(clone);
            Assert.True(program.ID > 0);
            Assert.Same(program, ProgramOf(fromBytecode));
            Assert.NotSame(program, ProgramOf(textured));
        });
    }
}
