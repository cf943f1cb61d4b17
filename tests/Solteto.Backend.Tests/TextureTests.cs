/*
 * Exercises LyGLApi calls directly against GL on the GL thread. It uploads and reads back plain
 * and compressed texture data, binds MonoGame's vertex and index buffers, and checks the reported
 * GL error codes. Textures come from the nested RawTexture, which wraps a freshly generated
 * texture name with a 2D target.
 */
using Microsoft.Xna.Framework.Graphics;

using Solteto.Backend.Platform.OpenGL;
using Solteto.Backend.Platform.OpenGL.Enumeration;
using Solteto.Backend.Reflections;
using Solteto.Backend.Util;

using Xunit;

namespace Solteto.Backend.Tests;

public class TextureTests
{
    /// <summary>
    /// These are GL enum values the API doesn't wrap: a nearest minification filter and the two
    /// buffer-binding queries read through GLQuery.
    /// </summary>
    private const int GL_NEAREST = 0x2600, GL_ARRAY_BUFFER_BINDING = 0x8894, GL_ELEMENT_ARRAY_BUFFER_BINDING = 0x8895;

    [Fact]
    public void TexturePixelsRoundTrip()
    {
        GLThread.Run(() =>
        {
            // Draws leave GL_INVALID_ENUM behind from unbinding texture slots that never had a target.
            while (LyGLApi.Error() != GLErrorCode.NoError) { }
            byte[] pixels = [255, 0, 0, 255, 0, 255, 0, 255, 0, 0, 255, 255, 255, 255, 255, 255];
            var texture = new RawTexture();
            LyGLApi.BindTexture(texture);
            // An unpack alignment of 1 makes GL read rows as tightly packed bytes, matching the
            // array.
            LyGLApi.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
            using var handle = pixels.AsMemory().Pin();
            LyGLApi.TexImage2D(texture.TextureTarget, 0, PixelInternalFormat.Rgba8, 2, 2, 0, PixelFormat.Rgba, PixelType.UnsignedByte, handle.IntPtr());
            LyGLApi.TexParameter(texture.TextureTarget, TextureParameterName.TextureMinFilter, GL_NEAREST);
            // Builds level 1, a single texel averaging the four texels of level 0.
            LyGLApi.GenerateMipMaps(GenerateMipmapTarget.Texture2D);
            // Waits for the upload and mipmap generation to complete before reading back.
            LyGLApi.Finish();

            var read = new byte[16];
            LyGLApi.GetTexImage2D(texture, 0, PixelFormat.Rgba, PixelType.UnsignedByte, read);
            Assert.Equal(pixels, read);

            var mipmap = new byte[4];
            LyGLApi.GetTexImage2D(texture, 1, PixelFormat.Rgba, PixelType.UnsignedByte, mipmap);
            // Each colour channel of the four texels sums to 510, so its average is 127.5 and
            // either rounding passes. Alpha is 255 in every texel and must stay exact.
            Assert.All(mipmap[..3], average => Assert.InRange(average, 127, 128));
            Assert.Equal(255, mipmap[3]);
            Assert.Equal(GLErrorCode.NoError, LyGLApi.Error());
        });
    }

    [Fact]
    public void CompressedTextureRoundTrips()
    {
        GLThread.Run(() =>
        {
            byte[] block = [0x00, 0xF8, 0x1F, 0x00, 0b00011011, 0b11100100, 0b00011011, 0b11100100];
            var texture = new RawTexture();
            LyGLApi.BindTexture(texture.TextureTarget, texture.ID);
            using var handle = block.AsMemory().Pin();
            // The block's length is passed as the image size, and readback must return the same
            // bytes unchanged.
            LyGLApi.CompressedTexImage2D(texture.TextureTarget, 0, PixelInternalFormat.CompressedRgbS3tcDxt1Ext, 4, 4, 0, block.Length, handle.IntPtr());

            var read = new byte[block.Length];
            LyGLApi.GetCompressedTexImage2D(texture, 0, read);
            Assert.Equal(block, read);
        });
    }

    [Fact]
    public void BindBufferBindsTheBuffersOfMonoGame()
    {
        GLThread.Run(() =>
        {
            var vertices = new VertexBuffer(GLThread.Device, VertexPositionColor.VertexDeclaration, 4, BufferUsage.None);
            var indices = new IndexBuffer(GLThread.Device, IndexElementSize.SixteenBits, 6, BufferUsage.None);

            LyGLApi.BindBuffer(vertices);
            LyGLApi.BindBuffer(indices);
            // The buffers' GL names sit in MonoGame's private vbo and ibo fields; they are read by
            // reflection and compared with GL's current bindings.
            Assert.Equal(Fields.Read<int>(vertices, "vbo"), GLQuery.Integer(GL_ARRAY_BUFFER_BINDING));
            Assert.Equal(Fields.Read<int>(indices, "ibo"), GLQuery.Integer(GL_ELEMENT_ARRAY_BUFFER_BINDING));
            // Clears the element array binding the test set.
            LyGLApi.UnbindBuffer(BufferType.IndexedElementArrayBuffer);
        });
    }

    [Fact]
    public void ErrorGivesTheCodeOfGL()
    {
        GLThread.Run(() =>
        {
            // Drains errors left by earlier calls, so the next read reflects only the bad bind
            // below.
            while (LyGLApi.Error() != GLErrorCode.NoError) { }

            LyGLApi.BindTexture((TextureTarget)0x1234, 0);
            Assert.Equal(GLErrorCode.InvalidEnum, LyGLApi.Error());
            // Reading the error clears it, so the second call finds none.
            Assert.Equal(GLErrorCode.NoError, LyGLApi.Error());
        });
    }

    private class RawTexture : GLTexture
    {
        /// <summary>
        /// The target is fixed at 2D, and ID calls GenerateTextures once per instance.
        /// </summary>
        public override TextureTarget TextureTarget { get; protected init; } = TextureTarget.Texture2D;
        public override int ID { get; protected set; } = LyGLApi.GenerateTextures();
    }
}
