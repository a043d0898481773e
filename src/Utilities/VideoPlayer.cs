using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Utilities
{
    /// <summary>
    /// Plays the image files of a folder, in name order, as frames on this object's Renderer.
    /// </summary>
    public class VideoPlayer : MonoBehaviour
    {
        private static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };

        public void PlayVideo(string folderPath, int framerate)
        {
            string[] frames = Directory.GetFiles(folderPath)
                .Where(f => imageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal).ToArray();
            StopAllCoroutines();
            StartCoroutine(Play(frames, framerate));
        }

        // Frame index from the time since the start, so a slow frame skips images instead of lagging.
        private IEnumerator Play(string[] frames, int framerate)
        {
            float start = Time.time;
            for (int shown = -1, i = 0; i < frames.Length; i = (int)((Time.time - start) * framerate))
            {
                if (i != shown) Show(frames[shown = i]);
                yield return null;
            }
        }

        private void Show(string file)
        {
            Renderer screen = GetComponent<Renderer>();
            var frame = new Texture2D(2, 2) { name = Path.GetFileName(file) };
            frame.LoadImage(File.ReadAllBytes(file));
            if (screen != null) screen.material.mainTexture = frame;
        }
    }
}
