/*
 * Tracks whether the screen is being touched: ProcessMobileTouchInput sets a flag from
 * Input.touchCount, and HasTouchInput reports the last value set.
 */
using UnityEngine;

public class WJ_TouchInput : MonoBehaviour
{
    // 触摸状态
    private bool hasTouchInput = false;
    private int lastTouchCount = 0;
    
    void Update()
    {
    }
    
    // 处理移动端触摸输入
    void ProcessMobileTouchInput()
    {
        // 检测触摸状态变化
        int currentTouchCount = Input.touchCount;
        
        // 当前和上一帧都没有触摸时，跳过处理
        if (currentTouchCount == 0 && lastTouchCount == 0)
        {
            // When neither this call nor the previous one saw a touch, the flag is already false,
            // so nothing needs updating.
            return;
        }
        
        lastTouchCount = currentTouchCount;
        
        // 检测屏幕上是否有触摸输入
        if (currentTouchCount > 0)
        {
            // 标记有触摸输入（当前帧）
            hasTouchInput = true;
        }
        else
        {
            hasTouchInput = false;
        }
    }
    
    // 提供一个方法让外部检查触摸输入状态
    public bool HasTouchInput()
    {
        return hasTouchInput;
    }
    
    // 销毁时重置输入状态
    void OnDestroy()
    {
        // 重置所有输入状态
        hasTouchInput = false;
        lastTouchCount = 0;
    }
}
