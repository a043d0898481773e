using System;

namespace Assets.Scripts.Utilities.SceneReferences
{
    /// <summary>
    /// Names an object of the running scene, so that assets and prefabs can point at it.
    /// </summary>
    [Serializable]
    public class SceneReference
    {
        public string objectName;
    }
}
