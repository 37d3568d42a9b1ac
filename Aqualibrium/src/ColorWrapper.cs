/*
 * Holds a flat row-major colour array with a width and height, and edits it in place: pixel (x, y)
 * sits at index y * Width + x. Constructors allocate a blank buffer, read all of a texture or one
 * rectangle of it, or adopt a caller's array. The area checks, fills and copies walk rows by
 * adding Width to a running offset. The copies clip to the smaller of the source and destination
 * rectangles, and Black serves as the empty value.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Aqualibrium
{
	public class ColorWrapper
	{
		/// <summary>
		/// Arrays are reference types, so the array passed to the fourth constructor and the one
		/// exposed through Colors are this same buffer.
		/// </summary>
		Color[] colors;
		public Color[] Colors { get { return colors; } }
		
		int _width;
		public int Width { get { return _width; } set { _width = value; } }

		int _height;
		public int Height { get { return _height; } set { _height = value; } }
		
		public ColorWrapper(int width, int height)
		{
			colors = new Color[width * height];
			_width = width;
			_height = height;
		}
		
		public ColorWrapper(Texture2D tex)
		{
			Rectangle dims = new Rectangle(0, 0, tex.Width, tex.Height);
			colors = new Color[dims.Width * dims.Height];
			tex.GetData(0, dims, colors, 0, dims.Width * dims.Height);
			_width = dims.Width;
			_height = dims.Height;
		}
		
		public ColorWrapper(Texture2D tex, Rectangle rect)
		{
			colors = new Color[rect.Width * rect.Height];
			// Only the pixels inside rect are read, so row 0 of this buffer is the rect's top row,
			// not the texture's.
			tex.GetData(0, rect, colors, 0, rect.Width * rect.Height);
			_width = rect.Width;
			_height = rect.Height;
		}
		
		public ColorWrapper(Color[] colors, int width, int height)
		{
			this.colors = colors;
			_width = width;
			_height = height;
		}
		
		public Color ReadPixel(int x, int y)
		{
			return colors[y * _width + x];
		}

		/// <summary>
		/// Stops at the first pixel that differs from the one before, with isSame false and color
		/// set to that pixel; otherwise color ends as the area's last pixel. An empty area leaves
		/// Black and true.
		/// </summary>
		public void CheckArea(int x, int y, int width, int height, out Color color, out Boolean isSame)
		{
			Color lastColor = Color.Black;
			Boolean hadOne = false;
			
			int r = x + width;
			int b = y + height;
			
			int screenWidth = _width;
			
			int offset = y * screenWidth;
			
			color = Color.Black;
			isSame = true;
			
			for(int myY = y; myY < b; myY++)
			{
				for(int myX = x; myX < r; myX++)
				{
					color = colors[offset + myX];
					
					if(hadOne && color != lastColor)
					{
						isSame = false;
						return;
					}
					
					lastColor = color;
					hadOne = true;
				}
				
				offset += screenWidth;
			}
		}
		
		/// <summary>
		/// Only exact Black counts as clear; an empty area returns true.
		/// </summary>
		public bool CheckAreaClear(int x, int y, int width, int height)
		{
			int r = x + width;
			int b = y + height;
			
			int screenWidth = _width;
			
			int offset = y * screenWidth;
			
			for(int myY = y; myY < b; myY++)
			{
				for(int myX = x; myX < r; myX++)
				{
					if(colors[offset + myX] != Color.Black)
						return false;
				}
				
				offset += screenWidth;
			}
			
			return true;
		}
		
		public void WritePixel(int x, int y, Color color)
		{
			colors[(y * _width) + x] = color;
		}
		
		/// <summary>
		/// For example, rect (2, 1, 3, 2) on a 10-wide buffer writes indices 12–14 and 22–24.
		/// </summary>
		public void WriteArea(Rectangle rect, Color color)
		{
			int x = rect.X, y = rect.Y, endY = rect.Y + rect.Height, endX = rect.X + rect.Width;
			
			int screenWidth = _width;
			int offset;
			
			offset = y * screenWidth;
			
			for(y = rect.Y; y < endY; y++)
			{
				for(x = rect.X; x < endX; x++)
				{
					colors[offset + x] = color;
				}
				
				offset += screenWidth;
			}
		}
		
		
		/// <summary>
		/// Always writes an 8-by-2 block at rect.X, rect.Y and ignores rect's size. Both indices
		/// start one before their row because each write pre-increments: with Width 320 and rect at
		/// (16, 10), rows 3216–3223 and 3536–3543 are set.
		/// </summary>
		public void WriteDroplet(Rectangle rect, Color color)
		{
			//              0  1  2  3  4  5  6  7
			//         ---------------------------
			//       0 |                         |
			//       1 | 0  1  2  3  4  5  6  7  |
			//       2 | 8  9  10 11 12 13 14 15 |
			//       3 |                         |
			//         ---------------------------
			
			int index = ((rect.Y * _width) + rect.X) - 1;
			int index2 = index + _width;
			
			colors[++index] = color;
			colors[++index] = color;
			colors[++index] = color;
			colors[++index] = color;
			colors[++index] = color;
			colors[++index] = color;
			colors[++index] = color;
			colors[++index] = color;
			
			colors[++index2] = color;
			colors[++index2] = color;
			colors[++index2] = color;
			colors[++index2] = color;
			colors[++index2] = color;
			colors[++index2] = color;
			colors[++index2] = color;
			colors[++index2] = color;
		}

		
		public void Clear(Color color)
		{
			for(int i = 0; i < Colors.Length; i++)
			{
				colors[i] = color;
			}
		}
		
		/// <summary>
		/// Width and Height are left as they were.
		/// </summary>
		public void Copy(ColorWrapper newColors)
		{
			colors = (Color[])newColors.Colors.Clone();
		}
		
		#region Copy
		
		/// <summary>
		/// Each row steps srcIndex by the source width and destIndex by this buffer's width; e.g.
		/// src at (2, 3) in a 10-wide source starts at 32. With alphaCheck, pixels with alpha 0 are
		/// skipped so the destination shows through.
		/// </summary>
		public void Copy(ColorWrapper newColors, Rectangle dest, Rectangle src, bool alphaCheck)
		{
			int width = src.Width;
			int height = src.Height;
			
			if(dest.Width < width)
				width = dest.Width;

			if(dest.Height < height)
				height = dest.Height;
			
			int newWidth = newColors.Width;
			int oldWidth = Width;
			
			int srcX = src.X;
			int srcY = src.Y;
			int destX = dest.X;
			int destY = dest.Y;
			
			int srcIndex = (srcY * newWidth) + srcX;
			int destIndex = (destY * oldWidth) + destX;
            
			if(alphaCheck)
			{
	            for(int y = 0; y < height; y++)
	            {
	            	for(int x = 0; x < width; x++)
					{
		            	Color srcCol = newColors.colors[srcIndex + x];
		            	if(srcCol.A != 0)
		            	{
		            		colors[destIndex + x] = srcCol;
		            	}
	            	}
	            	
	            	srcIndex += newWidth;
					destIndex += oldWidth;
	            }
			}
			else
			{
	            for(int y = 0; y < height; y++)
	            {
	            	Array.Copy(newColors.colors, srcIndex, this.colors, destIndex, width);	            	
	            	srcIndex += newWidth;
					destIndex += oldWidth;
	            }
			}
		}
		
		public void Copy(ColorWrapper newColors, Rectangle dest, Rectangle src)
		{
			Copy(newColors, dest, src, true);
		}
		
		public void Copy(Texture2D tex, Rectangle dest, Rectangle src)
		{
			Copy(tex, dest, src, true);
		}
		
		/// <summary>
		/// The temporary wrapper holds only the src region, so the copy starts from its origin
		/// rather than from src.X, src.Y.
		/// </summary>
		public void Copy(Texture2D tex, Rectangle dest, Rectangle src, bool alphaCheck)
		{
			ColorWrapper wrappedTex = new ColorWrapper(tex, src);
			
			Copy(wrappedTex, dest, new Rectangle(0, 0, wrappedTex.Width, wrappedTex.Height), alphaCheck);
		}
		
		/// <summary>
		/// Writes a source pixel only where the destination is still Black, whatever the source
		/// alpha.
		/// </summary>
		public void CopyIfClear(ColorWrapper newColors, Rectangle dest, Rectangle src)
		{
			int width = src.Width;
			int height = src.Height;
			
			if(dest.Width < width)
				width = dest.Width;

			if(dest.Height < height)
				height = dest.Height;
			
			int newWidth = newColors.Width;
			int oldWidth = Width;
			
			int srcX = src.X;
			int srcY = src.Y;
			int destX = dest.X;
			int destY = dest.Y;
			
			int srcIndex = (srcY * newWidth) + srcX;
			int destIndex = (destY * oldWidth) + destX;
            
			for(int y = 0; y < height; y++)
            {
            	for(int x = 0; x < width; x++)
				{
	            	Color srcCol = newColors.colors[srcIndex + x];
	            	
	            	if(colors[destIndex + x] == Color.Black)
	            		colors[destIndex + x] = srcCol;
            	}
            	
            	srcIndex += newWidth;
				destIndex += oldWidth;
            }
		}
		
		/// <summary>
		/// Blackens each destination pixel that still equals its matching source pixel, undoing an
		/// earlier copy while keeping anything drawn over it since.
		/// </summary>
		public void ClearUsingColorWrapper(ColorWrapper newColors, Rectangle dest, Rectangle src)
		{
			int width = src.Width;
			int height = src.Height;
			
			if(dest.Width < width)
				width = dest.Width;

			if(dest.Height < height)
				height = dest.Height;
			
			int newWidth = newColors.Width;
			int oldWidth = Width;
			
			int srcX = src.X;
			int srcY = src.Y;
			int destX = dest.X;
			int destY = dest.Y;
			
			int srcIndex = (srcY * newWidth) + srcX;
			int destIndex = (destY * oldWidth) + destX;
            
			for(int y = 0; y < height; y++)
            {
            	for(int x = 0; x < width; x++)
				{
					Color srcCol = newColors.colors[srcIndex + x];
	            	if(colors[destIndex + x] == srcCol)
	            		colors[destIndex + x] = Color.Black;
            	}
            	
            	srcIndex += newWidth;
				destIndex += oldWidth;
            }
		}
		
		#endregion
	}
	

}
