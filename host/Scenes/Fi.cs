// Scene "Fi" (FiGameManager, find pictures): a target picture is shown, then a field of pictures; the player taps
// every copy of the target within 120 s. All found goes on to a harder level, the time running out shows the fail panel.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Fi
    {
        public const string Name = "Fi";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var gm = Kit.Add<FiGameManager>("GameManager", canvas);
            gm.startPanel = Kit.Panel("startPanel", canvas);
            gm.startButton = Kit.Button("startButton", gm.startPanel.transform, "开始");
            gm.gamePanel = Kit.Panel("gamePanel", canvas);
            var game = gm.gamePanel.transform;
            gm.pictureArea = Kit.Go("pictureArea", game);
            ((RectTransform)gm.pictureArea.transform).sizeDelta = new Vector2(1600f, 800f);
            gm.levelText = Kit.Add<Text>("levelText", game);
            gm.timerText = Kit.Add<Text>("timerText", game);
            gm.targetImage = Kit.Add<Image>("targetImage", game);
            // The task and remaining labels are TextMeshPro texts, while the level and timer
            // labels are legacy Text.
            gm.taskText = Kit.Add<TextMeshProUGUI>("taskText", Kit.Go("taskBar", game).transform);
            var remaining = Kit.Go("remainingBar", game).transform;
            gm.remainingImage = Kit.Add<Image>("remainingImage", remaining);
            gm.remainingText = Kit.Add<TextMeshProUGUI>("remainingText", remaining);
            // The complete image hangs on the canvas, not the game panel, so deactivating the game
            // panel leaves it unaffected.
            gm.completeImage = Kit.Go("completeImage", canvas, typeof(Image));
            gm.failPanel = Kit.Panel("failPanel", canvas);
            gm.restartButton = Kit.Button("restartButton", gm.failPanel.transform, "重试");
            // All six entries are null.
            gm.pictureSprites = new Sprite[6];

            var picture = Kit.Prefab("FiPicture", typeof(RectTransform), typeof(Image), typeof(Button), typeof(FiPicture)).GetComponent<FiPicture>();
            picture.imageComponent = picture.GetComponent<Image>();
            picture.buttonComponent = picture.GetComponent<Button>();
            // With its target graphic set, the button's tint states are applied to the picture's
            // own Image.
            picture.buttonComponent.targetGraphic = picture.imageComponent;
            gm.picturePrefab = picture;
            gm.gameObject.AddComponent<AudioSource>();
            // GetComponent returns the first AudioSource on the object, which here is the one just
            // added.
            gm.audioSource = gm.GetComponent<AudioSource>();
        }
    }
}
