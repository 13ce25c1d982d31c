/*
 * Counts monster hits on the castle and shows the damage by blinking the castle's sprite. The
 * first hit starts a slow blink, the second a faster one, and the third and any later hit ask the
 * game manager to end the game. OnHitByMonster reports each hit to the game manager before it
 * chooses the reaction. Only one blink coroutine runs at a time, because StartBlink and
 * ResetCastle stop the current one first. Blinking and resets return the sprite to the color
 * cached in Awake.
 */
using System.Collections;
using UnityEngine;

namespace BaoweiChengbao
{
    /// <summary>
    /// 城堡脚本
    /// - 负责统计被怪兽撞击的次数
    /// - 第 1 次被撞：缓慢闪烁
    /// - 第 2 次被撞：更快速闪烁
    /// - 第 3 次被撞：通知 GameManager 触发失败
    /// 说明：在每个 BaoweiChengbao 场景中互不共享，数据完全独立
    /// </summary>
    public class bwcbCastle : MonoBehaviour
    {
        [Header("闪烁参数")]
        [Tooltip("第一次被撞后闪烁的周期（秒），数值越小闪烁越快")]
        public float firstBlinkPeriod = 0.8f;

        [Tooltip("第二次被撞后闪烁的周期（秒）")]
        public float secondBlinkPeriod = 0.3f;

        [Tooltip("闪烁时透明度下限，0 表示完全透明，1 表示完全不透明")]
        [Range(0f, 1f)]
        public float blinkAlphaMin = 0.3f;

        /// <summary>
        /// 记录城堡被怪兽击中的次数
        /// </summary>
        public int HitCount { get; private set; }

        // 用于停止当前闪烁协程
        private Coroutine _blinkCoroutine;

        // 缓存自身的 SpriteRenderer 与原始透明度
        private SpriteRenderer _spriteRenderer;
        /// <summary>
        /// Stays white when there is no SpriteRenderer; nothing reads it then, because every color
        /// write checks the renderer first.
        /// </summary>
        private Color _originalColor = Color.white;

        private void Awake()
        {
            // 尝试获取自身的 SpriteRenderer，用于后续闪烁效果
            _spriteRenderer = GetComponent<SpriteRenderer>();
            if (_spriteRenderer != null)
            {
                _originalColor = _spriteRenderer.color;
            }
        }

        /// <summary>
        /// 重置城堡状态（新一局开始时调用）
        /// </summary>
        public void ResetCastle()
        {
            HitCount = 0;
            StopBlink();
            ResetColor();
        }

        /// <summary>
        /// 当被怪兽撞击时调用
        /// </summary>
        public void OnHitByMonster()
        {
            HitCount++;

            // 向全局管理器上报这一次撞击，方便记录日志或播放额外效果
            if (bwcbGameManager.Instance != null)
            {
                bwcbGameManager.Instance.OnCastleHit(HitCount);
            }

            // No branch stops the blink, so after the third hit the faster blink from the second
            // hit keeps running.
            if (HitCount == 1)
            {
                StartBlink(firstBlinkPeriod);
            }
            else if (HitCount == 2)
            {
                StartBlink(secondBlinkPeriod);
            }
            else if (HitCount >= 3)
            {
                // 第三次被撞：通知全局管理器游戏失败
                if (bwcbGameManager.Instance != null)
                {
                    // Later hits call GameOver again, but it returns early once the game is no
                    // longer playing.
                    bwcbGameManager.Instance.GameOver();
                }
            }
        }

        private void StartBlink(float period)
        {
            // 先停止已有的闪烁协程
            StopBlink();

            // A period of zero or less would make both waits zero, so no blink starts and the
            // sprite keeps whatever color it had when the old blink stopped.
            if (_spriteRenderer != null && period > 0f)
            {
                _blinkCoroutine = StartCoroutine(BlinkCoroutine(period));
            }
        }

        private void StopBlink()
        {
            if (_blinkCoroutine != null)
            {
                StopCoroutine(_blinkCoroutine);
                _blinkCoroutine = null;
            }
        }

        private void ResetColor()
        {
            if (_spriteRenderer != null)
            {
                _spriteRenderer.color = _originalColor;
            }
        }

        /// <summary>
        /// 通过修改 SpriteRenderer 的 Alpha 形成闪烁视觉效果
        /// </summary>
        private IEnumerator BlinkCoroutine(float period)
        {
            // Each period is split into a dimmed half and a full-alpha half. With the default 0.8
            // s, the sprite spends 0.4 s at alpha 0.3 and then 0.4 s at its original color,
            // repeating until stopped.
            float halfPeriod = period / 2f;

            while (true)
            {
                if (_spriteRenderer != null)
                {
                    // Only alpha changes; the red, green and blue channels come from the original
                    // color.
                    Color color = _originalColor;
                    color.a = blinkAlphaMin;
                    _spriteRenderer.color = color;
                }

                yield return new WaitForSeconds(halfPeriod);

                if (_spriteRenderer != null)
                {
                    _spriteRenderer.color = _originalColor;
                }

                yield return new WaitForSeconds(halfPeriod);
            }
        }

        private void OnDisable()
        {
            // 脚本被禁用时也保证恢复颜色与停止协程
            StopBlink();
            ResetColor();
        }
    }
}
