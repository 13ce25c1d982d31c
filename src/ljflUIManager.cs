/*
 * Switches between the start panel and the game panel. Start shows the start panel and wires the
 * start button. A click on that button shows the game panel and asks the game manager to start a
 * round. BackToStartPanel clears the round's trash and shows the start panel again.
 */
using UnityEngine;
using UnityEngine.UI;

public class ljflUIManager : MonoBehaviour
{
    [Header("UI面板")]
    public GameObject startPanel; // 开始界面
    public GameObject gamePanel; // 游戏界面

    [Header("按钮引用")]
    public Button startGameButton; // 开始游戏按钮

    private void Start()
    {
        if (startPanel != null)
        {
            startPanel.SetActive(true);
        }
        
        if (gamePanel != null)
        {
            gamePanel.SetActive(false);
        }
        
        if (startGameButton != null)
        {
            startGameButton.onClick.AddListener(OnStartGameButtonClicked);
        }
    }

    private void OnStartGameButtonClicked()
    {
        ShowGamePanel();
    }

    private void ShowGamePanel()
    {
        if (startPanel != null)
        {
            startPanel.SetActive(false);
        }
        
        if (gamePanel != null)
        {
            gamePanel.SetActive(true);
        }
        
        // 启动游戏（ljflGameManager会自动清空并重新生成垃圾）
        if (ljflGameManager.instance != null)
        {
            ljflGameManager.instance.StartNewGame();
        }
    }

    // 返回开始界面
    public void BackToStartPanel()
    {
        // 清空当前场景中的所有垃圾
        if (ljflGameManager.instance != null)
        {
            // ClearAllTrash resets the counters but leaves isGameActive as it was.
            ljflGameManager.instance.ClearAllTrash();
        }
        
        if (startPanel != null)
        {
            startPanel.SetActive(true);
        }
        
        if (gamePanel != null)
        {
            gamePanel.SetActive(false);
        }
    }
    
    private void OnDestroy()
    {
        if (startGameButton != null)
        {
            // Clears listeners added from code, such as the one added in Start; persistent
            // listeners set in the Inspector are not removed by this call.
            startGameButton.onClick.RemoveAllListeners();
        }
    }
}
