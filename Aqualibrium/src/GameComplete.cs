/*
 * Screen state whose load, startup, shutdown and update hooks do nothing; Draw only clears the
 * device to black and opens and closes an empty sprite batch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Aqualibrium
{
	public class GameComplete
	{
		private GameMain game;
		
		public GameComplete(GameMain game)
		{
			this.game = game;
		}
		
		public void LoadContent()
		{
		}
		
		public void Startup()
		{
		}
		
		public void Shutdown()
		{
		}
		
		public void Update(GameTime gameTime)
		{
		}
		
		public void Draw(GameTime gameTime)
		{
			GraphicsDeviceManager graphics = game.graphics;
			SpriteBatch spriteBatch = game.spriteBatch;
			
			graphics.GraphicsDevice.Clear(Color.Black);
			
			spriteBatch.Begin();
			
			spriteBatch.End();
		}
	}
}
