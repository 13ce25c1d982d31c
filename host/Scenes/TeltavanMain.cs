// Scene "Main" (teltavan*): the colour-path game alone, as teltavanGameManager loads it where no unified UI manager
// stands: the level chosen in the menu (else the first of the first group); back and a completed level go to "MainMenu".
using Game;
using UnityEngine;

namespace Host.Scenes
{
    public static class TeltavanMain
    {
        public const string Name = "Main";

        public static void Build()
        {
            Kit.MainCamera();
            var game = TeltavanMainMenu.BuildGame();
            TeltavanMainMenu.BuildShared();
            var ui = Kit.Add<teltavanGameUIManager>("GameUIManager");
            Kit.Set(ui, "_levelCompletePanel", game.complete);
            Kit.Set(ui, "_winEffect", game.winEffect);
            Kit.Set(ui, "_gamePlayPanel", game.play);
        }
    }
}
