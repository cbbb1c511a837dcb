namespace XNA4 {

	using Microsoft.Xna.Framework;

	/// <summary>
	/// the game's camera: a position and an orientation, turned and moved about its own axes.
	/// </summary>
	public class Base3DCamera : GameComponent {

		public Vector3 Position;

		Quaternion orientation = Quaternion.Identity;
		float nearPlane;
		float farPlane;

		public Base3DCamera(Game game, float nearPlane, float farPlane) : base(game) {
			this.nearPlane = nearPlane;
			this.farPlane = farPlane;
		}

		/// <summary>
		/// turns the camera about an axis given in its own space.
		/// </summary>
		public void Rotate(Vector3 axis, float angle) {
			GameComponentHelper.Rotate(axis, angle, ref orientation);
		}

		/// <summary>
		/// moves the camera by a distance given in its own space.
		/// </summary>
		public void Translate(Vector3 distance) {
			Position += GameComponentHelper.Translate3D(distance, orientation);
		}

		// both matrices are worked out when read, so they show the latest moves at once.
		public Matrix View {
			get {
				return Matrix.CreateLookAt(Position, Position + GameComponentHelper.Translate3D(Vector3.Forward, orientation),
										   GameComponentHelper.Translate3D(Vector3.Up, orientation));
			}
		}

		public Matrix Projection {
			get {
				return Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, Game.GraphicsDevice.Viewport.AspectRatio,
														   nearPlane, farPlane);
			}
		}
	}

}
