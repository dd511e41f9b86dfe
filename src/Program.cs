namespace rock_a_block
{
	#if WINDOWS || XBOX
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main(string[] args)
		{
			using (PlatformerGame game = new PlatformerGame())
			{
				game.Run();
			}
		}
	}
	#endif
}
