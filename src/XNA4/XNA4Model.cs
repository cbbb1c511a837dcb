/*
 * InputHandler snapshots player one's gamepad, the keyboard and the mouse on each Update, keeping
 * the previous frame's state so that edge checks can tell a fresh press from a held one.
 * FpsCounter looks up InputHandler from the game's services when it is constructed, toggles
 * on-screen display with F, averages frame counts over roughly one-second windows, raises Updated
 * after each window and writes the rate to the window title. GameComponentHelper turns quaternions
 * about local axes and turns offsets into world space.
 */
namespace XNA4 {

	using System;

	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;


	internal class InputHandler : GameComponent {

		public GamePadState			CurrentGamePadState;
		public GamePadState			PrevGamePadState;
		public KeyboardState		CurrentKeyboardState;
		public KeyboardState		PrevKeyboardState;
		public MouseState			CurrentMouseState;
		public MouseState			PrevMouseState;

		Point prevMouseLocation;
		Vector2 mouseMoved;
		public Vector2 MouseMoved {
			get { return mouseMoved; }
		}

		public InputHandler(Game game) : base(game) {
			this.Enabled = true;
		}
		public override void Update(GameTime gameTime) {

			PrevGamePadState = CurrentGamePadState;
			this.CurrentGamePadState = GamePad.GetState(PlayerIndex.One);

			PrevKeyboardState = CurrentKeyboardState;
			CurrentKeyboardState = Keyboard.GetState();

			PrevMouseState = CurrentMouseState;
			CurrentMouseState = Mouse.GetState();
			// Previous minus current, so moving the mouse right from X 100 to 105 gives X = -5.
			mouseMoved = new Vector2(PrevMouseState.X - CurrentMouseState.X, PrevMouseState.Y - CurrentMouseState.Y);
			prevMouseLocation = new Point(CurrentMouseState.X, CurrentMouseState.Y);

		}

		public bool IsKeyPressed(Keys key) {
			// True only on the first frame the key is down; holding it gives false from the next
			// Update on.
			return (CurrentKeyboardState.IsKeyDown(key) && PrevKeyboardState.IsKeyUp(key));
		}
		public bool IsKeyDown(Keys key) {
			return CurrentKeyboardState.IsKeyDown(key);
		}

		/// <summary>
		/// Edge-triggered like IsKeyPressed, so holding Escape, Back or Start pauses once rather
		/// than every frame.
		/// </summary>
		public bool PauseGame {
			get {
				return (IsKeyPressed(Keys.Escape) ||
						(CurrentGamePadState.Buttons.Back == ButtonState.Pressed && PrevGamePadState.Buttons.Back == ButtonState.Released) ||
						(CurrentGamePadState.Buttons.Start == ButtonState.Pressed && PrevGamePadState.Buttons.Start == ButtonState.Released));
			}
		}
	}

	/// <summary>
	/// This is a game component that implements IUpdateable.
	/// </summary>
	public class FpsCounter : DrawableGameComponent {

		public float FPS { get { return fps; } }

		Game	game;
		float	updateInterval = 1.0f;
		float	timeSinceLastUpdate = 0.0f;
		float	framecount = 0.0f;
		float	fps = 0.0f;

		bool	drawFPS = false;

		SpriteBatch		spriteBatch;
		InputHandler	input;
		SpriteFont		font;

		public FpsCounter(Game game)
			: base(game) {
			this.Enabled = true;
			this.game = game;

			// If no InputHandler was added to the services before this constructor ran, input
			// stays null and the F toggle is skipped.
			input = (InputHandler)game.Services.GetService(typeof(InputHandler));
		}

		protected override void LoadContent() {
			spriteBatch = new SpriteBatch(GraphicsDevice);
			font = game.Content.Load<SpriteFont>(@"Font\Font1");
		}

		public override void Update(GameTime gameTime) {
			base.Update(gameTime);

			if (input != null && input.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F))
				drawFPS = !drawFPS;

			float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

			framecount++;
			timeSinceLastUpdate += elapsed;

			// With 1/60 s frames, the 61st frame brings the total to about 1.0167 s, so fps = 61 /
			// 1.0167 ≈ 60 and about 0.0167 s carries into the next window.
			if (timeSinceLastUpdate > updateInterval) {
				fps = framecount / timeSinceLastUpdate;

				framecount = 0;
				timeSinceLastUpdate -= updateInterval;

				if (Updated != null)
					Updated(this, new EventArgs());
			}

		}

		public event EventHandler<EventArgs> Updated;

		public sealed override void Draw(GameTime gameTime) {

			// the fps always goes to the title; on screen only after pressing f
			base.Game.Window.Title = "FPS: " + fps.ToString();
			
			if (drawFPS) {
				spriteBatch.Begin();
				spriteBatch.DrawString(font, fps.ToString(), Vector2.One, Color.White);
				spriteBatch.End();
			}
		}
	}

	/// <summary>
	/// helper class that handles orientation
	/// </summary>
	public static class GameComponentHelper {

		/// <summary>
		/// rotates the quaternion about an axis given in its local space
		/// </summary>
		public static void Rotate(Vector3 axis, float angle, ref Quaternion rotation) {
			// The axis is first carried from local space into world space by the current rotation;
			// the result is renormalized so repeated turns keep unit length.
			axis = Vector3.Transform(axis, Matrix.CreateFromQuaternion(rotation));
			rotation = Quaternion.Normalize(Quaternion.CreateFromAxisAngle(axis, angle) * rotation);
		}
		public static Vector3 Translate3D(Vector3 distance, Quaternion rotation) {
			return Vector3.Transform(distance, Matrix.CreateFromQuaternion(rotation));
		}
		public static Vector3 Translate3D(Vector3 distance) {
			// The identity rotation leaves the vector unchanged.
			return Vector3.Transform(distance, Matrix.CreateFromQuaternion(Quaternion.Identity));
		}
	}

}
