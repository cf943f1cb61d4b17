/*
 * Runs each test on the shared GL thread through GLThread.Run, creates buffers with VBO.Create or
 * IBO.Create, writes into them with checked and unchecked setters at element offsets, and reads
 * them back with GetData to compare against expected arrays. Further tests check that a write-only
 * buffer refuses reads, that a buffer created off the GL thread is uploaded at LyBackend.Update,
 * and that Dispose deletes the GL buffer only at the next Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Xunit;

namespace Solteto.Backend.Tests;

public class BufferTests
{
    /// <summary>
    /// Each vertex gets the grey level of its index, so every element differs and a value written
    /// to the wrong slot fails the comparison; the assertions below expect four of them.
    /// </summary>
    private static readonly VertexPositionColor[] Vertices =
        TestShader.LeftHalf(Color.Red).Select((v, i) => new VertexPositionColor(v.Position, new Color(i, i, i))).ToArray();

    [Fact]
    public void VertexBufferUploadsReplacesAndReadsBack()
    {
        GLThread.Run(() =>
        {
            var vbo = VBO.Create(VertexPositionColor.VertexDeclaration, Vertices);
            Assert.Equal(Vertices, vbo.GetData<VertexPositionColor>());

            var replacement = new VertexPositionColor(Vector3.One, Color.White);
            // Offsets count elements, not bytes: bufferOffset 1 replaces slots 1 and 2.
            vbo.SetData([replacement, replacement], bufferOffset: 1);
            Assert.Equal([Vertices[0], replacement, replacement, Vertices[3]], vbo.GetData<VertexPositionColor>());
            Assert.Equal([replacement], vbo.GetData<VertexPositionColor>(count: 1, offset: 2));

            vbo.SetDataUnchecked([Vertices[1]], bufferOffset: 2);
            Assert.Equal([Vertices[0], replacement, Vertices[1], Vertices[3]], vbo.GetData<VertexPositionColor>());

            // dataOffset skips source elements, so this copies Vertices[2] and Vertices[3] into
            // slots 1 and 2, and the next line copies Vertices[3] into slot 3, giving the array
            // asserted below.
            vbo.SetData(Vertices, bufferOffset: 1, dataOffset: 2);
            vbo.SetDataUnchecked(Vertices, bufferOffset: 3, dataOffset: 3);
            Assert.Equal([Vertices[0], Vertices[2], Vertices[3], Vertices[3]], vbo.GetData<VertexPositionColor>());
            Assert.Equal(Vertices[1..], VBO.Create(VertexPositionColor.VertexDeclaration, Vertices, offset: 1).GetData<VertexPositionColor>());
        });
    }

    [Fact]
    public void WriteOnlyVertexBufferCannotBeRead()
    {
        GLThread.Run(() =>
        {
            var vbo = VBO.Create(VertexPositionColor.VertexDeclaration, Vertices, bufferUsage: BufferUsage.WriteOnly);
            Assert.Throws<NotSupportedException>(() => vbo.GetData<VertexPositionColor>());
        });
    }

    [Fact]
    public void IndexBufferUploadsReplacesAndReadsBack()
    {
        GLThread.Run(() =>
        {
            var ibo = IBO.Create(IndexElementSize.SixteenBits, new short[] { 0, 1, 2, 3, 4 });
            Assert.Equal(new short[] { 0, 1, 2, 3, 4 }, ibo.GetData<short>());

            ibo.SetData(new short[] { 9, 8 }, bufferOffset: 2);
            Assert.Equal(new short[] { 0, 1, 9, 8, 4 }, ibo.GetData<short>());
            // Reading as bytes reinterprets the same memory: the first two shorts, 0 and 1, come
            // back low byte first as 0, 0, 1, 0.
            Assert.Equal(new byte[] { 0, 0, 1, 0 }, ibo.GetData<byte>(count: 4));
            Assert.Equal(new short[] { 9, 8 }, ibo.GetData<short>(count: 2, offset: 2));

            // The checked setter rejects data whose element size differs from the buffer's. The
            // unchecked one below writes the raw bytes, and bufferOffset still counts shorts, so
            // the int's low half 6 lands in slot 1 and its high half 7 in slot 2.
            Assert.Throws<FormatException>(() => ibo.SetData(new int[] { 7 }, bufferOffset: 1));
            ibo.SetDataUnchecked(new int[] { 0x00070006 }, bufferOffset: 1);
            Assert.Equal(new short[] { 0, 6, 7, 8, 4 }, ibo.GetData<short>());

            // 70000 does not fit in a short, hence the 32-bit buffer; offset 1 leaves out the 5.
            var wide = IBO.Create(IndexElementSize.ThirtyTwoBits, new int[] { 5, 70000, 1 }, offset: 1);
            Assert.Equal(new[] { 70000, 1 }, wide.GetData<int>());

            // Created on another thread, the buffer is uploaded at the next Update: until then it
            // holds the data that the caller has let go.
            var indices = new WeakReference(null);
            // The array reaches IBO.Create only through the weak reference, so nothing in the test
            // keeps it alive.
            var queued = Task.Run(() => IBO.Create(IndexElementSize.SixteenBits, (short[])(indices.Target = new short[] { 5, 6, 7 }))).Result;
            GC.Collect();
            Assert.True(indices.IsAlive);
            LyBackend.Update();
            Assert.Equal(new short[] { 5, 6, 7 }, queued.GetData<short>());
        });
    }

    [Fact]
    public void DisposedBuffersAreDeletedAtTheNextUpdate()
    {
        GLThread.Run(() =>
        {
            foreach (GLBuffer buffer in new GLBuffer[] { IBO.Create(IndexElementSize.SixteenBits, TestShader.QuadIndices), VBO.Create(VertexPositionColor.VertexDeclaration, Vertices) })
            {
                Assert.True(GLQuery.IsBuffer(buffer.ID));

                // Dispose only queues the deletion; the GL name stays valid until Update runs on
                // this thread.
                buffer.Dispose();
                Assert.True(GLQuery.IsBuffer(buffer.ID));

                LyBackend.Update();
                Assert.False(GLQuery.IsBuffer(buffer.ID));
            }
        });
    }
}
