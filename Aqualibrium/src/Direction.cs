/*
 * Declares four directions, ordered Down, Left, Up, Right, plus None.
 */
using Sce.PlayStation.Core;

namespace Aqualibrium
{
    public enum Direction { Down, Left, Up, Right, None }
}
