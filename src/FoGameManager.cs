/*
 * Moves an obstacle up and down around its start point every frame, wires the shoot button to the
 * ball, and counts goals and misses. Either result updates the text and starts a coroutine that,
 * after resetDelay, puts the ball back at its start position, resets its state and clears the
 * result text. Start reads both start positions, so ball and obstacle must be assigned.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 足球射门管理器 - 守门的障碍物上下移动，点击射门把球踢向左边的球门：
/// 进球得分，撞上障碍物算未进，之后球回到起点。
/// FoBall reports the result through HandleGoal / HandleObstacleHit.
/// </summary>
public class FoGameManager : MonoBehaviour
{
    [Header("游戏对象")]
    public FoBall ball;
    public Transform obstacle;          // 上下移动的障碍物（tag "zhangai"）
    public Button shootButton;

    [Header("障碍物移动")]
    public float obstacleSpeed = 2f;
    public float obstacleRange = 2f;    // 上下各移动的距离

    [Header("UI")]
    public Text scoreText;
    public Text resultText;

    [Header("设置")]
    public float resetDelay = 1f;       // 结果显示多久后球回到起点

    private Vector3 ballStartPosition;
    private Vector3 obstacleStartPosition;
    private int goals;
    private int misses;

    void Start()
    {
        ballStartPosition = ball.transform.position;
        obstacleStartPosition = obstacle.position;
        ball.Initialize(this);
        if (shootButton != null)
        {
            // A shot while the ball is already flying is ignored by FoBall itself.
            shootButton.onClick.AddListener(ball.Shoot);
        }
        UpdateUI("");
    }

    void Update()
    {
        // 障碍物在起点上下往返
        float y = Mathf.PingPong(Time.time * obstacleSpeed, obstacleRange * 2f) - obstacleRange;
        obstacle.position = obstacleStartPosition + new Vector3(0f, y, 0f);
    }

    // 进球
    public void HandleGoal()
    {
        goals++;
        UpdateUI("进球！");
        StartCoroutine(ResetBall());
    }

    // 被障碍物挡住
    public void HandleObstacleHit()
    {
        misses++;
        UpdateUI("被挡住了！");
        StartCoroutine(ResetBall());
    }

    private IEnumerator ResetBall()
    {
        yield return new WaitForSeconds(resetDelay);
        // The ball is moved back before its state is reset.
        ball.transform.position = ballStartPosition;
        ball.ResetBallState();
        UpdateUI("");
    }

    private void UpdateUI(string result)
    {
        if (scoreText != null) scoreText.text = "进球: " + goals + "  未进: " + misses;
        if (resultText != null) resultText.text = result;
    }
}
