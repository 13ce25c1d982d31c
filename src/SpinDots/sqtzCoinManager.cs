/*
 * Caches the coin total in memory, loading it from PlayerPrefs when the first instance wakes; any
 * later duplicate destroys itself. AddCoins writes each new total to PlayerPrefs, but only
 * CleanupCoinManager forces a save to disk.
 */
using UnityEngine;

namespace SpinDots
{
    /// <summary>
    /// 双球游戏 - 金币管理器（金币数跨局保存）
    /// </summary>
    public class sqtzCoinManager : MonoBehaviour
    {
        public static sqtzCoinManager Instance { get; private set; }

        private const string COINS_KEY = "sqtzCoins";

        public int Coins { get; private set; }

        void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            Coins = PlayerPrefs.GetInt(COINS_KEY, 0);
        }

        // 增加金币并保存
        public void AddCoins(int amount)
        {
            Coins += amount;
            PlayerPrefs.SetInt(COINS_KEY, Coins);
        }

        // 清理：保存金币数
        public void CleanupCoinManager()
        {
            PlayerPrefs.Save();
        }

        void OnDestroy()
        {
            // Clears Instance only if it still points here, so a destroyed duplicate leaves the
            // live manager in place.
            if (Instance == this) Instance = null;
        }
    }
}
