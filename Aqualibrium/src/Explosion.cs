/*
 * Emits particles from a 24-by-24 area for a fixed number of updates, each update taking a random
 * colour from the supplied palette. The fountain types launch two particles per update with upward
 * speed -4, while Spray launches one in a random direction. Once ticks reaches zero, the next
 * Update marks it dead. An explosion made with ticks n therefore emits on n + 1 updates, e.g. 3
 * for ticks 2.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Aqualibrium
{
	public class Explosion
	{
		public enum Type 
		{
			Fountain, ExpandedFountain, AlphaFountain, Spray
		}
		
		GameMain game;
		int x, y;
		Color[] cols;
		
		Type type;
		int ticks;
		bool dead = false;
		
		public bool Dead { get { return dead; } }
		
		public Explosion(GameMain game, Type type, int ticks, int x, int y, Color[] cols)
		{
			this.game = game;
			this.type = type;
			this.ticks = ticks;
			this.x = x;
			this.y = y;
			this.cols = cols;
			dead = false;
		}

		public void Update(GameTime gameTime)
		{
			if(dead)
				return;
			
			Color col = cols[game.random.Next(0, cols.Length)];
			
			switch(type)
			{
			case Type.Fountain: 
				case Type.ExpandedFountain: 
				case Type.AlphaFountain: 
				for(int i = 0; i < 2; i++)
				{
					int offsetX;
					int offsetY;
					double xVel;
					double yVel = -4;
					
					if(type == Type.ExpandedFountain)
					{
						// Particles start on the left or right edge of the square. Left ones start
						// 4 pixels further out and get a speed from -4.0 to -0.001; right ones get
						// 0 to 3.999.
						offsetX = game.random.Next(0, 2) * 24;
						offsetY = game.random.Next(0, 24);
						if(offsetX == 0)
						{
							xVel = Convert.ToDouble(game.random.Next(-4000, 0)) / 1000;
							offsetX -= 4;
						}
						else
							xVel = Convert.ToDouble(game.random.Next(0, 4000)) / 1000;
						yVel = -4;
					}
					else
					{
						offsetX = game.random.Next(0, 24);
						offsetY = game.random.Next(0, 24);
						// Next(-4000, 4000) / 1000 gives a speed from -4.0 to 3.999 in steps of
						// 0.001.
						xVel = Convert.ToDouble(game.random.Next(-4000, 4000)) / 1000;
						yVel = -4;
					}
					
					Particle.Type partType;
					switch(game.random.Next(0, 3))
					{
					case 0:
						partType = Particle.Type.SmallDot;
						break;
					case 1:
						partType = Particle.Type.LargeDot;
						break;
					case 2:
						partType = Particle.Type.RotatingLargeDot;
						break;
					default:
					case 3:
						partType = Particle.Type.Star;
						break;
					}
					
					int alphaDist = 0;
					// AlphaFountain is the only fountain type that passes a non-zero last
					// argument, -8.
					if(type == Type.AlphaFountain)
						alphaDist = -8;
					
					game.gameEngine.AddParticle(
						new AlphaAccelerationParticle(game, 
						x + offsetX, y + offsetY,
						partType, Particle.Conduct.Neutral, 
						col,
						xVel, yVel, 
						0, 0.4, alphaDist)
					);
				}
				break;
			case Type.Spray: 
				// Spray particles start anywhere in the square, with both speeds drawn
				// independently from -4.0 to 3.999.
				int offX = game.random.Next(0, 24);
				int offY = game.random.Next(0, 24);
				
				double velX = Convert.ToDouble(game.random.Next(-4000, 4000)) / 1000;
				double velY = Convert.ToDouble(game.random.Next(-4000, 4000)) / 1000;
				
				Particle.Type pType;
				switch(game.random.Next(0, 4))
				{
				case 0:
					pType = Particle.Type.SmallDot;
					break;
				case 1:
					pType = Particle.Type.LargeDot;
					break;
				case 2:
					pType = Particle.Type.RotatingLargeDot;
					break;
				default:
				case 3:
					pType = Particle.Type.Star;
					break;
				}
					
					game.gameEngine.AddParticle(
						new AlphaAccelerationParticle(game, 
						x + offX, y + offY,
						pType, Particle.Conduct.Neutral, 
						col,
						velX, velY, 
						0, 0, -8)
					);
				break;
			}
			
			if(ticks > 0)
				ticks--;
			else
				dead = true;
		}
	}
}
