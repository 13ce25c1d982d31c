// Scenes "Album" and "Game" (TeldaVel.DrawingAndColoring): only the start and clean-up of a drawing-and-colouring app
// are here. SceneStartup shows the album's StartPanel a frame after the start and makes a SceneCleanupManager, whose
// clean-up, when the scene goes, destroys the kept audio and shapes and resets the drawing state.
using TeldaVel.DrawingAndColoring.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class TeldaVelAlbum
    {
        public const string Name = "Album";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var start = Kit.Panel("StartPanel", canvas);
            Kit.Add<Text>("TitleText", start.transform).text = "画画涂色";
            start.SetActive(false);
            Kit.Add<SceneStartup>("SceneStartup").startPanel = start.AddComponent<StartPanel>();
            Kept();
        }

        /// <summary>The audio (music and effects) and the shapes list, kept across scenes as their singletons are.</summary>
        public static void Kept()
        {
            var audio = Kit.Go("AudioSources", null, typeof(AudioSource), typeof(AudioSource));
            audio.GetComponent<AudioSource>().loop = true;
            audio.GetComponent<AudioSource>().Play();
            audio.AddComponent<AudioSources>();
            Kit.Add<ShapesManager>("ShapesManager").shapes.Add(new ShapesManager.ShapeItem { gamePrefab = Kit.Prefab("ShapePrefab", typeof(SpriteRenderer), typeof(Shape)) });
        }
    }
}
