// Stand-in for UnityEngine.Light, LensFlare, LightProbeGroup, RenderSettings and Camera: settings held; Camera.main found among live cameras.
using System.Linq;

namespace UnityEngine
{
    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1;

        public Color color { get; set; } = Color.white;

        public float range { get; set; } = 10;
    }

    public class LensFlare : Behaviour
    {
        public float brightness { get; set; } = 1;
    }

    public class LightProbeGroup : Behaviour
    {
    }

    public static class RenderSettings
    {
        public static Color ambientSkyColor { get; set; }

        public static Color ambientEquatorColor { get; set; }

        public static Color ambientGroundColor { get; set; }

        static RenderSettings()
        {
            Defaults();
            EngineLoop.Resetting += Defaults;
        }

        private static void Defaults()
        {
            ambientSkyColor = new Color(0.212f, 0.227f, 0.259f);
            ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f);
            ambientGroundColor = new Color(0.047f, 0.043f, 0.035f);
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main => EngineLoop.Live<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public float fieldOfView { get; set; } = 60;
    }
}
