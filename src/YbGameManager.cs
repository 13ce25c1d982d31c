using UnityEngine;

/// <summary>
/// Drives the step-jump game: entering Playing rebuilds the platforms, puts the player back and shows the game
/// panel; the step buttons jump one or two steps while input is enabled (a landing enables it again); a coin adds
/// to the score; a fall ends the game. The camera follows the player along x.
/// </summary>
public class YbGameManager : MonoBehaviour
{
    public enum GameState { Menu, Playing, GameOver }

    public static YbGameManager Instance { get; private set; }

    [SerializeField] private YbPlayer player;
    [SerializeField] private YbPlatformGenerator platformGenerator;
    [SerializeField] private YbUIManager uiManager;
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private Transform cameraTransform;
    [SerializeField] private float cameraOffsetX = 4f; // 相机在玩家右侧的距离

    private GameState currentState = GameState.Menu;
    private int score;
    private bool inputEnabled;

    public GameState CurrentState => currentState;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    private void LateUpdate()
    {
        // 相机跟随玩家水平移动
        if (cameraTransform != null && player != null)
        {
            Vector3 p = cameraTransform.position;
            cameraTransform.position = new Vector3(player.transform.position.x + cameraOffsetX, p.y, p.z);
        }
    }

    public void SetGameState(GameState state)
    {
        currentState = state;
        switch (state)
        {
            case GameState.Playing:
                // 新的一局: 重建平台, 玩家回到起点, 分数清零
                score = 0;
                platformGenerator.ResetPlatforms();
                player.ResetPosition();
                uiManager.ShowGamePanel();
                uiManager.UpdateScoreText(score);
                inputEnabled = true;
                break;
            case GameState.GameOver:
                inputEnabled = false;
                uiManager.ShowGameOverPanel(score);
                break;
            default:
                inputEnabled = false;
                uiManager.ShowStartPanel();
                break;
        }
    }

    public void AddScore(int amount)
    {
        if (currentState != GameState.Playing) return;
        score += amount;
        uiManager.UpdateScoreText(score);
    }

    /// <summary>玩家落地后重新接受跳跃</summary>
    public void EnableInput()
    {
        if (currentState == GameState.Playing) inputEnabled = true;
    }

    public void GameOver()
    {
        if (currentState == GameState.Playing) SetGameState(GameState.GameOver);
    }

    public void PlaySound(AudioClip clip, float volume)
    {
        if (audioSource != null && clip != null) audioSource.PlayOneShot(clip, volume);
    }

    public void JumpOneStep()
    {
        Jump(1);
    }

    public void JumpTwoStep()
    {
        Jump(2);
    }

    private void Jump(int steps)
    {
        // 空中或落地前的点击不算
        if (currentState != GameState.Playing || !inputEnabled || player.IsJumping() || player.IsFalling()) return;
        inputEnabled = false;
        player.Jump(steps);
    }
}
