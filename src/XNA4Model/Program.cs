namespace XNA4Model {
	internal static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		private static void Main(string[] args)
		{
			// the game is disposed once Run returns.
			using (Game1 game = new Game1())
			{
                game.Run();
            }
        }
    }
}
