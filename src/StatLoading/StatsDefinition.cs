/*
 * Asset listing stat assignments; OnValidate keeps each entry's label in step with its stat
 * whenever the asset is edited.
 */
using UnityEngine;

namespace Assets.Scripts.StatLoading
{
    [CreateAssetMenu(menuName = "Data/Stats/List")]
    public class StatsDefinition : ScriptableObject
    {
        public StatAssignment[] Assignments => assignments;

        [SerializeField]
        private StatAssignment[] assignments;

        void OnValidate()
        {
            foreach (var a in assignments)
                if (a != null)
                    a.Validate();
        }
    }
}
