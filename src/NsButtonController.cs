/*
 * An on-screen left or right button that turns each press into a timed nudge. On pointer down it
 * plays a click, looks up the Player-tagged NsPlayer if none is cached, and cancels any nudge this
 * button still has running. It then holds the player's horizontal input at -1 or 1 for
 * moveDuration before zeroing it and calling StopMoving. Releasing the pointer does nothing, and
 * disabling the button cancels its nudge and stops the player.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class NsButtonController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [Header("按钮设置")]
    public ButtonType buttonType;
    public enum ButtonType
    {
        Left,
        Right
    }
    
    [Header("移动设置")]
    public float moveDistance = 1f; // 每次移动的距离
    public float moveDuration = 0.2f; // 移动持续时间
    
    private NsPlayer player;
    private bool isMoving = false;
    private Coroutine moveCoroutine;

    void Start()
    {
        // 初始化时尝试找到玩家
        FindPlayer();
    }

    private void FindPlayer()
    {
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        if (playerObj != null)
        {
            player = playerObj.GetComponent<NsPlayer>();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // 播放点击音效
        if (NsAudioManager.Instance != null)
        {
            NsAudioManager.Instance.PlaySound(NsAudioManager.SoundType.ButtonClick);
        }
        
        // 确保能找到玩家
        if (player == null)
        {
            FindPlayer();
        }
        
        // 如果正在移动，先停止之前的协程
        if (isMoving && moveCoroutine != null)
        {
            // Tapping again before moveDuration ends restarts the timer, so rapid taps extend one
            // continuous move instead of queuing several.
            StopCoroutine(moveCoroutine);
            isMoving = false;
        }
        
        // 开始新的移动
        if (player != null)
        {
            // If no player can be found, the press only plays the click sound.
            moveCoroutine = StartCoroutine(MoveOnce());
        }
    }
    
    private System.Collections.IEnumerator MoveOnce()
    {
        isMoving = true;
        
        // 确定移动方向
        float direction = (buttonType == ButtonType.Left) ? -1f : 1f;
        
        // 设置水平输入
        player.SetHorizontalInput(direction);
        
        // 等待指定时间
        yield return new WaitForSeconds(moveDuration);
        
        // 停止移动
        player.SetHorizontalInput(0f);
        player.StopMoving();
        
        isMoving = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // 单击移动模式下，不需要处理松开事件
    }
    
    void OnDisable()
    {
        // 按钮禁用时停止所有移动
        if (moveCoroutine != null)
        {
            // Stopping the coroutine skips its own reset at the end, so the StopMoving call below
            // is what halts the player.
            StopCoroutine(moveCoroutine);
            moveCoroutine = null;
        }
        isMoving = false;
        
        if (player != null)
        {
            player.StopMoving();
        }
    }
}
