/*
 * Holds one character with four integers X, Y, W and H, all set by the constructor and exposed as
 * settable properties.
 */
namespace Aqualibrium
{
    public class TextMapping
    {
        public char Ch { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int W { get; set; }
        public int H { get; set; }

        public TextMapping(char ch, int x, int y, int w, int h)
        {
            this.Ch = ch;
            this.X = x;
            this.Y = y;
            this.W = w;
            this.H = h;
        }
    }

}
