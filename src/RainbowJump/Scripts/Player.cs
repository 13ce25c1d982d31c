/*
 * Controls the jumping player. Taps, clicks and the jump button set a short-lived jump buffer in
 * Update, and FixedUpdate consumes it by setting an upward velocity. On each physics step the
 * gravity scale switches depending on whether the player is rising or falling. Game over fires
 * once: when the player touches an "Obstacle" trigger, leaves the camera view, or drops below y =
 * -6. It then sets manager.gameOver and plays the death sound. ResetPlayer clears that state.
 * OnEnable and OnDisable set isPlaying, which gates input and jumps.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace RainbowJump.Scripts
{
    public class Player : MonoBehaviour
    {
        // 引用CS2D管理器(在Inspector中拖拽赋值)
        public Manager manager;

        [Header("组件引用")]
        public Rigidbody2D rb;
        public Button jumpButton; // 跳跃按钮引用

        [Header("跳跃设置")]
        public float jumpForce = 10f;

        [Header("跳跃物理参数")]
        public float gravityScale = 2f; // 标准重力值
        /// <summary>
        /// Both multipliers scale defaultGravity, not gravityScale. For example, if the Rigidbody
        /// starts at 1, rising uses 0.7 and falling uses 1.5, and the value of 2 holds only until
        /// the first FixedUpdate.
        /// </summary>
        public float jumpGravityMult = 0.7f; // 上升阶段重力乘数
        public float fallGravityMult = 1.5f; // 下落阶段重力乘数
        /// <summary>
        /// Input stays pending for up to this many seconds of frame time while it waits for a
        /// physics step.
        /// </summary>
        private float jumpBufferTime = 0.1f;
        


        private Renderer myRenderer; // 玩家渲染器
        private bool hasTriggeredGameOver; // 标记是否已触发游戏结束
        /// <summary>
        /// This is the Rigidbody's own scale, read before SetupPhysics overwrites it. It stays 0 if
        /// rb is unassigned at Start.
        /// </summary>
        private float defaultGravity; // 默认重力值
        private bool jumpBuffered = false; // 跳跃输入缓冲标记
        private float jumpBufferTimer = 0f; // 跳跃缓冲计时器
        private bool isPlaying; // 标记游戏是否在运行中

        void Start()
        {
            InitializeComponents();
            SetupPhysics();
            SetupJumpButton();
            hasTriggeredGameOver = false;
        }

        void InitializeComponents()
        {
            myRenderer = GetComponent<Renderer>();
            if (myRenderer == null)
            {
                myRenderer = GetComponentInChildren<Renderer>();
            }
            SetupColliders();
        }

        /// <summary>
        /// The iteration counts are global Physics2D settings, so they affect every 2D body in the
        /// scene, not only this player.
        /// </summary>
        void SetupPhysics()
        {
            if (rb != null)
            {
                // This must be read before the next line. If the order were reversed,
                // defaultGravity would hold 2 and the multipliers would compound on it.
                defaultGravity = rb.gravityScale;
                rb.gravityScale = gravityScale;
            }
            
            // 设置物理引擎参数
            Physics2D.velocityIterations = 6;
            Physics2D.positionIterations = 2;
        }

        void SetupJumpButton()
        {
            if (jumpButton != null)
            {
                jumpButton.onClick.AddListener(OnJumpButtonPressed);
            }
        }

        /// <summary>
        /// Makes sure there are two CircleCollider2D components: the first is solid, the second is
        /// a trigger for OnTriggerEnter2D. With none, both are added. With one, it keeps its radius
        /// and a 0.5 trigger is added. With two or more, the first two are forced to 0.5 and any
        /// extra colliders are left as they are.
        /// </summary>
        void SetupColliders()
        {
            CircleCollider2D[] colliders = GetComponents<CircleCollider2D>();
            
            if (colliders.Length == 0)
            {
                AddDualColliders();
                return;
            }

            if (colliders.Length == 1)
            {
                var physicsCollider = colliders[0];
                physicsCollider.isTrigger = false;

                var triggerCollider = gameObject.AddComponent<CircleCollider2D>();
                triggerCollider.isTrigger = true;
                triggerCollider.radius = 0.5f;
                return;
            }

            if (colliders.Length >= 2)
            {
                var physicsCollider = colliders[0];
                var triggerCollider = colliders[1];

                physicsCollider.isTrigger = false;
                triggerCollider.isTrigger = true;
                physicsCollider.radius = 0.5f;
                triggerCollider.radius = 0.5f;
                return;
            }
        }

        void AddDualColliders()
        {
            var physicsCollider = gameObject.AddComponent<CircleCollider2D>();
            physicsCollider.isTrigger = false;
            physicsCollider.radius = 0.5f;

            var triggerCollider = gameObject.AddComponent<CircleCollider2D>();
            triggerCollider.isTrigger = true;
            triggerCollider.radius = 0.5f;
        }

        /// <summary>
        /// OnEnable runs before Start, so input is accepted from the first frame. Disabling the
        /// component stops input and buffered jumps until it is enabled again.
        /// </summary>
        void OnEnable()
        {
            isPlaying = true;
            jumpBuffered = false;
        }

        void OnDisable()
        {
            isPlaying = false;
        }
        
        /// <summary>
        /// The buffer is set before ProcessJumpBuffer runs, so a fresh tap loses one frame's delta
        /// at once. At 60 fps, about 0.083 s of the 0.1 s remains.
        /// </summary>
        void Update()
        {
            HandleTouchInput();
            ProcessJumpBuffer();
            HandleAndroidBackKey();
            CheckPlayerFall();
        }

        void FixedUpdate()
        {
            // While rb.simulated is false, a buffered jump is not consumed. It simply expires in
            // Update.
            if (isPlaying && rb != null && rb.simulated)
            {
                ApplyDynamicGravity();
                // 在物理帧中处理缓存的跳跃
                if (jumpBuffered)
                {
                    // At most one jump happens per physics step, and clearing the flag keeps a
                    // single tap from jumping twice.
                    PerformJump();
                    jumpBuffered = false;
                    jumpBufferTimer = 0f;
                }
            }
        }

        void HandleTouchInput()
        {
            if (!isPlaying) return;

            // Only the first touch is read, and only on the frame it begins. Touches over UI are
            // ignored, so pressing a UI element does not also jump.
            if (Input.touchCount > 0)
            {
                Touch touch = Input.GetTouch(0);
                if (touch.phase == TouchPhase.Began && !IsTouchOverUI(touch))
                {
                    BufferJumpInput();
                    PlayJumpSound();
                }
            }

            if (Input.GetMouseButtonDown(0) && !IsPointerOverUI())
            {
                BufferJumpInput();
                PlayJumpSound();
            }
        }

        bool IsTouchOverUI(Touch touch)
        {
            if (UnityEngine.EventSystems.EventSystem.current == null)
                return false;
            // The fingerId overload checks the pointer of this specific touch, not the mouse.
            return UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(touch.fingerId);
        }

        bool IsPointerOverUI()
        {
            if (UnityEngine.EventSystems.EventSystem.current == null)
                return false;
            return UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
        }

        void HandleAndroidBackKey()
        {
        }

        void CheckPlayerFall()
        {
            // If manager is null, TriggerGameOver leaves the flag false, so this clamp back to
            // -5.9 repeats every frame the player drops below -6.
            if (transform.position.y < -6f && !hasTriggeredGameOver)
            {
                TriggerGameOver();
                transform.position = new Vector3(
                    transform.position.x,
                    -5.9f,
                    transform.position.z
                );
            }
        }

        void BufferJumpInput()
        {
            jumpBuffered = true;
            // Tapping again while a jump is pending refreshes the timer to the full 0.1 s.
            jumpBufferTimer = jumpBufferTime;
        }

        void ProcessJumpBuffer()
        {
            if (jumpBuffered)
            {
                jumpBufferTimer -= Time.deltaTime;
                if (jumpBufferTimer <= 0f)
                {
                    jumpBuffered = false;
                }
            }
        }

        void PerformJump()
        {
            if (rb != null)
            {
                // The whole velocity is replaced and x is set to zero, so the jump is the same
                // however fast the player was falling. For example, a velocity of (0, -8) becomes
                // (0, 10).
                rb.linearVelocity = Vector2.up * jumpForce;
            }
        }

        void ApplyDynamicGravity()
        {
            if (rb != null)
            {
                // The 0.1 threshold means near-zero speed at the top of an arc already counts as
                // falling.
                if (rb.linearVelocity.y > 0.1f)
                {
                    rb.gravityScale = defaultGravity * jumpGravityMult;
                }
                else
                {
                    rb.gravityScale = defaultGravity * fallGravityMult;
                }
            }
        }

        void PlayJumpSound()
        {
            if (manager != null)
            {
                manager.PlayTapSound();
            }
        }

        void TriggerGameOver()
        {
            // The flag is set only when a manager exists, so game over is reported at most once
            // per reset.
            if (!hasTriggeredGameOver && manager != null)
            {
                hasTriggeredGameOver = true;
                manager.gameOver = true;
                manager.PlayDeathSound();
            }
        }

        public void OnJumpButtonPressed()
        {
            // Unlike the touch path, this checks rb.simulated and skips the over-UI test, since
            // the press comes from a UI button itself.
            if (isPlaying && rb != null && rb.simulated)
            {
                BufferJumpInput();
                PlayJumpSound();
            }
        }

        void OnTriggerEnter2D(Collider2D col)
        {
            if (col.gameObject.CompareTag("Obstacle"))
            {
                TriggerGameOver();
            }
        }

        /// <summary>
        /// This only fires while the renderer is enabled, so a hidden renderer does not end the
        /// game.
        /// </summary>
        void OnBecameInvisible()
        {
            if (myRenderer != null && myRenderer.enabled && !hasTriggeredGameOver)
            {
                TriggerGameOver();
            }
        }

        /// <summary>
        /// The player is not moved. The gravity scale goes back to the field value only until the
        /// next FixedUpdate reapplies dynamic gravity.
        /// </summary>
        public void ResetPlayer()
        {
            hasTriggeredGameOver = false;
            isPlaying = true;
            jumpBuffered = false;
            if (rb != null)
            {
                rb.gravityScale = gravityScale;
                rb.linearVelocity = Vector2.zero;
            }
        }
        
        /// <summary>
        /// Goes through the same checks as the on-screen button.
        /// </summary>
        public void Jump()
        {
            OnJumpButtonPressed();
        }

        void OnDestroy()
        {
            if (jumpButton != null)
            {
                // Removing the listener stops the button from calling into this destroyed
                // component.
                jumpButton.onClick.RemoveListener(OnJumpButtonPressed);
            }
            hasTriggeredGameOver = false;
            isPlaying = false;
            jumpBuffered = false;
        }
    }
}
