/*
 * Eases the beam about the Z axis toward direction times maxTiltAngle and keeps each animal under
 * the two platforms aligned with its platform's rotation. TiltSeeSaw restarts a single coroutine
 * that moves the angle each frame, while ResetSeeSaw snaps back to level and marks the child cache
 * stale. The cache is built at the first tilt after a reset, so animals must already be parented
 * to the platforms when TiltSeeSaw is called to be included.
 */
using UnityEngine;

public class KsSeeSawController : MonoBehaviour
{
    [Header("跷跷板设置")]
    [SerializeField] private Transform beam; // 横杆
    [SerializeField] private Transform leftPlatform; // 左侧平台
    [SerializeField] private Transform rightPlatform; // 右侧平台
    [SerializeField] private Transform fulcrum;// 支点
    [Header("动画设置")]
    [SerializeField] private float maxTiltAngle = 12f; // 最大倾斜角度
    /// <summary>
    /// This is a fraction-per-second factor for the Lerp in TiltAnimation, not degrees per second.
    /// </summary>
    [SerializeField] private float tiltSpeed = 2.5f; // 倾斜速度

    // 当前目标旋转角度
    private float targetRotation = 0f;
    // 当前旋转角度
    private float currentRotation = 0f;
    // 倾斜协程
    private Coroutine tiltCoroutine;
    
    // 直接旋转状态为单位四元数，用于维持子对象垂直，提供更稳定的参考
    private Quaternion identityRotation = Quaternion.identity;
    
    // 缓存平台子对象列表，减少GetComponentsInChildren调用
    private Transform[] leftPlatformChildren;
    private Transform[] rightPlatformChildren;
    /// <summary>
    /// Cleared by ResetSeeSaw and RefreshChildrenCache; while it is true, TiltAnimation reuses the
    /// arrays even if the platforms' children have changed.
    /// </summary>
    private bool childrenCached = false;

    private void Start()
    {
        // 初始化identity quaternion
        identityRotation = Quaternion.identity;
        
        // 验证组件完整性
        if (!ValidateComponents())
        {
            // With a missing beam or platform, the seesaw is left as placed in the scene.
            return;
        }
        
        // 初始化跷跷板为水平状态
        ResetSeeSaw();
    }
    
    private bool ValidateComponents()
    {
        if (beam == null)
        {
            Debug.LogError("跷跷板横杆未设置，请检查Inspector中的引用设置");
            return false;
        }
        
        if (leftPlatform == null || rightPlatform == null)
        {
            Debug.LogError("跷跷板平台未设置，请检查Inspector中的引用设置");
            return false;
        }
        
        return true;
    }
    
    // 组件销毁时清理资源
    private void OnDestroy()
    {
        if (tiltCoroutine != null)
        {
            StopCoroutine(tiltCoroutine);
            tiltCoroutine = null;
        }
        
        StopAllCoroutines();
    }

    // 倾斜跷跷板
    public void TiltSeeSaw(int direction)
    {
        // 设置目标旋转角度
        // direction > 0 左侧下沉（左侧动物更多）
        // direction < 0 右侧下沉（右侧动物更多）
        // direction == 0 不倾斜（数量相同）
        targetRotation = direction * maxTiltAngle;

        // 停止当前协程
        if (tiltCoroutine != null)
        {
            // Stopping the running animation first keeps two coroutines from writing the beam at
            // once; the new one starts from the currentRotation the old one reached.
            StopCoroutine(tiltCoroutine);
            tiltCoroutine = null;
        }

        // 启动倾斜协程
        tiltCoroutine = StartCoroutine(TiltAnimation());
    }

    // 重置跷跷板到水平状态
    public void ResetSeeSaw()
    {
        // 停止当前协程
        if (tiltCoroutine != null)
        {
            StopCoroutine(tiltCoroutine);
            tiltCoroutine = null;
        }
        
        // 重置旋转状态
        targetRotation = 0f;
        // Zeroing currentRotation matches the beam set below, so the next tilt eases from level
        // rather than from the old angle.
        currentRotation = 0f;
        
        // 设置横杆为水平状态
        if (beam != null)
        {
            // beam.rotation is the world rotation, so the beam is levelled whatever its parent's
            // rotation.
            beam.rotation = identityRotation;
        }
        
        // 设置平台对象子对象为水平状态 - 仅重置旋转，不改变位置
        ResetPlatformChildrenRotation(leftPlatform);
        ResetPlatformChildrenRotation(rightPlatform);
        
        // 重置子对象缓存，因为可能会生成新的动物
        childrenCached = false;
    }
    
