// Scene "Xx" (XxGameManager): drag the tadpole onto its mother, the one right frog of three; a wrong frog sends it back.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Xx
    {
        public const string Name = "Xx";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var gm = Kit.Add<XxGameManager>("GameManager");
            gm.startPanel = Kit.Panel("StartPanel", canvas);
            gm.startButton = Kit.Button("StartButton", gm.startPanel.transform, "开始游戏");
            gm.gamePanel = Kit.Panel("GamePanel", canvas);
            gm.victoryPanel = Kit.Panel("VictoryPanel", canvas);
            Kit.Add<Text>("Text", gm.victoryPanel.transform).text = "找到妈妈啦！";

            // the tadpole reads touch 0 only; TouchDrag turns the host's drag of it into a finger's drag
            gm.tadpolePrefab = Kit.Prefab("Tadpole", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(TouchDrag), typeof(XxTadpoleController));
            gm.tadpolePrefab.GetComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
            gm.tadpolePrefab.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            gm.frog1Prefab = Kit.Prefab("Frog1", typeof(SpriteRenderer), typeof(XxFrogController));
            gm.frog2Prefab = Kit.Prefab("Frog2", typeof(SpriteRenderer), typeof(XxFrogController));
            gm.frog3Prefab = Kit.Prefab("Frog3", typeof(SpriteRenderer), typeof(XxFrogController));
        }

        /// <summary>The host's `drag` moves the mouse only; on the tadpole it becomes touch 0 over three frames: began on it, moved to the end point, ended.</summary>
        public class TouchDrag : MonoBehaviour
        {
            Vector2 to; int step;
            void OnMouseDrag() { to = Input.mousePosition; step = 1; }
            void Update()
            {
                if (step == 0) return;
                var at = step == 1 ? Pointer.ScreenPointOf(gameObject) : to;
                Input.SetTouches(new[] { new Touch { fingerId = 0, position = at, phase = step == 1 ? TouchPhase.Began : step == 2 ? TouchPhase.Moved : TouchPhase.Ended } });
                step = (step + 1) % 4;
            }
        }
    }
}
