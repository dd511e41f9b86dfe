/*
 * Builds a cube mesh centred on the origin. Each of the six face normals produces one square made
 * of four vertices and two triangles, and the geometry is then passed to InitializePrimitive.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace rock_a_block
{
    public class CubePrimitive : GeometricPrimitive
    {
        public CubePrimitive(GraphicsDevice graphicsDevice)
            : this(graphicsDevice, 1)
        {
        }

        public CubePrimitive(GraphicsDevice graphicsDevice, float size)
        {
            Vector3[] normals =
            {
                new Vector3( 0, 0,  1),
                new Vector3( 0, 0, -1),
                new Vector3( 1, 0,  0),
                new Vector3(-1, 0,  0),
                new Vector3( 0, 1,  0),
                new Vector3( 0, -1,  0),
            };

            foreach (Vector3 normal in normals)
            {
                // Rotating the normal's components gives one perpendicular axis, and the cross
                // product gives the second; for (0,0,1), side1 is (0,1,0) and side2 is (-1,0,0).
                Vector3 side1 = new Vector3(normal.Y, normal.Z, normal.X);
                Vector3 side2 = Vector3.Cross(normal, side1);

                AddIndex(CurrentVertex + 0);
                AddIndex(CurrentVertex + 1);
                AddIndex(CurrentVertex + 2);
                AddIndex(CurrentVertex + 0);
                AddIndex(CurrentVertex + 2);
                AddIndex(CurrentVertex + 3);

                // Corners are normal ± side1 ± side2 scaled by size/2, so with size 1 the first
                // corner is (0.5,-0.5,0.5) and the cube spans -0.5 to 0.5.
                AddVertex((normal - side1 - side2) * size / 2, normal);
                AddVertex((normal - side1 + side2) * size / 2, normal);
                AddVertex((normal + side1 + side2) * size / 2, normal);
                AddVertex((normal + side1 - side2) * size / 2, normal);
            }

            InitializePrimitive(graphicsDevice);
        }
    }
}
