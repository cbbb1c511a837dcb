/*
 * Loads four ModelNode components and moves them together as one group, driven by keyboard or
 * gamepad input, while a camera component supplies View and Projection. Each Update first does
 * mouse picking, then applies input to the shared group state (position, velocity, yaw, pitch),
 * then writes one World matrix and the camera matrices into every node before base.Update runs the
 * components. Picking casts a ray from the mouse cursor through the camera and tests it against
 * each node's sphere, moved by that same World. Drawing only clears the screen; the components
 * draw themselves.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using XNA4;
using System.Diagnostics;
namespace XNA4Model
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        static InputHandler inputs;
        static FpsCounter fpsCounter;
        static Base3DCamera camera;
        /// <summary>
        /// Fixed at four slots, and Update and CheckMouseClick visit every slot without a null
        /// check, so all four must be filled in Initialize before the first Update.
        /// </summary>
        ModelNode[] modelList = new ModelNode[4];
        /// <summary>
        /// These group values are shared by every node, so all models move and turn together around
        /// the group origin rather than one at a time.
        /// </summary>
        Vector3 modelPosition = Vector3.Zero;
        float modelRotation = 0.0f;
        float modelRotationPitch = 0.0f;
        Vector3 modelVelocity = Vector3.Zero;
        Vector3 cameraPosition = new Vector3(0, 0, 2000f);

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";             
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            inputs = new InputHandler(this);
            Components.Add(inputs);
            // InputHandler is registered under its type in Services as well as added as a
            // component.
            Services.AddService(typeof(InputHandler), inputs);

            fpsCounter = new FpsCounter(this);
            Components.Add(fpsCounter);

            camera = new Base3DCamera(this, 1.0f, 10000.0f);
            camera.Position = cameraPosition;
            Components.Add(camera);
            Services.AddService(typeof(Base3DCamera), camera);

            // ModelNode loads its model and builds its sphere inside the constructor, using
            // Content and GraphicsDevice, so nodes are created here rather than in the Game1
            // constructor. Scales range from 0.1 to 20, and each scales its node's sphere radius
            // too; Pi radians about Up is a half turn.
            modelList[0] = new ModelNode(this, "Model\\p1_wedge", new Vector3(0f, -150f, 0f), 0.1f,
                Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.Pi), false);
            Components.Add(modelList[0]);

            modelList[1] = new ModelNode(this, "Model\\airplane2", new Vector3(-400f,0f,0f), 20f,
                Quaternion.Identity, false);
            Components.Add(modelList[1]);

            modelList[2] = new ModelNode(this, "Model\\cactus", new Vector3(400f, 0f, 0f), 1f,
                                         Quaternion.Identity, false);
            Components.Add(modelList[2]);

            modelList[3] = new ModelNode(this, "Model\\starfish", new Vector3(0f, 300f, 0f), 10f,
                                         Quaternion.Identity,false);
            Components.Add(modelList[3]);
            IsMouseVisible = true;
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// This runs on every frame the left button reads as pressed, not only on the press, so
        /// holding the button logs the selection repeatedly.
        /// </summary>
        private void CheckMouseClick()
        {
            MouseState mouseState = Mouse.GetState();            
            if(mouseState.LeftButton == ButtonState.Pressed)
            {
                Ray pickRay = GetPickRay();
                int selected = -1;
                // Starting at Single.MaxValue lets the first hit always win, and selected stays -1
                // if no sphere is hit. For example, hits at 1800 on node 1 and 1500 on node 3
                // leave node 3 selected.
                float selectedDistance=Single.MaxValue;
                for(int i=0; i < modelList.Length; i++)
                {
                    // Sphere is set once in the ModelNode constructor from the node's Position and
                    // Scale; the group's World moves it to where the model is drawn.
                    BoundingSphere sphere = modelList[i].Sphere.Transform(modelList[i].World);
                    // Intersects returns null on a miss, otherwise a distance along the normalized
                    // ray in world units.
                    float? distance = pickRay.Intersects(sphere);
                    if(distance !=null)
                    {
                        // The strict less-than keeps the lower index when two distances tie.
                        if(distance <selectedDistance)
                        {
                            selected = i;
                            selectedDistance = (float)distance;
                        }
                    }
                }
                if(selected > -1)
                    System.Diagnostics.Trace.WriteLine("selected = " + selected.ToString());
            }
        }

        private Ray GetPickRay()
        {
            MouseState mouseState = Mouse.GetState();
            int mouseX = mouseState.X;
            int mouseY = mouseState.Y;
            // Screen depth 0 and 1 are the near and far planes; unprojecting both gives two world
            // points under the cursor.
            Vector3 nearPoint = new Vector3(mouseX, mouseY, 0);
            Vector3 farPoint = new Vector3(mouseX, mouseY, 1);

            // An identity world matrix makes Unproject return world-space points, matching the
            // world-space spheres tested in CheckMouseClick.
            Matrix worldMatrix = Matrix.Identity;            
            Vector3 nearVector = GraphicsDevice.Viewport.Unproject(nearPoint, camera.Projection, camera.View,
                                                                   worldMatrix);
            Vector3 farVector = GraphicsDevice.Viewport.Unproject(farPoint, camera.Projection, camera.View,
                                                                   worldMatrix);
            Vector3 direction = farVector - nearVector;
            // Normalizing makes the distances from Intersects comparable across models.
            direction.Normalize();
            return new Ray(nearVector, direction);
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Allows the game to exit
            
            if(GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();
            // Picking runs before the new World is written, so it tests the transform that was
            // drawn last frame.
            CheckMouseClick();
            UpdateInput();
            // Velocity is applied once per Update call and then decays by 5%, without scaling by
            // elapsed time: 10 becomes 9.5, then 9.025.
            modelPosition += modelVelocity;
            modelVelocity *= 0.95f;
            foreach (ModelNode model in modelList)
            {
                // Yaw, then pitch, then translation; ModelNode.Draw puts its own scale, rotation
                // and position before this World, so the group turns about its origin.
                model.World = Matrix.CreateRotationY(modelRotation) * Matrix.CreateRotationX(modelRotationPitch) *
                              Matrix.CreateTranslation(modelPosition);
                model.View = camera.View;
                model.Projection = camera.Projection;
            }            
            base.Update(gameTime);
        }


        protected void UpdateInput()
        {
            // For the camera keys this is the distance per frame while held; for the arrow keys it
            // is the distance per IsKeyPressed hit.
            float speed = 50f;
            if (inputs.PauseGame)
            {
                Exit();
            }
            if (inputs.IsKeyDown(Keys.NumPad4))
                camera.Rotate(Vector3.Up, 0.01f);
            if (inputs.IsKeyDown(Keys.NumPad6))
                camera.Rotate(Vector3.Up, -0.01f);
            if (inputs.IsKeyDown(Keys.NumPad8))
                camera.Translate(Vector3.Forward * speed);
            if (inputs.IsKeyDown(Keys.NumPad2))
                camera.Translate(Vector3.Backward * speed);
            // This else-if chain applies at most one of Up, Down, Right, Left or Space per Update,
            // checked in that order.
            if (inputs.IsKeyPressed(Keys.Up))
            {
                modelPosition += Vector3.Up * speed;                
                System.Diagnostics.Trace.WriteLine("modelPosition=" + modelPosition);    
                
            }
            else if (inputs.IsKeyPressed(Keys.Down))
            {
                modelPosition += Vector3.Down * speed;
                System.Diagnostics.Trace.WriteLine("modelPosition=" + modelPosition);
            }
            else if (inputs.IsKeyPressed(Keys.Right))
            {
                modelPosition += Vector3.Right * speed;
                System.Diagnostics.Trace.WriteLine("modelPosition=" + modelPosition);

            }
            else if (inputs.IsKeyPressed(Keys.Left))
            {
                modelPosition += Vector3.Left * speed;
                System.Diagnostics.Trace.WriteLine("modelPosition=" + modelPosition);

            }
            else if(inputs.IsKeyPressed(Keys.Space))
            {
                // Space resets pitch as well, while gamepad A below leaves pitch unchanged.
                modelPosition = Vector3.Zero;
                modelVelocity = Vector3.Zero;
                modelRotation = 0f;
                modelRotationPitch = 0f;
            }
            // Also an else-if chain: only one of A, D, W, S turns the group per Update, by 0.1
            // radians.
            if (inputs.IsKeyDown(Keys.A))
            {
                modelRotation += 0.1f;
            }
            else if (inputs.IsKeyDown(Keys.D))
            {
                modelRotation -= 0.1f;
            }
            else if(inputs.IsKeyDown(Keys.W))
            {
                modelRotationPitch += 0.1f;
            }
            else
            {
                if(inputs.IsKeyDown(Keys.S))
                {
                    modelRotationPitch -= 0.1f;
                }
            }
            GamePadState gamePadState = inputs.CurrentGamePadState;
            if(gamePadState.IsConnected)
            {
                // Full left stick (X = -1) adds 0.1 radians of yaw per Update.
                modelRotation -= gamePadState.ThumbSticks.Left.X * 0.1f;
                Vector3 addVector = Vector3.Zero;
                // Convert the model's (now acceletating) direction,               
                addVector.X = -(float)Math.Sin(modelRotation);
                // At yaw 0 this gives (0, 0, -1), which is Vector3.Forward. Scaled by the trigger
                // (0 to 1) and added to velocity, then damped in Update: at full trigger the
                // velocity settles where v = 0.95(v + 1), so v = 19 and the position step is 20
                // units per frame.
                addVector.Z = -(float)Math.Cos(modelRotation);
                addVector *= gamePadState.Triggers.Right;
                modelVelocity += addVector;
                // Both motors follow the right trigger, and the value is set on every Update while
                // the pad is connected, so releasing the trigger stops the vibration.
                GamePad.SetVibration(PlayerIndex.One, gamePadState.Triggers.Right, gamePadState.Triggers.Right);                
                if(gamePadState.Buttons.A == ButtonState.Pressed)
                {
                    modelPosition = Vector3.Zero;
                    modelVelocity = Vector3.Zero;
                    modelRotation = 0f;                    
                }
                    
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // The clear must come before base.Draw so the components render onto the fresh frame.
            GraphicsDevice.Clear(Color.CornflowerBlue);

            base.Draw(gameTime);
        }
    }
}
