using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNA4;
using Xunit;

namespace XNA4Model.Tests
{
    public class ComponentTests
    {
        static GameTime Elapsed(double seconds) => new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));

        [Fact]
        public void FpsCounterCountsOverMoreThanASecondAndCarriesTheRest()
        {
            using var game = new TestGame();
            var counter = new FpsCounter(game);
            int updated = 0;
            counter.Updated += (sender, e) => updated++;

            counter.Update(Elapsed(0.5));
            counter.Update(Elapsed(0.5));
            Assert.Equal(0, updated);
            counter.Update(Elapsed(0.25));
            Assert.Equal(1, updated);
            Assert.Equal(3 / 1.25f, counter.FPS, 3);

            // 0.25 s was carried, so 0.8 s more is past the second.
            counter.Update(Elapsed(0.8));
            Assert.Equal(2, updated);
            Assert.Equal(1 / 1.05f, counter.FPS, 3);
        }

        [Fact]
        public void InputHandlerTakesAPressOnlyOnItsFirstUpdate()
        {
            using var game = new TestGame();
            InputHandler input = game.Input;

            input.PrevKeyboardState = new KeyboardState();
            input.CurrentKeyboardState = new KeyboardState(Keys.Up, Keys.Escape);
            Assert.True(input.IsKeyPressed(Keys.Up));
            Assert.True(input.PauseGame);

            input.PrevKeyboardState = input.CurrentKeyboardState;
            Assert.False(input.IsKeyPressed(Keys.Up));
            Assert.False(input.PauseGame);
        }

        [Fact]
        public void CameraMovesAlongItsOwnAxesAndLooksAhead()
        {
            using var game = new TestGame();
            var camera = (Base3DCamera)game.Services.GetService(typeof(Base3DCamera));

            camera.Translate(Vector3.Forward * 50);
            Assert.Equal(new Vector3(0, 0, 1950), camera.Position);

            camera.Rotate(Vector3.Up, MathHelper.PiOver2);
            camera.Translate(Vector3.Forward * 50);
            Assert.Equal(-50, camera.Position.X, 3);
            Assert.Equal(1950, camera.Position.Z, 3);

            Vector4 ahead = Vector4.Transform(new Vector4(camera.Position + new Vector3(-500, 0, 0), 1),
                                              camera.View * camera.Projection);
            Assert.Equal(0, ahead.X / ahead.W, 3);
            Assert.Equal(0, ahead.Y / ahead.W, 3);
        }

        [Fact]
        public void SphereRendererDrawsTheOutlineInTheGivenColor()
        {
            using var game = new TestGame();
            GraphicsDevice gd = game.GraphicsDevice;
            using var target = new RenderTarget2D(gd, 64, 64);
            Matrix view = Matrix.CreateLookAt(new Vector3(0, 0, 10), Vector3.Zero, Vector3.Up);
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1f, 1f, 100f);
            Matrix world = Matrix.CreateTranslation(0, 0.5f, 0);

            gd.SetRenderTarget(target);
            gd.Clear(Color.Black);
            BoundingSphereRenderer.Render(new BoundingSphere(new Vector3(1.5f, 0, 0), 2), gd, world, view, projection, Color.Red);
            gd.SetRenderTarget(null);
            var pixels = new Color[64 * 64];
            target.GetData(pixels);

            // radius, then center, then world: the circle about Z passes 120 degrees round at
            // (1.5 + 2 cos 120, 0.5 + 2 sin 120, 0).
            Vector3 edge = new Viewport(0, 0, 64, 64).Project(new Vector3(0.5f, 0.5f + 2 * MathF.Sin(MathHelper.Pi / 3), 0),
                                                              projection, view, Matrix.Identity);
            bool found = false;
            for (int y = (int)edge.Y - 1; y <= (int)edge.Y + 1; y++)
                for (int x = (int)edge.X - 1; x <= (int)edge.X + 1; x++)
                    found |= pixels[y * 64 + x] == Color.Red;
            Assert.True(found);
            Assert.Equal(Color.Black, pixels[0]);
        }
    }
}
