/*
 * Lists droplet kinds: None, then Water, Acid, Blue, Yellow and Green.
 */
using Sce.PlayStation.Core;

namespace Aqualibrium
{
    public enum DropletType    { None, Water, Acid, Blue, Yellow, Green }
}
