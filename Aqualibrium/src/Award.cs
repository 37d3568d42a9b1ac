/*
 * Declares award levels None, Bronze, Silver and Gold, followed by End.
 */
using Sce.PlayStation.Core;

namespace Aqualibrium
{
    public enum Award { None, Bronze, Silver, Gold, End }
}
