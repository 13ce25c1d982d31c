/*
 * Player turtle that switches between TrScreenAdapter's lanes, reports obstacle hits to
 * TrGameManager, and blinks when struck. Start picks the lane nearest the spawn height. MoveUp and
 * MoveDown shift the lane by one and snap only y to it. StartBlinking restarts a coroutine that
 * toggles the sprite renderer.
 */
using System.Collections;
using UnityEngine;

namespace GuitusaiPao
{
    /// <summary>
    /// 乌龟：上下换跑道，碰到障碍物时通知管理器，被撞后闪烁
    /// Lanes come from TrScreenAdapter, index 0 at the bottom; x never changes, so the rabbit
    /// measures its gap against a fixed turtle.
    /// </summary>
    public class TrTurtle : MonoBehaviour
    {
        [SerializeField] private float blinkDuration = 1f;   // 闪烁时长
        [SerializeField] private float blinkInterval = 0.1f; // 闪烁间隔

        /// <summary>
        /// Index into AdaptedLanePositions. It starts at 0 and Start sets it to the nearest lane.
        /// </summary>
        private int currentLane;
        private SpriteRenderer spriteRenderer;
        private Coroutine blinkCoroutine;

        private void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        private void Start()
        {
            // 从生成高度最近的跑道开始（生成在 y = 1，即中间跑道）
            float[] lanes = TrScreenAdapter.Instance.AdaptedLanePositions;
            // Starts at 1 because lane 0 is the default; on a tie the lower lane is kept. With
            // lanes {-2, 1, 3.6} and y = 1, the distances are 3, 0 and 2.6, so lane 1 is chosen.
            // TrScreenAdapter.Instance must already exist.
            for (int i = 1; i < lanes.Length; i++)
            {
                if (Mathf.Abs(lanes[i] - transform.position.y) < Mathf.Abs(lanes[currentLane] - transform.position.y))
                    currentLane = i;
            }
        }

        public void MoveUp()
        {
            SetLane(currentLane + 1);
        }

        public void MoveDown()
        {
            SetLane(currentLane - 1);
        }

        /// <summary>
        /// 已在最上或最下跑道时，再向外移动无效
        /// </summary>
        private void SetLane(int lane)
        {
            // An out-of-range lane is ignored, so MoveUp on the top lane and MoveDown on the
            // bottom lane do nothing.
            if (lane < 0 || lane >= TrScreenAdapter.Instance.AdaptedLanePositions.Length)
                return;

            currentLane = lane;
            Vector3 position = transform.position;
            transform.position = new Vector3(position.x, TrScreenAdapter.Instance.GetAdaptedLanePosition(lane), position.z);
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // 障碍物的标签是 "zhangai"（TrObstacle.Start 设置）
            if (other.CompareTag("zhangai") && TrGameManager.Instance != null)
            {
                // The hit is only reported; the manager decides what follows, including whether
                // StartBlinking is called.
                TrGameManager.Instance.OnTurtleHitObstacle();
            }
        }

        /// <summary>
        /// 被撞后闪烁一段时间，结束时恢复显示；再次被撞则重新计时
        /// </summary>
        public void StartBlinking()
        {
            // Stopping the previous run keeps two coroutines from toggling the sprite at once.
            if (blinkCoroutine != null)
                StopCoroutine(blinkCoroutine);
            blinkCoroutine = StartCoroutine(Blink());
        }

        private IEnumerator Blink()
        {
            // With the defaults of 1 second and 0.1 second steps, the sprite toggles about ten
            // times.
            for (float t = 0f; t < blinkDuration; t += blinkInterval)
            {
                if (spriteRenderer != null) spriteRenderer.enabled = !spriteRenderer.enabled;
                yield return new WaitForSeconds(blinkInterval);
            }
            // Forces the sprite visible at the end, whatever the number of toggles was.
            if (spriteRenderer != null) spriteRenderer.enabled = true;
            blinkCoroutine = null;
        }
    }
}
