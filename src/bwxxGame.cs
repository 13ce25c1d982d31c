using System.Collections;
using UnityEngine;

/// <summary>
/// 保卫星星的主控：开始、计分、结束。失去焦点时 bwxxSceneManager 暂停游戏，回到游戏时在这里继续。
/// </summary>
public class bwxxGame : MonoBehaviour
{
    public static bwxxGame g;

    // 游戏进行中：敌人移动和生成，火箭可以移动
    public bool gameActive;
    public int score;
    public bwxxCameraController cameraController;

    [Header("受击闪烁")]
    public Color flashColor = Color.red;
    public float flashTime = 0.1f;

    private bool started;
    private bool over;

    private void Awake()
    {
        g = this;
    }

    // 开始按钮
    public void StartGame()
    {
        started = true;
        score = 0;
        gameActive = true;
        bwxxRocket.r.canMove = true;
        bwxxUI.ui.ShowGame(score);
    }

    public void AddScore(int amount)
    {
        score += amount;
        bwxxUI.ui.UpdateScore(score);
    }

    // 星球被击中，游戏结束
    public void GameOver()
    {
        if (over)
        {
            return;
        }

        over = true;
        gameActive = false;
        bwxxRocket.r.canMove = false;
        bwxxRocket.r.ResetButtonStates();

        int best = Mathf.Max(score, PlayerPrefs.GetInt("bwxxBestScore", 0));
        PlayerPrefs.SetInt("bwxxBestScore", best);
        PlayerPrefs.Save();
        bwxxUI.ui.ShowGameOver(score, best);
    }

    // 精灵闪一下
    public void SpriteFlash(SpriteRenderer sr)
    {
        StartCoroutine(Flash(sr));
    }

    private IEnumerator Flash(SpriteRenderer sr)
    {
        sr.color = flashColor;
        yield return new WaitForSeconds(flashTime);
        // The sprite may be gone by then (an enemy, or the scene being left).
        if (sr != null)
        {
            sr.color = Color.white;
        }
    }

    // 回到游戏时继续（暂停由 bwxxSceneManager 负责）
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            Resume();
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            Resume();
        }
    }

    private void Resume()
    {
        // Only a round that was started and has not ended resumes; the start and game-over screens stay as they are.
        if (started && !over && !gameActive)
        {
            gameActive = true;
            if (bwxxRocket.r != null)
            {
                bwxxRocket.r.canMove = true;
            }
        }
    }
}
