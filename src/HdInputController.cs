/*
 * Turns keyboard keys and on-screen buttons into calls on the game manager: holding left or right
 * moves the current fruit, and Space or the drop button drops it. The left and right buttons get
 * pointer down, up and exit entries on an EventTrigger, and these set two pressed flags. Each
 * frame, Update turns those flags and the arrow keys into a signed speed. Input is read only while
 * the manager's state is Playing. CleanUp removes the listeners and trigger entries, clears the
 * flags and drops every reference.
 */
using UnityEngine;
using UnityEngine.UI;

public class HdInputController : MonoBehaviour
{
    // 引用
    private HdGameManager gameManager;
    
    [Header("UI按钮引用")]
    public Button leftButton;
    public Button rightButton;
    public Button dropButton;
    
    // 移动控制
    private bool isLeftButtonPressed = false;
    private bool isRightButtonPressed = false;
    
    // 清理标记
    private bool isCleanedUp = false;
    
    
    [Header("移动控制设置")]
    public float moveSpeed = 3f;
    
    void Awake()
    {
        // 获取游戏管理器引用
        gameManager = FindObjectOfType<HdGameManager>();
        // The manager is found by a scene search rather than through Instance. If none exists,
        // Update returns at once and the drop listener does nothing.
        if (gameManager == null)
        {
            Debug.LogError("场景中找不到游戏管理器！");
        }
        
        SetupButtonEvents();
    }
    
    // 设置按钮事件
    private void SetupButtonEvents()
    {
        if (leftButton != null)
        {
            // Left and right need a held state, so they use EventTrigger entries; the drop button
            // only needs a click.
            SetupButtonTrigger(leftButton, true);
        }
        
        if (rightButton != null)
        {
            SetupButtonTrigger(rightButton, false);
        }
        
        if (dropButton != null)
        {
            dropButton.onClick.AddListener(() => {
                if (gameManager != null)
                {
                    gameManager.DropCurrentFruit();
                }
            });
        }
    }
    
    // 添加按钮事件触发器
    private void SetupButtonTrigger(Button button, bool isLeftButton)
    {
        // Reuses an EventTrigger already on the button and otherwise adds one.
        var eventTrigger = button.gameObject.GetComponent<UnityEngine.EventSystems.EventTrigger>();
        if (eventTrigger == null)
        {
            eventTrigger = button.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        }
        
        // 指针按下时
        var pointerDown = new UnityEngine.EventSystems.EventTrigger.Entry();
        pointerDown.eventID = UnityEngine.EventSystems.EventTriggerType.PointerDown;
        // The captured isLeftButton decides which of the two flags each callback writes.
        pointerDown.callback.AddListener((data) => { 
            if (isLeftButton)
                isLeftButtonPressed = true;
            else
                isRightButtonPressed = true;
        });
        eventTrigger.triggers.Add(pointerDown);
        
        // 指针松开时
        var pointerUp = new UnityEngine.EventSystems.EventTrigger.Entry();
        pointerUp.eventID = UnityEngine.EventSystems.EventTriggerType.PointerUp;
        pointerUp.callback.AddListener((data) => { 
            if (isLeftButton)
                isLeftButtonPressed = false;
            else
                isRightButtonPressed = false;
        });
        eventTrigger.triggers.Add(pointerUp);
        
        // 指针离开时
        var pointerExit = new UnityEngine.EventSystems.EventTrigger.Entry();
        // Leaving the button counts as a release, so dragging a pointer off it stops the movement.
        pointerExit.eventID = UnityEngine.EventSystems.EventTriggerType.PointerExit;
        pointerExit.callback.AddListener((data) => { 
            if (isLeftButton)
                isLeftButtonPressed = false;
            else
                isRightButtonPressed = false;
        });
        eventTrigger.triggers.Add(pointerExit);
    }
    
    /// <summary>
    /// Keyboard and buttons are both handled each frame, so an arrow key held together with a
    /// button moves the fruit by both amounts in that frame.
    /// </summary>
    void Update()
    {
        // 只在游戏进行中时处理输入
        if (gameManager == null || gameManager.CurrentState != HdGameManager.GameState.Playing)
            return;
        
        // 处理键盘输入（保留键盘控制作为备选）
        HandleKeyboardInput();
        
        // 处理按钮输入
        HandleButtonInput();
    }
    
    // 处理键盘输入
    private void HandleKeyboardInput()
    {
        float horizontalInput = 0;
        
        // Left wins when both arrows are held.
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            horizontalInput = -moveSpeed;
        }
        else if (Input.GetKey(KeyCode.RightArrow))
        {
            horizontalInput = moveSpeed;
        }
        
        if (horizontalInput != 0)
        {
            gameManager.MoveCurrentFruit(horizontalInput);
        }
        
        // 空格键放下水果（保留键盘控制作为备选）
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // DropCurrentFruit ignores the key while no fruit is held, for example during the
            // delay after a drop.
            gameManager.DropCurrentFruit();
        }
    }
    
    // 处理按钮输入
    private void HandleButtonInput()
    {
        float horizontalInput = 0;
        
        // Left wins when both buttons are pressed, and the speed is the same moveSpeed the
        // keyboard uses.
        if (isLeftButtonPressed)
        {
            horizontalInput = -moveSpeed;
        }
        else if (isRightButtonPressed)
        {
            horizontalInput = moveSpeed;
        }
        
        // 移动当前水果
        if (horizontalInput != 0)
        {
            gameManager.MoveCurrentFruit(horizontalInput);
        }
    }
    
    // 清理方法
    private void OnDestroy()
    {
        CleanUp();
    }

    private void OnApplicationQuit()
    {
        CleanUp();
    }

    public void CleanUp()
    {
        // Guards against a second run when both OnDestroy and OnApplicationQuit call this.
        if (isCleanedUp) return;
        isCleanedUp = true;

        RemoveButtonListeners();
        ClearEventTriggers();
        ResetInputStates();
        ClearReferences();
    }

    private void RemoveButtonListeners()
    {
        if (dropButton != null)
        {
            // Removes every click listener on the drop button, including any added by other
            // scripts.
            dropButton.onClick.RemoveAllListeners();
        }
    }

    private void ClearEventTriggers()
    {
        if (leftButton != null)
        {
            var trigger = leftButton.GetComponent<UnityEngine.EventSystems.EventTrigger>();
            if (trigger != null)
            {
                // Clears all entries on the trigger, not only the three added here.
                trigger.triggers.Clear();
            }
        }

        if (rightButton != null)
        {
            var trigger = rightButton.GetComponent<UnityEngine.EventSystems.EventTrigger>();
            if (trigger != null)
            {
                trigger.triggers.Clear();
            }
        }
    }

    private void ResetInputStates()
    {
        isLeftButtonPressed = false;
        isRightButtonPressed = false;
    }

    private void ClearReferences()
    {
        // With gameManager null, Update returns at once from then on.
        gameManager = null;
        leftButton = null;
        rightButton = null;
        dropButton = null;
    }
} 
