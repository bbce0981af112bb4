namespace MysticMayhem
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (Game1 game = new Game1())
            {
                // No gamepad exists here: the keyboard presses a virtual one.
                game.Components.Add(new VirtualGamePad(game));
                game.Run();
            }
        }
    }
#endif
}
