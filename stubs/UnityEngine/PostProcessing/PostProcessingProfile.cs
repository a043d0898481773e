// Stand-in for Post Processing Stack v1 (only the types the package copies in src/ lack): profile asset, camera behaviour, bloom and colour-grading models.
using System;

namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    public class PostProcessingProfile : ScriptableObject
    {
        /// <summary>
        /// Holds only bloom and colour grading, while the library's profile also carries the other
        /// effect models such as ambient occlusion, depth of field and vignette.
        /// </summary>
        public BloomModel bloom = new BloomModel();
        public ColorGradingModel colorGrading = new ColorGradingModel();
    }

    [Serializable]
    public abstract class PostProcessingModel
    {
        public bool enabled { get; set; }
    }

    [Serializable]
    public class BloomModel : PostProcessingModel
    {
        [Serializable]
        public struct BloomSettings
        {
            public float intensity;
            public float threshold;
        }

        [Serializable]
        public struct Settings
        {
            public BloomSettings bloom;
        }

        public Settings settings { get; set; }
    }

    [Serializable]
    public class ColorGradingModel : PostProcessingModel
    {
        [Serializable]
        public struct BasicSettings
        {
            public float postExposure;
        }

        [Serializable]
        public struct Settings
        {
            public BasicSettings basic;
        }

        public Settings settings { get; set; }
    }
}
