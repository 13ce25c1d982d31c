// Scene "Fc" (FcGameManager): memory cards; turn two, a pair stays face up, two different ones turn back, all pairs win.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Fc
    {
        public const string Name = "Fc";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            // The game manager is placed on the canvas, and the card container is a child of the
            // canvas too.
            var gm = Kit.Add<FcGameManager>("GameManager", canvas);
            gm.cardContainer = Kit.Go("CardContainer", canvas).transform;
            var card = Kit.Prefab("Card", typeof(RectTransform), typeof(Image), typeof(FcCard));
            ((RectTransform)card.transform).sizeDelta = new Vector2(200, 280);
            // Front is created before Back, so Back is drawn on top of Front.
            foreach (var face in new[] { "Front", "Back" })
                Kit.Go(face, card.transform, typeof(RectTransform), typeof(Image));
            // frontImage and backImage go to Kit.LeaveEmpty rather than being assigned from the
            // Front and Back children.
            Kit.LeaveEmpty(card.GetComponent<FcCard>(), "frontImage", "backImage");
            gm.cardPrefab = card;
            // All four entries are null.
            gm.cardSprites = new Sprite[4];
            gm.movesText = Kit.Add<Text>("movesText", canvas);
            gm.pairsText = Kit.Add<Text>("pairsText", canvas);
            gm.winPanel = Kit.Panel("winPanel", canvas);
            Kit.Add<Text>("winText", gm.winPanel.transform).text = "恭喜，全部配对成功！";
            // The restart button is a child of the win panel.
            gm.restartButton = Kit.Button("restartButton", gm.winPanel.transform, "再玩一次");
        }
    }
}
