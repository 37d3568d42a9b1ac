/*
 * Sinks a plunger one row each time Update finds that the game engine's check above its current
 * square passes. Each sink plays a sound, adds GameEngine.PlungerScore and moves the checked
 * square down a row. After height successful sinks the plunger marks itself Dead.
 */
namespace Aqualibrium
{
    public class Plunger
    {
        private GameMain game;
        private int x;
        private int y;
        private int tilesToCheck;
        private int height;

		public bool Dead
		{
			get { return m_Dead; }
			set { m_Dead = value; }
		}
		private bool m_Dead;

		public Plunger(GameMain game, int x, int y, int height)
		{
			this.game = game;
			this.x = x;
			this.y = y;
            this.height = height;

            tilesToCheck = 1;
			Dead = false;
		}

		public void Update(Microsoft.Xna.Framework.GameTime gameTime)
		{
            // The distance passed to the check grows by 24 with each sink: it is 24 at first, 48
            // after one sink and 72 after two.
            if (game.gameEngine.CheckAboveSquareState(x, y, 24 * tilesToCheck))
            {
                game.audioManager.PlaySound(AudioManager.Sound.Plunger,
                                            x * 24,
                                            y * 24);

                game.gameEngine.SinkPlunger(x, y);
                ++y;
                ++tilesToCheck;

                --height;
                game.gameEngine.Score += GameEngine.PlungerScore;
                // Dead is set only when height reaches exactly zero, counting down one per sink.
                if (height == 0)
                {
                    Dead = true;
                }
            }
		}
    }
}
