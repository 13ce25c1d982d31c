using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// 打砖块游戏管理器：游戏状态（开始、进行中、结束）、挡板控制和胜负判定。
/// The state is static so the ball reads it without a reference. A lost ball ends the game,
/// the last brick broken wins it; the restart button reloads the scene.
/// </summary>
public class dzkGameManager_script : MonoBehaviour {

	// 游戏状态
	public enum GameState { Start, Playing, GameOver }
	public static GameState gameState;

	// 挡板及其移动
	public Transform paddle;
	public float paddleSpeed = 12f;     // 键盘移动速度
	public float paddleLimitX = 7.5f;   // 挡板左右移动范围

	// 小球及掉落判定高度
	public dzkBall_script ball;
	public float ballLostY = -5.5f;

	// 界面
	public GameObject startPanel;
	public GameObject gameOverPanel;
	public Text txtResult;
	public Button btnStart;
	public Button btnRestart;

	void Awake () {
		// 每次载入场景都从开始界面起
		gameState = GameState.Start;
	}

	void Start () {
		if (btnStart != null) btnStart.onClick.AddListener(StartGame);
		if (btnRestart != null) btnRestart.onClick.AddListener(RestartGame);
		if (startPanel != null) startPanel.SetActive(true);
		if (gameOverPanel != null) gameOverPanel.SetActive(false);
	}

	void Update () {
		if (gameState != GameState.Playing) return;
		MovePaddle();

		// 小球掉出底部，游戏结束
		if (ball != null && ball.transform.position.y < ballLostY) {
			GameOver();
		}
	}

	// 挡板跟随按住的鼠标或触摸，也可用左右方向键移动
	void MovePaddle () {
		if (paddle == null) return;
		Vector3 pos = paddle.position;
		if (Input.GetMouseButton(0) && Camera.main != null) {
			pos.x = Camera.main.ScreenToWorldPoint(Input.mousePosition).x;
		} else {
			pos.x += Input.GetAxisRaw("Horizontal") * paddleSpeed * Time.deltaTime;
		}
		pos.x = Mathf.Clamp(pos.x, -paddleLimitX, paddleLimitX);
		paddle.position = pos;
	}

	// 开始游戏：小球在状态变为Playing时自动发射
	public void StartGame () {
		if (startPanel != null) startPanel.SetActive(false);
		gameState = GameState.Playing;
	}

	// 游戏结束（小球掉落或游戏中按返回键）
	public void GameOver () {
		EndGame("游戏结束");
	}

	// 检查胜利条件：被击中的砖块在本帧末才销毁，所以下一帧再数
	public void CheckWinCondition () {
		StartCoroutine(CheckBricksNextFrame());
	}

	IEnumerator CheckBricksNextFrame () {
		yield return null;
		if (gameState == GameState.Playing && FindObjectsOfType<dzkBrick_script>().Length == 0) {
			EndGame("恭喜过关");
		}
	}

	void EndGame (string result) {
		if (gameState == GameState.GameOver) return;
		gameState = GameState.GameOver;
		if (ball != null) ball.ResetBall();   // 停住小球
		if (txtResult != null) txtResult.text = result;
		if (gameOverPanel != null) gameOverPanel.SetActive(true);
	}

	// 重新开始：重新载入本场景，砖块和得分复原
	public void RestartGame () {
		SceneManager.LoadScene(SceneManager.GetActiveScene().name);
	}

	// 退出应用（开始界面或结束界面按返回键）
	public void ExitApplication () {
		#if UNITY_ANDROID && !UNITY_EDITOR
		Application.Quit();
		#endif
	}
}
