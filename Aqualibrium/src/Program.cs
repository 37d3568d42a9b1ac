/*
 * Creates the game, runs its loop and disposes it on exit.
 */
namespace Aqualibrium
{
    public static class Program
    {
        public static void Main()
        {
            using (GameMain game = new GameMain())
                game.Run();
        }
    }
}
