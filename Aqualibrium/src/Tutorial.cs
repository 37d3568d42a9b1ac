/*
 * Data record for one tutorial step. Its Type says what the step does, and each constructor fills
 * only the fields that kind needs, leaving the others at their defaults.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Aqualibrium
{
	public class Tutorial
	{
		public enum Type
		{
			Highlight, WipeHighlight, WipeHighlights,
			WaitForMapTile, WaitForPlayer, WaitForFastForward,
			Box, BoxText, WipeBox, Pause, Activate
		}
		
		public Type type;
		/// <summary>
		/// Stored as double so both the int and the double constructors can set them; int arguments
		/// convert without loss.
		/// </summary>
		public double x, y;
		public int width;
		public Color color;
		public TileManager.MapItem item;
		public string text;
		public int frameCount;
		
		public Tutorial(Type type)
		{
			this.type = type;
		}
		
		public Tutorial(Type type, int x, int y, Color color)
		{
			this.type = type;
			this.x = x;
			this.y = y;
			this.color = color;
		}
		
		public Tutorial(Type type, double x, double y, Color color)
		{
			this.type = type;
			this.x = x;
			this.y = y;
			this.color = color;
		}
		
		public Tutorial(Type type, int x, int y)
		{
			this.type = type;
			this.x = x;
			this.y = y;
		}
		
		public Tutorial(Type type, int x, int y, TileManager.MapItem item)
		{
			this.type = type;
			this.x = x;
			this.y = y;
			this.item = item;
		}
		
		public Tutorial(Type type, int x, int y, int width)
		{
			this.type = type;
			this.x = x;
			this.y = y;
			this.width = width;
		}
		
		public Tutorial(Type type, string text)
		{
			this.type = type;
			this.text = text;
		}
		
		/// <summary>
		/// Overload choice matters: (type, int) sets frameCount, while (type, int, int) sets x and
		/// y.
		/// </summary>
		public Tutorial(Type type, int frameCount)
		{
			this.type = type;
			this.frameCount = frameCount;
		}
	}
}
