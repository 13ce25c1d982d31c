// Scene "Game" (TeldaVel.DrawingAndColoring): the drawing scene's singletons and state holders; SceneStartup shows no
// panel here, and the clean-up resets them when the scene goes.
using TeldaVel.DrawingAndColoring.Logic;

namespace Host.Scenes
{
    public static class TeldaVelGame
    {
        public const string Name = "Game";

        public static void Build()
        {
            var cam = Kit.MainCamera();
            cam.gameObject.AddComponent<CameraDrag>();
            cam.gameObject.AddComponent<CameraZoom>();
            Kit.Canvas();
            Kit.Add<DrawCanvas>("DrawCanvas");
            Kit.Add<ShapesCanvas>("ShapesCanvas");
            Kit.Add<Area>("Area");
            Kit.Add<GameManager>("GameManager");
            Kit.Add<Tool>("Tool");
            Kit.LeaveEmpty(Kit.Add<SceneStartup>("SceneStartup"), "startPanel");
            TeldaVelAlbum.Kept();
        }
    }
}
