using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace XNA4
{
    /// <summary>
    /// Draws one model. Its own Position, Scale and Rotation are applied first, then the shared
    /// World, View and Projection, which the owner sets each frame.
    /// </summary>
    public class ModelNode : Microsoft.Xna.Framework.DrawableGameComponent 
    {
        public Model model;
        private String name;
        public Vector3 Position;
        public float Scale;
        public Quaternion Rotation;
        public Matrix World = Matrix.Identity;
        public Matrix View;
        public Matrix Projection;
        public bool Toon = false;
        private Effect ToonEffect;
        private Texture2D ToonTexture;
        private BoundingBox volume;
        public BoundingSphere Sphere;

        GraphicsDevice gd;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="game">Owning game</param>
        /// <param name="modelAssetName">Content name of the model</param>
        public ModelNode(Game game, string modelAssetName)
            : this(game, modelAssetName, Vector3.Zero, 1f, Quaternion.Identity, false)
        {
        }

        public ModelNode(Game game, string modelAssetName, Vector3 position, float scale, Quaternion rotate, bool toon)
            : base(game)
        {

            name = modelAssetName;            
            if (game.Content != null && model == null && name != String.Empty)
                model = game.Content.Load<Model>(name);            
            // The toon assets are loaded only when asked for; Draw takes the toon path just when
            // ToonEffect is set.
            if (game.Content != null && toon)
            {
                ToonEffect = game.Content.Load<Effect>("Effect\\Toon");                
                ToonTexture = game.Content.Load<Texture2D>("Effect\\HelicopterTexture");
            }      
            Position = position;
            Scale = scale;
            Rotation = rotate;            
            // Both bounds need the model loaded, and the sphere also reads Position and Scale, so
            // those are assigned first. Without a model both stay empty.
            if (model != null)
            {
                volume = UpdateBoundingBox();
                Sphere = UpdateBoundingSphere();
            }
            System.Diagnostics.Trace.WriteLine("sphere = " + Sphere);

            gd = game.GraphicsDevice;
            BoundingSphereRenderer.InitializeGraphics(gd, 30);
        }

        public override void Initialize()
        {
            base.Initialize();
        }


        public override void Update(GameTime gameTime)
        {               
        }

        /// <summary>
        /// Reads every vertex back from the vertex buffer and takes the per-axis min and max of its
        /// transformed position. It takes the position to be the first three floats of each vertex.
        /// </summary>
        protected BoundingBox UpdateBoundingBox()
        {
            // create box containing the entire model            
            Vector3 modelVertsMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            // Min starts at the largest float and max at the smallest, so the first vertex sets
            // both; with no vertices the box stays inverted.
            Vector3 modelVertsMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            // for each mesh and for each meshpart get vertex and determine max/min for each dimension
            foreach (ModelMesh mesh in model.Meshes)
            {                
                // Stride is in bytes and the float step is stride / 4. With a 32-byte vertex the
                // loop reads floats 0-2, 8-10, 16-18 and so on.
                foreach (ModelMeshPart m in mesh.MeshParts)
                {                    
                    // vertex declaration, which includes the size of a vertex.
                    int vertexStride = m.VertexBuffer.VertexDeclaration.VertexStride;
                    // total number of vertices (NOT triangles)
                    int vertexBufferSize = m.NumVertices * vertexStride;
                    // float array to hold vertex data    
                    float[] vertexData = new float[vertexBufferSize / sizeof(float)];
                    // Get the part's vertices, from its VertexOffset on, using GetData on the VertexBuffer
                    m.VertexBuffer.GetData<float>(m.VertexOffset * vertexStride, vertexData, 0, vertexData.Length, sizeof(float));
                    // iterate through vertices 
                    for (int i = 0; i < vertexBufferSize / sizeof(float); i += vertexStride / sizeof(float))
                    {
                        // Transform our vertex's position from model to world space.
                        Vector3 transformedPos = Vector3.Transform(new Vector3(vertexData[i], vertexData[i + 1], vertexData[i + 2]), World);
                        // Update our min and max vertices.
                        modelVertsMin = Vector3.Min(modelVertsMin, transformedPos);
                        modelVertsMax = Vector3.Max(modelVertsMax, transformedPos);
                    }
                }
            }
            return new BoundingBox(modelVertsMin, modelVertsMax);            
        }
        /// <summary>
        /// Merges the spheres of all meshes, then moves the result to Position and scales the
        /// radius. The merged center is dropped, so the model is taken to be centered on its
        /// origin.
        /// </summary>
        protected BoundingSphere UpdateBoundingSphere()
        {
            BoundingSphere sphere = new BoundingSphere();
            foreach(ModelMesh m in model.Meshes)
            {

                // A zero radius marks the sphere as still empty, so the first mesh's sphere is
                // copied rather than merged with the empty one.
                if (sphere.Radius == 0)
                    sphere = m.BoundingSphere;
                else
                    sphere = BoundingSphere.CreateMerged(sphere, m.BoundingSphere);

            }
            sphere.Center = Position;
            // Example: a merged radius of 12 with Scale 20 gives 240.
            sphere.Radius = sphere.Radius * Scale;
            return sphere;
        }



        public override void Draw(GameTime gameTime)
        {
            // Without a model nothing is drawn, not even the sphere.
            if (model == null) return;
            // if not using BasicEffect to get the correct transforms,
            // SDK sample models is a more complex model which gets the transforms
            // as per the example in the howto              
            Matrix[] transforms = new Matrix[model.Bones.Count];
            // Absolute transforms place every bone relative to the model root; both paths index
            // them by ParentBone.Index.
            model.CopyAbsoluteBoneTransformsTo(transforms);

            // draw the model. A model can have multiple meshs, so loop
            if (ToonEffect != null)
            {
                foreach (ModelMesh mesh in model.Meshes)
                {
                    Effect[] sharedEffects = mesh.MeshParts.Select(part => part.Effect).ToArray();
                    foreach (ModelMeshPart meshPart in mesh.MeshParts)
                    {
                        // This replaces the part's effect on the Model itself. ContentManager
                        // hands out one instance per asset name, so the parts' own effects are
                        // put back after the draw for other nodes loaded from the same asset.
                        meshPart.Effect = ToonEffect;
                        // Row vectors, applied left to right: bone, scale, rotation, move to
                        // Position, then the shared World.
                        ToonEffect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * Matrix.CreateScale(Scale) *
                                                             Matrix.CreateFromQuaternion(Rotation) *
                                                             Matrix.CreateTranslation(Position) *
                                                             World);

                        // All of these parameters might produce a warning
                        // when set, because most toon effects (like this one)
                        // can ignore some parameters.

                        ToonEffect.Parameters["View"].SetValue(View);
                        ToonEffect.Parameters["Projection"].SetValue(Projection);

                        // The WorldInverseTranspose matrix lets us calculate the
                        // correct amount of light hitting the mesh, regardless
                        // of where the mesh is.

                        ToonEffect.Parameters["WorldInverseTranspose"].
                            SetValue(Matrix.Transpose(Matrix.Invert(transforms[mesh.ParentBone.Index] * Matrix.CreateScale(Scale) *
                                                             Matrix.CreateFromQuaternion(Rotation) *
                                                             Matrix.CreateTranslation(Position) *
                                                             World)));

                        ToonEffect.Parameters["Texture"].SetValue(ToonTexture);
                    }
                    mesh.Draw();
                    for (int i = 0; i < sharedEffects.Length; i++)
                        mesh.MeshParts[i].Effect = sharedEffects[i];
                }
            }
            else
            {
                foreach (ModelMesh mesh in model.Meshes)
                {
                    // The foreach casts each effect, so every effect on these meshes must be a
                    // BasicEffect or the cast throws.
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.EnableDefaultLighting();
                        effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(Scale) *
                                       Matrix.CreateFromQuaternion(Rotation) *
                                       Matrix.CreateTranslation(Position) * World;
                        effect.View = View;
                        effect.Projection = Projection;
                    }
                    mesh.Draw();
                }
                
            }
            DrawBoundingBox();
            
        }
        public virtual void DrawBoundingBox()
        {            
            // The sphere already sits at Position, so only World is applied here, not the node's
            // own scale and rotation.
            BoundingSphereRenderer.Render(Sphere, gd, World, View, Projection, Color.White);
        }
    }
}
