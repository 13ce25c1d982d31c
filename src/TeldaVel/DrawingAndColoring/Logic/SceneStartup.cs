using System.Collections;
using UnityEngine;

namespace TeldaVel.DrawingAndColoring.Logic
{
    /// <summary>
    /// 场景启动脚本：确保清理管理器存在，并在相册场景显示StartPanel
    /// Scene startup: ensures the cleanup manager exists and shows the StartPanel in the album scene
    /// </summary>
    public class SceneStartup : MonoBehaviour
    {
        [Header("UI References")]
        public StartPanel startPanel;

        /// <summary>
        /// Uses Start rather than Awake so that a manager placed in the scene has already
        /// registered itself in its own Awake.
        /// </summary>
        private void Start()
        {
            // 确保SceneCleanupManager存在 / Ensure SceneCleanupManager exists
            EnsureCleanupManagerExists();
            
            InitializeScene();
        }

        /// <summary>
        /// 确保清理管理器存在 / Ensure cleanup manager exists
        /// </summary>
        private void EnsureCleanupManagerExists()
        {
            if (SceneCleanupManager.instance == null)
            {
                // AddComponent runs the new manager's Awake at once, so the instance is set before
                // InitializeScene runs.
                var cleanupManager = new GameObject("SceneCleanupManager");
                cleanupManager.AddComponent<SceneCleanupManager>();
            }
        }

        private void InitializeScene()
        {
            string currentScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            
            // Matched against the exact active scene name. Any other scene gets no initialisation.
            switch (currentScene)
            {
                case "Album":
                    StartCoroutine(InitializeAlbumScene());
                    break;
                    
                    
                case "Game":
                    // 游戏场景不需要启动面板 / No start panel needed for game scene
                    break;
            }
        }
        

        /// <summary>
        /// 初始化相册场景 / Initialize album scene
        /// </summary>
        private IEnumerator InitializeAlbumScene()
        {
            // 等待一帧确保所有对象都已初始化 / Wait one frame to ensure all objects are initialized
            yield return null;
            
            // 如果startPanel未分配，尝试自动查找 / If startPanel not assigned, try to find it automatically
            if (startPanel == null)
            {
                // Finds only active panels. If none is found, no panel is shown and no error is
                // raised.
                startPanel = FindObjectOfType<StartPanel>();
            }
            
            // 显示相册面板 / Show album panel
            if (startPanel != null)
            {
                startPanel.Show();
            }
        }

        private void OnDestroy()
        {
        }
    }
}