    // 重置平台对象子对象为水平状态 - 优化版本
    private void ResetPlatformChildrenRotation(Transform platform)
    {
        if (platform == null)
        {
            return;
        }
        
        // 遍历所有子对象，直接设置旋转为identity quaternion
        int childCount = platform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            // Reads live children rather than the cache, so it reaches animals parented after the
            // last caching.
            Transform child = platform.GetChild(i);
            if (child != null)
            {
                // 直接设置旋转，避免额外计算，提高性能
                child.localRotation = identityRotation;
            }
        }
    }

    // 倾斜动画协程 - 优化版本
    private System.Collections.IEnumerator TiltAnimation()
    {
        // 检查跷跷板横杆是否存在
        if (beam == null)
        {
            Debug.LogError("跷跷板横杆为空，无法执行倾斜动画");
            yield break;
        }
        
        // 缓存子平台列表 - 只执行一次
        CachePlatformChildren();
        
        // 执行倾斜动画 - 性能优化版本
        while (Mathf.Abs(currentRotation - targetRotation) > 0.1f)
        {
            // Each frame closes deltaTime × tiltSpeed of the remaining gap, about 4.2% at 60 fps.
            // A tilt from 0 to 12 therefore moves about 0.5 degrees on the first frame and needs
            // roughly 112 frames, about 1.9 s, to get within 0.1 degrees.
            currentRotation = Mathf.Lerp(currentRotation, targetRotation, Time.deltaTime * tiltSpeed);
            // 直接更新beam旋转，避免每次计算新四元数
            beam.rotation = Quaternion.Euler(0, 0, currentRotation);
            
            // 保持动物垂直 - 使用缓存的子列表
            MaintainChildrenRotationOptimized();
            
            yield return null;
        }
        
        // 确保最终位置和旋转正确
        currentRotation = targetRotation;
        beam.rotation = Quaternion.Euler(0, 0, targetRotation);
        
        // 额外执行一次确保子对象旋转正确
        MaintainChildrenRotationOptimized();
    }
    
    // 缓存平台子对象列表，减少动态查询开销
    private void CachePlatformChildren()
    {
        if (childrenCached)
        {
            return;
        }
        
        // 缓存左侧平台子对象 - 直接赋值，避免LINQ开销
        if (leftPlatform != null)
        {
            int leftChildCount = leftPlatform.childCount;
            // The arrays are a snapshot of the children at this moment; animals added later are
            // picked up only after ResetSeeSaw or RefreshChildrenCache clears the flag.
            leftPlatformChildren = new Transform[leftChildCount];
            for (int i = 0; i < leftChildCount; i++)
            {
                leftPlatformChildren[i] = leftPlatform.GetChild(i);
            }
        }
        
        // 缓存右侧平台子对象 - 直接赋值，避免LINQ开销
        if (rightPlatform != null)
        {
            int rightChildCount = rightPlatform.childCount;
            rightPlatformChildren = new Transform[rightChildCount];
            for (int i = 0; i < rightChildCount; i++)
            {
                rightPlatformChildren[i] = rightPlatform.GetChild(i);
            }
        }
        
        childrenCached = true;
    }
    
    // 优化的子对象旋转维护方法 - 使用缓存的列表
    private void MaintainChildrenRotationOptimized()
    {
        // 保持左侧平台子对象垂直
        if (leftPlatformChildren != null)
        {
            int leftCount = leftPlatformChildren.Length;
            for (int i = 0; i < leftCount; i++)
            {
                // Destroyed animals stay in the array until the next rebuild, and Unity's
                // overloaded == reports them as null, so they are skipped.
                if (leftPlatformChildren[i] != null)
                {
                    leftPlatformChildren[i].localRotation = identityRotation;
                }
            }
        }
        
        // 保持右侧平台子对象垂直
        if (rightPlatformChildren != null)
        {
            int rightCount = rightPlatformChildren.Length;
            for (int i = 0; i < rightCount; i++)
            {
                if (rightPlatformChildren[i] != null)
                {
                    rightPlatformChildren[i].localRotation = identityRotation;
                }
            }
        }
    }
    
    // 保持平台子对象垂直
    private void MaintainChildrenRotation(Transform platform)
    {
        if (platform == null)
        {
            return;
        }
        
        // 遍历所有子对象，设置旋转为identity quaternion，直接使用缓存的identityRotation
        int childCount = platform.childCount;
        // Uses the same walk over live children as ResetPlatformChildrenRotation.
        for (int i = 0; i < childCount; i++)
        {
            Transform child = platform.GetChild(i);
            if (child != null)
            {
                child.localRotation = identityRotation;
            }
        }
    }

    // 获取左侧平台
    public Transform GetLeftPlatform()
    {
        // The game manager parents new animals to these platforms, which makes them the children
        // cached and aligned here.
        return leftPlatform;
    }

    // 获取右侧平台
    public Transform GetRightPlatform()
    {
        return rightPlatform;
    }
    
    // 刷新子对象缓存 - 当生成新的动物时调用
    public void RefreshChildrenCache()
    {
        childrenCached = false;
    }
}
