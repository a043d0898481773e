/*
 * Exposes a single settable InMotion flag through which scripts share motion state.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities;

namespace Assets.Scripts.GameCharacter.Helpers
{
    [NearObsolete("There must be a better way to do this...")]
    [MonoDoc("Used to communicate motion info between scripts")]
    public class MotionInfo : HorseBehaviour
    {
        public bool InMotion { get; set; }
    }
}
