/*
 * Decides whether a strike's damage types pass, either by blocking the selected types or by
 * allowing only them.
 */
using System;
using System.Linq;

namespace Assets.Scripts.GameCharacter.Vitals
{
    [Serializable]
    public class DamageTypeFilter
    {
        public bool defaultTypeMatches = true;
        public FilterMode mode;
        public DamageType[] selectedTypes;

        public bool Matches(DamageType[] types)
        {
            // When defaultTypeMatches is set, the default type passes at once, whatever the mode.
            // With an empty selectedTypes, ALLOW_EXCEPT_SELECTED passes everything and
            // ONLY_ALLOW_SELECTED passes nothing; any other mode throws.
            if (defaultTypeMatches && types.Contains(DamageType.GetDefaultType()))
                return true;

            if (mode == FilterMode.ALLOW_EXCEPT_SELECTED)
                return !selectedTypes.Any(t => t.Matches(types));
            if (mode == FilterMode.ONLY_ALLOW_SELECTED)
                return selectedTypes.Any(t => t.Matches(types));

            throw new NotImplementedException();
        }
    }
}
