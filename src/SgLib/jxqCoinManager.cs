/*
 * Keeps a coin total in PlayerPrefs with no cached copy: every read of Coins queries PlayerPrefs,
 * and every write saves to disk at once. Awake keeps the first instance as Instance and destroys
 * any later duplicate's whole GameObject.
 */
using UnityEngine;

namespace SgLib
{
    /// <summary>
    /// 金币管理器 - 保存玩家的金币总数，用于解锁小车
    /// </summary>
    public class jxqCoinManager : MonoBehaviour
    {
        public static jxqCoinManager Instance;

        public static readonly string COINS_KEY = "SGLIB_TOTAL_COINS";

        // 金币总数，存于PlayerPrefs，跨局保留
        public int Coins
        {
            get { return PlayerPrefs.GetInt(COINS_KEY, 0); }
            private set { PlayerPrefs.SetInt(COINS_KEY, value); PlayerPrefs.Save(); }
        }

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        // 增加金币（吃到路上的金币时）
        public void AddCoins(int amount)
        {
            Coins += amount;
        }

        // 扣除金币（解锁小车时），不会低于0
        public void RemoveCoins(int amount)
        {
            // Clamped at zero. Example: removing 50 from 30 leaves 0.
            Coins = Mathf.Max(0, Coins - amount);
        }
    }
}
