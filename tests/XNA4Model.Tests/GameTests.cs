using System.Linq;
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
        [Fact]
        public void StartLoadsTheContentAndPutsEachSphereOnItsModel()
        {
            using var game = new TestGame();

            Assert.StartsWith("FPS: ", game.Window.Title);
            Assert.Equal(4, game.Nodes.Length);
            foreach (ModelNode node in game.Nodes)
            {
                Assert.Equal(node.Position, node.Sphere.Center);
                Assert.Equal(node.mesh.Meshes[0].BoundingSphere.Radius * node.Scale, node.Sphere.Radius, 3);
            }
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
    }
}
