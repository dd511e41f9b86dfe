/*
 * Describes a vertex made of a position and a normal, together with the matching element layout
 * for the graphics device.
 */
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Design;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;



namespace rock_a_block
{
	/// <summary>
	/// Vertex struct holding a position and a normal.
	/// </summary>
	public struct VertexPositionNormal
	{
		/// <summary>
		/// Two Vector3 fields of three 4-byte floats each give 24 bytes. The normal starts at
		/// offset 12, right after the position.
		/// </summary>
		public const int SizeInBytes = 24;

		public Vector3 Position;

		public Vector3 Normal;

		public VertexPositionNormal(Vector3 position, Vector3 normal)
		{
			Position = position;
			Normal = normal;
		}

		public static readonly VertexElement[] VertexElements =
			new VertexElement[]
			{
				new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
				new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0)
			};
	}
}
