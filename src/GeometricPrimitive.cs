using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace rock_a_block
{
    /// <summary>
    /// Base class of shapes built from a list of vertices and indices. A subclass adds its
    /// vertices and indices, then calls InitializePrimitive to copy them into GPU buffers.
    /// </summary>
    public abstract class GeometricPrimitive
    {
        List<VertexPositionNormal> vertices = new List<VertexPositionNormal>();
        List<ushort> indices = new List<ushort>();

        protected VertexBuffer vertexBuffer;
        protected IndexBuffer indexBuffer;

        protected void AddVertex(Vector3 position, Vector3 normal)
        {
            vertices.Add(new VertexPositionNormal(position, normal));
        }

        protected void AddIndex(int index)
        {
            indices.Add((ushort)index);
        }

        /// <summary>
        /// The index the next added vertex will have.
        /// </summary>
        protected int CurrentVertex
        {
            get { return vertices.Count; }
        }

        protected void InitializePrimitive(GraphicsDevice graphicsDevice)
        {
            VertexDeclaration declaration = new VertexDeclaration(VertexPositionNormal.SizeInBytes, VertexPositionNormal.VertexElements);
            vertexBuffer = new VertexBuffer(graphicsDevice, declaration, vertices.Count, BufferUsage.None);
            vertexBuffer.SetData(vertices.ToArray());

            indexBuffer = new IndexBuffer(graphicsDevice, IndexElementSize.SixteenBits, indices.Count, BufferUsage.None);
            indexBuffer.SetData(indices.ToArray());
        }
    }
}
