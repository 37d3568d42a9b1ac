/*
 * Declares the gun kinds as int-backed enum values, numbered in two runs.
 */
using Sce.PlayStation.Core;

namespace Aqualibrium
{
    public enum GunType : int
    {
        ParabolicGunRight,
        ParabolicGunLeft,
        WateryHGunRight,
        WateryHGunLeft,
        PopcornGun,
        WateryVGunUp,
        GravityVGunDown,
       
        /// <summary>
        /// Numbering restarts at 8, so no member has value 7; the members from here run 8 through
        /// 19.
        /// </summary>
        FastHGunRight = 8,
        FastHGunLeft,
		PopcornGunMulti,
        UpRightBlueGun,
        UpLeftBlueGun,
        UpWhineyGun,
        DownWhineyGun,
        
        UpWhineyHomingGun,
        PopcornHomingGun,
        RightHomingGun,
        LeftHomingGun,
        UpFastHomingGun
    }
}
