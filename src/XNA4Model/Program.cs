namespace XNA4Model {
	internal static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		private static void Main(string[] args)
		{
			System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.ConsoleTraceListener());
			// the game is disposed once Run returns.
			using (Game1 game = new Game1())
			{
                game.Run();
            }
        }
    }
}
