/*
 * Moves a monster toward the castle each frame and removes it when it comes within
 * reachCastleDistance or when the player kills it. The spawner calls Init after creating it to
 * pass the castle target, a fallback position, the castle logic and a removal callback. Both
 * endings go through NotifyAndDestroy, which spawns the optional effect, invokes the callback and
 * destroys the object. Only a castle hit also tells the castle to count a hit.
 */
using System;
using UnityEngine;

namespace BaoweiChengbao
{
    /// <summary>
    /// 怪兽脚本
    /// - 每个怪兽有一个固定的字母类型 letterType（A/B/C/D）
    /// - 朝着城堡位置移动，直到接触城堡
    /// - 被消灭或撞到城堡时播放消失特效
    /// - 与城堡碰撞时通知城堡计数
    /// - 销毁时通过回调通知生成器
    /// </summary>
    public class bwcbMonster : MonoBehaviour
    {
        [Header("怪兽配置")]
        [Tooltip("怪兽身上的字母类型 A/B/C/D")]
        public MonsterLetter letterType;

        [Tooltip("怪兽的移动速度（由生成器根据难度设置）")]
        public float moveSpeed = 2f;

        [Tooltip("怪兽到达城堡判定的距离阈值")]
        public float reachCastleDistance = 0.2f;

        [Header("特效配置")]
        [Tooltip("怪兽被玩家正确消灭时播放的粒子特效预制体")]
        public GameObject deathEffectPrefab;

        [Tooltip("怪兽死亡特效在场景中保留的时间（秒），到时间后自动销毁")]
        public float deathEffectLifetime = 1.5f;

        // 城堡逻辑引用（负责统计撞击次数并通知游戏状态）
        private Transform _castleTransform;
        /// <summary>
        /// Used as the target whenever the castle Transform is unassigned or destroyed.
        /// </summary>
        private Vector3 _castleStaticPosition;
        private bwcbCastle _castleLogic;

        // 生成器注册的销毁回调，通知生成器这只怪兽已经无效
        private Action<bwcbMonster> _onMonsterDestroyed;

        /// <summary>
        /// 由生成器在实例化后调用，用于注入依赖
        /// </summary>
        public void Init(Transform castleTransform, Vector3 castleFallbackPosition, bwcbCastle castleLogic, Action<bwcbMonster> onMonsterDestroyed)
        {
            _castleTransform = castleTransform;
            _castleStaticPosition = castleFallbackPosition;
            _castleLogic = castleLogic;
            _onMonsterDestroyed = onMonsterDestroyed;
        }

        private void Update()
        {
            // 始终朝固定的城堡世界坐标点移动
            Vector3 castlePosition = _castleTransform != null ? _castleTransform.position : _castleStaticPosition;

            // Before Init, both targets are unset: the Transform is null and the fallback is the
            // default zero vector, so the monster heads for the world origin.
            if (Vector3.Distance(transform.position, castlePosition) <= reachCastleDistance)
            {
                // 实际接触城堡时也视为撞城堡
                HitCastle();
            }
            else
            {
                Vector3 dir = (castlePosition - transform.position).normalized;
                // The step length is moveSpeed times frame time. At speed 2 and 0.02 s per frame,
                // the monster moves 0.04 units toward the castle.
                transform.position += dir * moveSpeed * Time.deltaTime;
            }
        }

        /// <summary>
        /// 玩家按对应按钮成功消灭自己时调用
        /// </summary>
        public void KillByPlayer()
        {
            NotifyAndDestroy();
        }

        /// <summary>
        /// 接触城堡时触发
        /// </summary>
        private void HitCastle()
        {
            if (_castleLogic != null)
            {
                _castleLogic.OnHitByMonster();
            }

            NotifyAndDestroy();
        }

        /// <summary>
        /// 统一的销毁逻辑：
        /// - 播放死亡特效
        /// - 通知生成器释放引用
        /// - 销毁自身 GameObject
        /// </summary>
        private void NotifyAndDestroy()
        {
            if (deathEffectPrefab != null)
            {
                GameObject effect = Instantiate(deathEffectPrefab, transform.position, Quaternion.identity);
                if (deathEffectLifetime > 0f)
                {
                    // A lifetime of zero or less leaves the effect in the scene.
                    Destroy(effect, deathEffectLifetime);
                }
            }

            if (_onMonsterDestroyed != null)
            {
                _onMonsterDestroyed(this);
                // Clearing the callback means the spawner is notified at most once, even if both
                // ending paths run in the same frame before Destroy takes effect.
                _onMonsterDestroyed = null;
            }

            Destroy(gameObject);
        }
    }
}
