/*
 * Moves a door between a closed and an open tile position by handing the motion to a MotionSquare,
 * and keeps the map tile at the closed position in step. Positions arrive in tiles and are also
 * stored in pixels at 24 per tile, because the pixel values are what MotionSquare's position is
 * compared against. Open and Close can interrupt each other: each new motion starts from wherever
 * the current one has reached.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Aqualibrium
{
	public class Door
	{
		private GameMain game;
		
		private int buttonX;
		private int buttonY;
		private int doorClosedX;
		private int doorClosedY;
		private int doorOpenX;
		private int doorOpenY;
		
		private int startX, startY, endX, endY;
		
		private int x, y;
		private MotionSquare motionSquare = null;
		
		public Door(GameMain game, int buttonX, int buttonY, int startX, int startY, int endX, int endY)
		{
			this.game = game;
			this.buttonX = buttonX;
			this.buttonY = buttonY;
			
			this.doorClosedX = startX;
			this.doorClosedY = startY;
			this.doorOpenX = endX;
			this.doorOpenY = endY;
			
			this.startX = startX * 24;
			this.startY = startY * 24;
			this.endX = endX * 24;
			this.endY = endY * 24;
			
			x = this.startX;
			y = this.startY;
		}
		
		public bool ButtonMatches(int x, int y)
		{
			if(buttonX == x && buttonY == y)
				return true;
			else
				return false;
		}
		
		/// <summary>
		/// While the door is short of the open position, a Blank closed tile is set back to Door.
		/// Only when the motion ends exactly at the open position is it cleared to Blank, and the
		/// finished motion is then dropped.
		/// </summary>
		public void Update(GameTime gameTime)
		{
			if(motionSquare != null)
			{
				motionSquare.Update(gameTime);
				if(motionSquare.X != endX || motionSquare.Y != endY)
				{
					if(game.gameEngine.GetMapSquare(doorClosedX, doorClosedY) == TileManager.MapItem.Blank)
					{
						game.gameEngine.SetMapSquare(doorClosedX, doorClosedY, TileManager.MapItem.Door);
					}
				}
				
				if(motionSquare.Dead)
				{
					if(motionSquare.X == endX && motionSquare.Y == endY)
					{
						if(game.gameEngine.GetMapSquare(doorClosedX, doorClosedY) == TileManager.MapItem.Door)
						{
							game.gameEngine.SetMapSquare(doorClosedX, doorClosedY, TileManager.MapItem.Blank);
						}
					}
					motionSquare = null;
				}
			}
		}
		
		/// <summary>
		/// Resumes from a running motion's position; a door already fully open gets no new motion.
		/// </summary>
		public void Open()
		{
			int x = startX, y = startY;
			
			if(motionSquare != null)
			{
				x = motionSquare.X;
				y = motionSquare.Y;
				motionSquare = null;
			}
			
			if(x == endX && y == endY)
			{
			}
			else
				motionSquare = new MotionSquare(game, x, y, startX, startY, endX, endY, false, true, false, true, TileManager.MapItem.Door);
		}
		
		public void Close()
		{
			int x = endX, y = endY;
			
			if(motionSquare != null)
			{
				x = motionSquare.X;
				y = motionSquare.Y;
				motionSquare = null;
			}
			
			if(x == startX && y == startY)
			{
			}
			else
				motionSquare = new MotionSquare(game, x, y, endX, endY, startX, startY, true, false, true, false, TileManager.MapItem.Door);
		}
	}
}
