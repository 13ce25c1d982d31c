/*
 * Runs a breakout-style ball. It waits, kinematic, until the game manager's static gameState
 * changes to Playing, then a delayed Invoke launches it straight up. Update watches for that state
 * change, caps speed at maxSpeed, and sends Escape to the manager to end or exit. A brick hit adds
 * the brick's score, refreshes the score text, destroys the brick and asks the manager to check
 * for a win. Brick and paddle hits also add speedIncrement to the speed. ResetBall returns the
 * ball to waiting and relaunches it after 0.1s if play is already on.
 */
using UnityEngine;
using UnityEngine.UI;

public class dzkBall_script : MonoBehaviour {
	
	// 小球的初始速度（可在Inspector中调整）
	public float ballInitialVelocity = 10f;	
	// 是否自动发射（不需要玩家点击发球）
	public bool autoLaunch = true;
	
	// 碰撞音效
	public AudioClip sfxBrickHit;
	public AudioClip sfxPaddleBorderHit;
	
	// 速度控制
	public float speedIncrement = 0.1f;    // 每次碰撞后速度增加量
	public float maxSpeed = 15f;           // 最大速度限制	
	public float autoLaunchDelay = 0.5f;   // 自动发射延迟时间
	
	// 计分系统
	public Text txtScore;
	
	// 私有变量
	private Rigidbody2D rb2D;
	private AudioSource audioSource;
	/// <summary>
	/// Gates collisions, the speed cap and launching, so a second LaunchBall call does nothing.
	/// </summary>
	private bool ballInPlay;
	private int totalScore;
	
	// 游戏状态引用
	private bool gameStateChanged;
	/// <summary>
	/// Snapshot compared against the static state each frame to detect transitions.
	/// </summary>
	private dzkGameManager_script.GameState lastGameState;
	
	// 缓存Transform组件
	private Transform ballTransform;
	
	// 游戏管理器引用
	private dzkGameManager_script gameManager;
	
	// 平台检测
	private bool isAndroidPlatform;
	
	void Start () {
		// 获取主要组件引用
		rb2D = GetComponent<Rigidbody2D>();
		audioSource = GetComponent<AudioSource>();
		ballTransform = transform;
		gameManager = FindObjectOfType<dzkGameManager_script>();
		
		// 记录初始游戏状态
		lastGameState = dzkGameManager_script.gameState;
		
		// 检测平台
		isAndroidPlatform = Application.platform == RuntimePlatform.Android;
		
		// 优化物理设置 - 提高碰撞精度
		if (rb2D != null)
		{
			// Continuous detection keeps a fast ball from passing through thin bricks between
			// physics steps.
			rb2D.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
			rb2D.interpolation = RigidbodyInterpolation2D.Interpolate;
		}
	}
	
	void Update () {
		// 处理返回键
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			HandleBackButton();
		}
		
		// 检查游戏状态是否发生变化（只在状态变化时标记，避免废资源消耗）
		if (lastGameState != dzkGameManager_script.gameState)
		{
			gameStateChanged = true;
			lastGameState = dzkGameManager_script.gameState;
			
			// 如果游戏状态变为Playing且小球处于等待状态，则自动发球
			if (autoLaunch && dzkGameManager_script.gameState == dzkGameManager_script.GameState.Playing && !ballInPlay)
			{
				// This fires only on a transition. A state that is already Playing at Start
				// launches nothing here, and ResetBall covers that case.
				Invoke("LaunchBall", autoLaunchDelay);
			}
		}
			
