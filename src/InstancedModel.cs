using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace rock_a_block
{
    /// <summary>
    /// A model drawn many times, once for each transform handed to DrawInstances. Only the
    /// NoInstancing technique is used: every instance is a plain draw of each mesh.
    /// </summary>
    public class InstancedModel
    {
        Model model;
        Matrix[] boneTransforms;

        public InstancedModel(Model amodel)
        {
            model = amodel;
        }

        public void Initialize(GraphicsDevice device)
        {
            boneTransforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(boneTransforms);
            foreach (ModelMesh mesh in model.Meshes)
                foreach (BasicEffect effect in mesh.Effects)
                    effect.EnableDefaultLighting();
        }

        public void DrawInstances(Matrix[] instanceTransforms, Matrix view, Matrix projection)
        {
            foreach (Matrix instance in instanceTransforms)
            {
                foreach (ModelMesh mesh in model.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.World = boneTransforms[mesh.ParentBone.Index] * instance;
                        effect.View = view;
                        effect.Projection = projection;
                    }
                    mesh.Draw();
                }
            }
        }
    }
}
