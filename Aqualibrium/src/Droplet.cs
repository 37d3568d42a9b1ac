/*
 * Simulates one liquid droplet as an 8-by-2 pixel block drawn straight into the engine's main
 * colour buffer. Each Update first lets the engine process the droplet. It then falls if the space
 * below is clear or else tries one random side, and redraws only when its position or colour
 * changed. Blue and yellow droplets can turn green on contact, and acid droplets can climb and
 * emit rising particles. DropletColor maps a type and a phase from 0 to 3 to a shade.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Aqualibrium
{	
	public class Droplet
	{
		public const int DropletWidth = 8, DropletHeight = 2;
		
		private GameMain game;
		private Color color;
		
		private Rectangle rect;
		private int x, y;
		private DropletType type;
		private bool dead;
		
		public DropletType Type { get { return type; } }
		
		public int X { get { return x; } set { x = value; } }
		public int Y { get { return y; } set { y = value; } }
		
		public bool Dead { get { return dead; } set { dead = value; } }
		
		public Rectangle Rect { get { return rect; } }
		
		/// <summary>
		/// Updates left before a resting acid droplet emits its next particle.
		/// </summary>
		int particleCountdown = 0;
		
		public Droplet(GameMain game, DropletType type, int x, int y)
		{
			this.game = game;
			this.type = type;
			this.x = x;
			this.y = y;
			
			this.Dead = false;
			
			this.color = Color.White;
			
			this.rect = new Rectangle(X, Y, DropletWidth, DropletHeight);
		}
		
		public void Draw(GameTime gameTime)
		{
			game.gameEngine.MainArea.WriteDroplet(rect, color);
		}
		
		/// <summary>
		/// Blue turns green next to yellow or green, and yellow turns green next to blue or green;
		/// it returns true only when it converts.
		/// </summary>
		private bool DoGreenChangeCheck(DropletType adjacent)
		{
			switch(type)
			{
			case DropletType.Blue:
				if(adjacent == DropletType.Yellow || adjacent == DropletType.Green)
				{
					type = DropletType.Green; return true;
				}
				break;
			case DropletType.Yellow:
				if(adjacent == DropletType.Blue || adjacent == DropletType.Green)
				{
					type = DropletType.Green; return true;
				}
				break;
			}
			
			return false;
		}
		
		//return true if dead, false otherwise
		public bool Update(GameTime gameTime)
		{
			// Runs first so the engine can mark the droplet dead before it moves; a dead droplet
			// erases its block and returns true.
			game.gameEngine.ProcessDroplet(this);
			
			if(dead)
			{
				game.gameEngine.MainArea.WriteDroplet(rect, Color.Black);
				return true;
			}
			else
			{
				int oldX = x;
				int oldY = y;
				Color oldColor = color;
				
				//fall down
				if(game.gameEngine.CheckDropletWordClear(x, y + DropletHeight))
				{
					y += DropletHeight;
					
					// A falling droplet takes a random shade phase 0–3 each step, while a resting
					// one uses phase 0.
					color = DropletColor.GetColor(type, game.random.Next(4));
				}
				else
				{
					color = DropletColor.GetColor(Type, 0);
					
					// Only one side is tried per update, chosen at random. Acid climbs only in the
					// right-hand branch, when that side is blocked.
					switch(game.random.Next(2))
					{
					case 0:
						if(game.gameEngine.CheckDropletWordClear(x - DropletWidth, y))
						{
							x -= DropletWidth;
						}
						break;
					case 1:
						if(game.gameEngine.CheckDropletWordClear(x + DropletWidth, y))
						{
							x += DropletWidth;
						}
						else if(type == DropletType.Acid && game.gameEngine.CheckDropletWordClear(x, y - DropletHeight))
						{
							y -= DropletHeight;
						}
						break;
					}
					
					if(type == DropletType.Acid)
					{
						if(particleCountdown == 0)
						{
							game.gameEngine.AddParticle(new AlphaAccelerationParticle(game,
								x + (DropletWidth / 2), y - 8, 
								Particle.Type.SmallDot, Particle.Conduct.Neutral, 
								DropletColor.GetColor(Type, 3),
								0, Convert.ToDouble(game.random.Next(-4, 0)) / 2, 
								0, 0, -16));
							
							// Next(1, 3) yields 1 or 2, so the gap is 60 or 120 updates.
							particleCountdown = ((game.random.Next(1, 3)) * (60));
						}
						else
						{
							particleCountdown--;
						}
					}
				}
				
				if(type == DropletType.Blue || type == DropletType.Yellow)
				{
					// A 1-in-8 chance per update. Neighbours are checked left, right, above, then
					// below, and the first one that converts the droplet ends the search.
					if(game.random.Next(8) == 4)
					{
						DropletType otherType;
						
						game.gameEngine.CheckDropletWord(x - DropletWidth, y, out otherType);
						if(!DoGreenChangeCheck(otherType))
						{
							game.gameEngine.CheckDropletWord(x + DropletWidth, y, out otherType);
							if(!DoGreenChangeCheck(otherType))
							{
								game.gameEngine.CheckDropletWord(x, y - DropletHeight, out otherType);
								if(!DoGreenChangeCheck(otherType))
								{
									game.gameEngine.CheckDropletWord(x, y + DropletHeight, out otherType);
									DoGreenChangeCheck(otherType);
								}
							}
						}
					}
				}
				
				if(x != oldX || y != oldY)
				{
					// rect still holds the previous position here, so this erases the old block
					// before rect moves.
					game.gameEngine.MainArea.WriteDroplet(rect, Color.Black);
					
					
					rect.X = x;
					rect.Y = y;
					
					Draw(gameTime);
				}
				else if(color != oldColor)
				{
					Draw(gameTime);
				}
				
				return false;
			}
		}
				

	}
	
	class DropletColor
	{
		/// <summary>
		/// A row is picked by the numeric value of the droplet type, so the enum's order must match
		/// the rows; each row holds four shades.
		/// </summary>
		static Color[][] liquidColors = new Color[6][]
		{
			new Color[]
			{
				Color.White, Color.White, Color.White, Color.White
			},
			new Color[]
			{
				new Color(51, 119, 119), 
				new Color(51, 187, 187), 
				new Color (51, 255, 255),
				new Color(187, 255, 255)
			},
			new Color[]
			{
				new Color(153, 17, 85), 
				new Color(187, 51, 119), 
				new Color(221, 85, 153),
				new Color(255, 119, 187)
			},
			new Color[]
			{
				new Color(17, 85, 153), 
				new Color(51, 119, 187), 
				new Color(85, 153, 221),
				new Color(119, 187, 255)
			},
			new Color[]
			{
				new Color(221, 221, 85), 
				new Color(255, 255, 119), 
				new Color(221, 221, 153),
				new Color(255, 255, 187)
			},
			new Color[]
			{
				new Color(17, 153, 85), 
				new Color(51, 187, 119), 
				new Color(85, 221, 153),
				new Color(119, 255, 187)
			}
		};
		
		/// <summary>
		/// A phase outside 0–3 throws IndexOutOfRangeException, and a type outside the listed cases
		/// throws.
		/// </summary>
		public static Color GetColor(DropletType type, int phase)
		{
			switch(type)
			{
			case DropletType.Water:
			case DropletType.Acid:
			case DropletType.Blue:
			case DropletType.Yellow:
			case DropletType.Green:
				return liquidColors[(int)type][phase];
			default:
				throw new Exception("Unrecognised droplet type");
			}
		}
	}
}