		// 速度限制 - 防止球体过快
		if (ballInPlay && rb2D != null)
		{
			// Comparing squared values avoids a square root. With maxSpeed 15 the threshold is
			// 225.
			if (rb2D.linearVelocity.sqrMagnitude > maxSpeed * maxSpeed)
			{
				rb2D.linearVelocity = rb2D.linearVelocity.normalized * maxSpeed;
			}
		}
	}
	
	// 处理返回按钮
	void HandleBackButton()
	{
		// States other than these three do nothing.
		switch (dzkGameManager_script.gameState)
		{
			case dzkGameManager_script.GameState.Playing:
				// 游戏中按返回键结束游戏
				if (gameManager != null)
				{
					gameManager.GameOver(); // 通过GameOver方法处理游戏结束
				}
				break;
			case dzkGameManager_script.GameState.GameOver:
				// 游戏结束状态按返回键退出游戏
				if (gameManager != null)
				{
					gameManager.ExitApplication();
				}
				break;
			case dzkGameManager_script.GameState.Start:
				// 开始界面按返回键退出游戏
				if (gameManager != null)
				{
					gameManager.ExitApplication();
				}
				break;
		}
	}
	
	// 处理Android返回键事件
	void HandleAndroidBackButton()
	{
		HandleBackButton(); // 直接调用统一的处理方法
	}
	
	// 发射球体的方法
	void LaunchBall() {
		if (ballInPlay || rb2D == null) return;
		
		// 清除父对象关系
		ballTransform.parent = null;
		// Set before the velocity so collision handling applies from the first contact.
		ballInPlay = true;
		
		// 启用刚体物理
		rb2D.isKinematic = false;
		rb2D.gravityScale = 0f; // 确保没有重力影响
		// Each launch goes straight up at ballInitialVelocity, so the paddle is what creates any
		// angle.
		rb2D.linearVelocity = Vector2.up * ballInitialVelocity;
	}
	
	// 碰撞检测处理
	void OnCollisionEnter2D (Collision2D coll) {
		// Contacts while waiting on the paddle are ignored.
		if (!ballInPlay || rb2D == null) return;
		
		// 缓存标签比较以提高性能
		string tag = coll.gameObject.tag;
		
		// 碰撞砖块（反弹方向不变）
		if (tag == "Brick") {
			// 播放砖块碰撞音效
			PlayCollisionSound(sfxBrickHit);
			
			// 获取碰撞的砖块并计分
			dzkBrick_script brick = coll.gameObject.GetComponent<dzkBrick_script>();
			if (brick != null) {
				// Score is added only if the brick carries dzkBrick_script, but the brick is
				// destroyed either way.
				totalScore += brick.score;
				UpdateScoreUI();
			}
			
			// 销毁砖块
			Destroy(coll.gameObject);
			
			// 检查胜利条件
			if (gameManager != null) {
				gameManager.CheckWinCondition();
			}
			
			// 碰撞砖块后速度增加
			IncreaseSpeed();
			// Returning keeps a brick contact from also being handled by the paddle or wall
			// checks.
			return;
		}
		
		// 碰撞玩家挡板：改变反弹角度
		if (tag == "Player" || coll.gameObject.name.Contains("dzkPaddle")) {
			// 播放挡板碰撞音效
			PlayCollisionSound(sfxPaddleBorderHit);
			
			// 计算球体相对挡板中心的偏移量
			float hitFactor = (ballTransform.position.x - coll.transform.position.x) / (coll.collider.bounds.size.x * 0.5f);
			
			// 根据碰撞位置计算新角度 (范围约-60度到60度)
			float angle = Mathf.Clamp(hitFactor, -1f, 1f) * 60f;
			
			// 设置新速度方向 (始终朝上)
			Vector2 newDirection = new Vector2(Mathf.Sin(angle * Mathf.Deg2Rad), Mathf.Abs(Mathf.Cos(angle * Mathf.Deg2Rad)));
			
			// 获取当前速度大小
			float currentSpeed = rb2D.linearVelocity.magnitude;
			
			// 应用新方向
			rb2D.linearVelocity = newDirection * currentSpeed;
			
			// 确保球体始终向上运动
			if (rb2D.linearVelocity.y < 0)
				rb2D.linearVelocity = new Vector2(rb2D.linearVelocity.x, -rb2D.linearVelocity.y);
			
			// 挡板碰撞时增加速度
			IncreaseSpeed();
			return;
		}
		
		// 碰撞qiang效果：播放音效，速度保持不变
		if (tag == "qiang") {
			// 播放边界碰撞音效
			PlayCollisionSound(sfxPaddleBorderHit);
			
			// 在边界碰撞时，确保球至少有最小速度
			if (rb2D.linearVelocity.sqrMagnitude < 25f) { // 最小25的平方值
				// Slow wall rebounds are raised to 5 units/s (25 = 5²). A zero velocity stays zero
				// because its normalized form is zero.
				rb2D.linearVelocity = rb2D.linearVelocity.normalized * 5f;
			}
		}
	}
	
	// 更新得分UI
	void UpdateScoreUI() {
		if (txtScore != null) {
			// Pads to six digits, e.g. 150 shows as 000150.
			txtScore.text = totalScore.ToString("000000");
		}
	}
	
	// 播放碰撞音效
	void PlayCollisionSound(AudioClip clip) {
		// A sound that is already playing blocks new ones, so rapid hits drop their sounds.
		if (clip != null && audioSource != null && !audioSource.isPlaying) {
			audioSource.clip = clip;
			audioSource.Play();
		}
	}
	
	// 增加小球速度（用于增加游戏难度）
	void IncreaseSpeed() {
		if (rb2D == null) return;
		
		// 获取当前速度
		float currentSpeed = rb2D.linearVelocity.magnitude;
		
		// 计算新速度（不超过最大速度限制）
		float newSpeed = Mathf.Min(currentSpeed + speedIncrement, maxSpeed);
		
		// 应用新速度
		rb2D.linearVelocity = rb2D.linearVelocity.normalized * newSpeed;
	}
	
	// 重置小球位置和状态（开始新游戏或重新开始时使用）
	public void ResetBall() {
		// 取消任何延迟操作
		CancelInvoke("LaunchBall");
		
		// 确保组件存在
		if (rb2D == null) 
		{
			rb2D = GetComponent<Rigidbody2D>();
			if (rb2D == null) {
				Debug.LogWarning("球体缺少Rigidbody2D组件，尝试添加...");
				// A body added at runtime gets the same collision and interpolation settings as
				// Start applies.
				rb2D = gameObject.AddComponent<Rigidbody2D>();
				rb2D.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
				rb2D.interpolation = RigidbodyInterpolation2D.Interpolate;
			}
		}
		
		if (audioSource == null) {
			audioSource = GetComponent<AudioSource>();
		}
		
		// 重置状态标志
		ballInPlay = false;
		
		// 重置物理状态
		if (rb2D != null) {
			rb2D.linearVelocity = Vector2.zero;
			rb2D.angularVelocity = 0f;
			// Kinematic holds the ball still until LaunchBall turns physics back on.
			rb2D.isKinematic = true;
			rb2D.gravityScale = 0f;
		}
		
		// 尝试发球
		if (autoLaunch && dzkGameManager_script.gameState == dzkGameManager_script.GameState.Playing) {
			// Relaunches only when play is already on; otherwise the state-change check in Update
			// launches it later.
			Invoke("LaunchBall", 0.1f); // 短暂延迟发球
		}
	}
	
	// 获取当前得分（用于外部系统查询）
	public int GetCurrentScore()
	{
		return totalScore;
	}
	
	// 简化的重置小球分数方法
	public void ResetScore()
	{
		totalScore = 0;
		// Clears the displayed score as well, so the text does not show the old total.
		UpdateScoreUI();
	}
	
	// 对象销毁时清理
	void OnDestroy()
	{
		// 取消所有调用
		CancelInvoke();
	}
}
