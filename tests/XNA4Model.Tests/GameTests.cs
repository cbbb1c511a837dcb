using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using XNA4;
using XNA4Model;
using Xunit;

// a MonoGame Game is one per process: the tests that make one run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XNA4Model.Tests
{
    /// <summary>
    /// The program's Game1, started with one frame, with its own Update open to the tests.
    /// </summary>
    class TestGame : Game1
    {
        public TestGame() { RunOneFrame(); }

        public InputHandler Input => (InputHandler)Services.GetService(typeof(InputHandler));
        public ModelNode[] Nodes => Components.OfType<ModelNode>().ToArray();

        public void Press(params Keys[] keys)
        {
            Input.PrevKeyboardState = new KeyboardState();
            Input.CurrentKeyboardState = new KeyboardState(keys);
            Update(new GameTime());
        }

        public void Pad(GamePadTriggers triggers, GamePadButtons buttons)
        {
            Input.CurrentGamePadState = new GamePadState(new GamePadThumbSticks(), triggers, buttons, new GamePadDPad());
            Update(new GameTime());
        }
    }

    public class GameTests
    {
        [DllImport("libSDL2-2.0.so.0")]
        static extern void SDL_PumpEvents();

        // xdotool works the X server's pointer as a person would; the game sees it once SDL has
        // taken in the server's events.
        static void Pointer(string xdotoolArgs)
        {
            Process.Start("xdotool", xdotoolArgs).WaitForExit();
            SDL_PumpEvents();
        }

        [Fact]
        public void StartLoadsTheContentAndPutsEachSphereOnItsModel()
        {
            using var game = new TestGame();

            Assert.StartsWith("FPS: ", game.Window.Title);
            Assert.Equal(4, game.Nodes.Length);
            foreach (ModelNode node in game.Nodes)
            {
                Assert.Equal(node.Position, node.Sphere.Center);
                Assert.Equal(node.model.Meshes[0].BoundingSphere.Radius * node.Scale, node.Sphere.Radius, 3);
            }
            Assert.Null(new ModelNode(game, "").model);
        }

        [Fact]
        public void KeysMoveResetAndTurnTheGroup()
        {
            using var game = new TestGame();
            ModelNode node = game.Nodes[0];

            game.Press(Keys.Up);
            Assert.Equal(new Vector3(0, 50, 0), node.World.Translation);
            game.Press(Keys.Space);
            Assert.Equal(Matrix.Identity, node.World);
            game.Press(Keys.A);
            Assert.Equal(Matrix.CreateRotationY(0.1f), node.World);
        }

        [Fact]
        public void GamePadTriggerPushesTheGroupAndAResetsIt()
        {
            using var game = new TestGame();
            ModelNode node = game.Nodes[0];

            game.Pad(new GamePadTriggers(0f, 1f), new GamePadButtons());
            Assert.Equal(new Vector3(0, 0, -1), node.World.Translation);
            game.Pad(new GamePadTriggers(), new GamePadButtons(Buttons.A));
            Assert.Equal(Matrix.Identity, node.World);
        }

        [Fact]
        public void HeldClickPicksTheModelWhereTheGroupHasMovedIt()
        {
            using var game = new TestGame();
            for (int i = 0; i < 4; i++)
                game.Press(Keys.Up);
            ModelNode node = game.Nodes[0];
            var camera = (Base3DCamera)game.Services.GetService(typeof(Base3DCamera));
            Vector3 shown = game.GraphicsDevice.Viewport.Project(node.Position, camera.Projection, camera.View, node.World);
            Rectangle window = game.Window.ClientBounds;
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);

            Trace.Listeners.Add(listener);
            Pointer($"mousemove {window.X + (int)shown.X} {window.Y + (int)shown.Y} mousedown 1");
            game.Press();
            Pointer("mouseup 1");
            Trace.Listeners.Remove(listener);

            Assert.Contains("selected = 0", log.ToString());
        }
    }
}
