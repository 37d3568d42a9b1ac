/*
 * While Open, each Update may add one droplet of the tap's type at a random cell of a 3-by-12
 * droplet grid, starting at the tap's tile scaled by 24. The droplet is added only if the engine
 * reports that spot clear.
 */
namespace Aqualibrium
{
    class Tap
    {
        private GameMain game;
        public bool Open { get; set; }
        private DropletType type;
        private int x;
        private int y;

        private int dropletXLimit = 3;
        private int dropletYLimit = 12;

        public Tap(GameMain game, DropletType type, int x, int y)
        {
            this.game = game;
            this.type = type;
            this.x = x;
            this.y = y;

            this.Open = false;
        }

        public void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (Open)
            {
                int count = game.gameEngine.Droplets.Count;
                int spaces = game.gameEngine.MaxDroplets - count;

                // A spawn is tried with probability spaces/MaxDroplets. With MaxDroplets 100 and
                // 25 droplets, 75% of calls try; once the cap is reached, none do.
                int chance = game.random.Next(game.gameEngine.MaxDroplets);
                if (chance < spaces)
                {
                    int dx = game.random.Next(dropletXLimit) * Droplet.DropletWidth;
                    int dy = game.random.Next(dropletYLimit) * Droplet.DropletHeight;

                    int px = x * 24 + dx;
                    int py = y * 24 + dy;

                    if (game.gameEngine.CheckDropletWordClear(px, py) == true)
                    {
                        game.gameEngine.Droplets.Add(new Droplet(game, type, px, py));
                    }
                }
            }
        }
    }
}
