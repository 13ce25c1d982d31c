/*
 * Spins this object every frame around rotationAxis. Its speed is interpolated between
 * initialRotationSpeed and maxRotationSpeed by the Manager's difficulty multiplier. The Manager is
 * looked up once in Start. Without one, the speed stays at initialRotationSpeed.
 */
using UnityEngine;

namespace RainbowJump.Scripts
{
    public class Rotator : MonoBehaviour
    {
        // 基础旋转速度（度/秒）
        [Header("旋转设置")]
        public float initialRotationSpeed = 90f;
        // 最大旋转速度（度/秒）
        public float maxRotationSpeed = 180f;
        
        // 当前旋转速度
        private float currentRotationSpeed;
        // CS2D管理器引用
        private Manager gameManager;
        // 当前GameObject的Transform引用（缓存）
        private Transform cachedTransform;

        [Header("旋转轴向")]
        public Vector3 rotationAxis = Vector3.forward; // 绕Z轴旋转

        /// <summary>
        /// The lookup runs only once, so a Manager created after this Start is never found.
        /// </summary>
        void Start()
        {
            // 缓存Transform引用
            cachedTransform = transform;

            // 获取Manager的引用
            gameManager = Object.FindObjectOfType<Manager>();

            // 初始化当前旋转速度
            currentRotationSpeed = initialRotationSpeed;
        }

        /// <summary>
        /// Transform.Rotate turns in local space by default, and Time.deltaTime follows timeScale,
        /// so a timeScale of 0 stops the spin.
        /// </summary>
        void Update()
        {
            // 根据游戏难度更新旋转速度
            UpdateRotationSpeed();

            // 应用旋转
            cachedTransform.Rotate(rotationAxis * currentRotationSpeed * Time.deltaTime);
        }

        /// <summary>
        /// 根据游戏难度更新旋转速度
        /// </summary>
        void UpdateRotationSpeed()
        {
            // A multiplier of 0.5 to 1.5 is mapped to 0 to 1, and Mathf.Lerp clamps anything
            // outside that range. With the defaults, a multiplier of 1.0 gives a factor of 0.5,
            // which is 135 degrees per second.
            if (gameManager != null)
            {
                // 计算难度影响系数
                float difficultyFactor = (gameManager.GetDifficultyMultiplier() - 0.5f) / (1.5f - 0.5f);
                
                // 线性插值计算当前旋转速度
                currentRotationSpeed = Mathf.Lerp(initialRotationSpeed, maxRotationSpeed, difficultyFactor);
            }
        }

        /// <summary>
        /// 外部调用：设置旋转速度范围
        /// </summary>
        public void SetRotationSpeed(float newInitialSpeed, float newMaxSpeed)
        {
            // When a Manager is present, the reset speed lasts only until the next Update
            // recomputes it from difficulty.
            initialRotationSpeed = newInitialSpeed;
            maxRotationSpeed = newMaxSpeed;
            currentRotationSpeed = initialRotationSpeed;
        }

        /// <summary>
        /// 外部调用：设置旋转轴向
        /// </summary>
        public void SetRotationAxis(Vector3 newAxis)
        {
            // The axis is not normalized, so its length scales the speed. For example, (0, 0, 2)
            // doubles it.
            rotationAxis = newAxis;
        }

        /// <summary>
        /// 获取当前旋转速度
        /// </summary>
        public float GetCurrentRotationSpeed()
        {
            // Returns the value from the most recent Update, or the value set by SetRotationSpeed.
            return currentRotationSpeed;
        }

        /// <summary>
        /// 清理引用
        /// </summary>
        void OnDestroy()
        {
            // 清理对CS2D管理器的引用
            gameManager = null;
            
            // 清理缓存的transform引用
            cachedTransform = null;
        }
    }
}
