/*
 * A grid tile at (x, y) that breaks once CheckAboveSquareState(x, y, 2) reports true: it plays a
 * sound, removes the tile from the engine, adds PinkTileScore and starts a spray explosion, and it
 * reports Dead only after that explosion finishes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Aqualibrium
{
    public class PinkTile
    {
        GameMain game;

        int x, y;

        DeadState deadState;

        Explosion explosion;

        public bool Dead
        {
            get { return deadState == DeadState.Dead; }
        }

        public enum DeadState
        {
            NotDead,
            Dying,
            Dead
        }

        public PinkTile(GameMain game, int x, int y)
        {
            this.game = game;
            this.x = x;
            this.y = y;

            deadState = DeadState.NotDead;
        }

        public void Update(GameTime gameTime)
        {
            // The NotDead test makes this fire only once; x * 24 and y * 24 turn grid cells into
            // pixel positions for the sound and the explosion.
            if (game.gameEngine.CheckAboveSquareState(x, y, 2) && deadState == DeadState.NotDead)
            {
                deadState = DeadState.Dying;
                game.audioManager.PlaySound(AudioManager.Sound.PinkTileExplode, x * 24, y * 24);

                game.gameEngine.DestroyTile(x, y);
                game.gameEngine.Score += GameEngine.PinkTileScore;

                explosion = new Explosion(game, Explosion.Type.Spray, 6, x * 24, y * 24, new Color[] { new Color(187, 119, 119) });
            }

            if (deadState == DeadState.Dying)
            {
                // explosion is only used in the Dying state, which is entered only after it has
                // been created above.
                explosion.Update(gameTime);

                if (explosion.Dead)
                {
                    deadState = DeadState.Dead;
                }
            }
        }
    }
}
