/*
 * Spins this object every frame around rotationAxis, which by default points backward so it turns
 * the opposite way to Rotator. The speed runs from 50 to 120 degrees per second according to the
 * Manager's difficulty multiplier. The Manager is found once in Start. If none is found, the speed
 * stays at initialRotationSpeed.
 */
using UnityEngine;

namespace RainbowJump.Scripts
{
    public class Rotator02 : MonoBehaviour
    {
        // 基础旋转速度（度/秒）
        [Header("旋转设置")]
        public float initialRotationSpeed = 50f;
        // 最大旋转速度（度/秒）
        public float maxRotationSpeed = 120f;
        
        // 当前旋转速度
        private float currentRotationSpeed;
        // CS2D管理器引用
        private Manager gameManager;
        // 当前GameObject的Transform引用（缓存）
        private Transform cachedTransform;

        [Header("旋转轴向")]
        public Vector3 rotationAxis = Vector3.back; // 绕负Z轴旋转（与Rotator相反）

        /// <summary>
        /// FindObjectOfType runs only here, so a Manager that appears later is ignored.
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
        /// Rotation is in local space, and it is scaled by Time.deltaTime, so pausing timeScale
        /// pauses the spin.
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
            // The multiplier range 0.5 to 1.5 becomes a factor of 0 to 1, which Lerp clamps. With
            // the defaults, a multiplier of 1.0 gives 85 degrees per second, and 2.0 is capped at
            // 120.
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
            // The new current speed holds only until the next Update, if a Manager is there to
            // recompute it.
            initialRotationSpeed = newInitialSpeed;
            maxRotationSpeed = newMaxSpeed;
            currentRotationSpeed = initialRotationSpeed;
        }

        /// <summary>
        /// 外部调用：设置旋转轴向
        /// </summary>
        public void SetRotationAxis(Vector3 newAxis)
        {
            // The vector's length multiplies the speed, because it is used without normalizing.
            rotationAxis = newAxis;
        }

        /// <summary>
        /// 获取当前旋转速度
        /// </summary>
        public float GetCurrentRotationSpeed()
        {
            // This is the speed from the last Update, not a freshly computed one.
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
