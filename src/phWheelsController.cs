/*
 * Drives a two-wheeled vehicle through its WheelJoint2D motors. Touch input arrives as pointer
 * events on UI buttons, and keyboard input is read each frame. Both set flags that FixedUpdate
 * reads at a throttled interval. Holding forward alone accelerates the motors. Holding backward
 * coasts the speed toward zero. Holding nothing brakes hard. Buttons and wheels can be found by
 * name at runtime, and ResetState rebinds them.
 */
using UnityEngine;
using UnityEngine.UI;

public class phWheelsController : MonoBehaviour
{
    [SerializeField] 
    WheelJoint2D backWheel;
    [SerializeField] 
    WheelJoint2D forwardWheel;
    [SerializeField] 
    float maxMotorSpeed = 2400f; 
    [SerializeField] 
    float forwardWheelMultiplier = 0.92f;
    [SerializeField] 
    float acceleration = 8f; 
    [SerializeField] 
    float brakingForce = 100000f; 
    [SerializeField] 
    float maxTorque = 16000f; 
    [SerializeField] 
    float decelerationRate = 12f; 
    
    [Header("触摸控制")]
    [SerializeField]
    Button forwardButton;
    [SerializeField]
    Button backwardButton;
    
    /// <summary>
    /// Always zero or negative while driving, because UpdateMotorSpeed targets -maxMotorSpeed; it
    /// is shared by acceleration, deceleration and torque calculation.
    /// </summary>
    float currentMotorSpeed = 0f;
    bool isForwardPressed = false;
    bool isBackwardPressed = false;
    bool isKeyboardForward = false;
    bool isKeyboardBackward = false;
    /// <summary>
    /// JointMotor2D is a struct, so these copies are edited and then assigned back to the joint's
    /// motor property for the change to take effect.
    /// </summary>
    private JointMotor2D backMotor; 
    private JointMotor2D forwardMotor;
    private Rigidbody2D bikeRigidbody;
    
    float physicsUpdateTimer = 0f;
    const float PHYSICS_UPDATE_INTERVAL = 0.025f;

    void Awake()
    {
        if (backWheel == null) 
            backWheel = transform.Find("BackWheel")?.GetComponent<WheelJoint2D>();
        if (forwardWheel == null) 
            forwardWheel = transform.Find("ForwardWheel")?.GetComponent<WheelJoint2D>();
        
        bikeRigidbody = GetComponent<Rigidbody2D>();
        if (bikeRigidbody != null)
        {
            bikeRigidbody.interpolation = RigidbodyInterpolation2D.Interpolate; 
        }
        
        backMotor = new JointMotor2D();
        forwardMotor = new JointMotor2D();
        
        FindControlButtons();
    }
    
    void Start()
    {
        // Listeners are attached in Start, after Awake has looked up any unassigned buttons.
        SetupButtonListeners();
    }
    
    void FindControlButtons()
    {
        GameObject gameplayPanel = GameObject.Find("GameplayPanel");
        if (gameplayPanel != null)
        {
            if (forwardButton == null)
            {
                Transform t = gameplayPanel.transform.Find("ForwardButton");
                // Each button is looked up under two alternative names; a missing GameplayPanel
                // leaves both buttons unset.
                if (t == null) t = gameplayPanel.transform.Find("MoveButton");
                if (t != null) forwardButton = t.GetComponent<Button>();
            }
            
            if (backwardButton == null)
            {
                Transform t = gameplayPanel.transform.Find("BackwardButton");
                if (t == null) t = gameplayPanel.transform.Find("BrakeButton");
                if (t != null) backwardButton = t.GetComponent<Button>();
            }
        }
    }
    
    void SetupButtonListeners()
    {
        SetupButtonEventTrigger(forwardButton, OnForwardButtonPressed, OnForwardButtonReleased);
        SetupButtonEventTrigger(backwardButton, OnBackwardButtonPressed, OnBackwardButtonReleased);
    }

    void SetupButtonEventTrigger(Button button, System.Action onPressed, System.Action onReleased)
    {
        if (button != null)
        {
            // Existing onClick handlers and triggers are cleared so that repeated calls from
            // ResetState do not stack duplicate listeners.
            button.onClick.RemoveAllListeners();
            
            UnityEngine.EventSystems.EventTrigger trigger = button.GetComponent<UnityEngine.EventSystems.EventTrigger>();
            if (trigger == null)
            {
                trigger = button.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
            }
            
            trigger.triggers.Clear();
            
            UnityEngine.EventSystems.EventTrigger.Entry clickEntry = new UnityEngine.EventSystems.EventTrigger.Entry();
            clickEntry.eventID = UnityEngine.EventSystems.EventTriggerType.PointerDown;
            clickEntry.callback.AddListener((data) => { onPressed?.Invoke(); });
            trigger.triggers.Add(clickEntry);
            
            UnityEngine.EventSystems.EventTrigger.Entry clickUpEntry = new UnityEngine.EventSystems.EventTrigger.Entry();
            clickUpEntry.eventID = UnityEngine.EventSystems.EventTriggerType.PointerUp;
            clickUpEntry.callback.AddListener((data) => { onReleased?.Invoke(); });
            trigger.triggers.Add(clickUpEntry);
            
            UnityEngine.EventSystems.EventTrigger.Entry exitEntry = new UnityEngine.EventSystems.EventTrigger.Entry();
            exitEntry.eventID = UnityEngine.EventSystems.EventTriggerType.PointerExit;
            // PointerExit also releases, so dragging a finger off the button stops input even
            // without a PointerUp on it.
            exitEntry.callback.AddListener((data) => { onReleased?.Invoke(); });
            trigger.triggers.Add(exitEntry);
        }
    }
    
    public void OnForwardButtonPressed()
    {
        isForwardPressed = true;
    }
    
    public void OnForwardButtonReleased()
    {
        isForwardPressed = false;
    }
    
    public void OnBackwardButtonPressed()
    {
        isBackwardPressed = true;
    }
    
    public void OnBackwardButtonReleased()
    {
        isBackwardPressed = false;
    }
    
    void Update() 
    {
        HandleKeyboardInput();
    }
    
    /// <summary>
    /// Polled every frame in Update so key state is fresh when the less frequent physics step reads
    /// it.
    /// </summary>
    void HandleKeyboardInput()
    {
        if (Input.GetKey(KeyCode.RightArrow))
        {
            isKeyboardForward = true;
        }
        else
        {
            isKeyboardForward = false;
        }
        
        if (Input.GetKey(KeyCode.DownArrow))
        {
            isKeyboardBackward = true;
        }
        else
        {
            isKeyboardBackward = false;
        }
    }
    
    void FixedUpdate()
    {
        // The timer resets to zero rather than subtracting the interval. With a fixedDeltaTime of
        // 0.02, it reaches 0.04 on the second step, so motors update every other physics step.
        physicsUpdateTimer += Time.fixedDeltaTime;
        if (physicsUpdateTimer >= PHYSICS_UPDATE_INTERVAL)
        {
            physicsUpdateTimer = 0f;
            
            bool forward = isForwardPressed || isKeyboardForward;
            bool backward = isBackwardPressed || isKeyboardBackward;
            
            if (forward && !backward)
            {
                UpdateMotorSpeed();
                ApplyMotorForce();
            }
            else if (backward)
            {
                ApplyDeceleration();
            }
            else
            {
                ApplyBrakes();
            }
        }
    }
    
    void UpdateMotorSpeed()
    {
        float targetSpeed = maxMotorSpeed * -1f;
        float speedRatio = Mathf.Abs(currentMotorSpeed) / maxMotorSpeed;
        
        float dynamicAccel = acceleration;
        
        if (speedRatio < 0.3f)
        {
            dynamicAccel *= 1.4f;
        }
        else if (speedRatio > 0.7f)
        {
            dynamicAccel *= 0.7f;
        }
        
        // The lerp fraction is boosted by 1.4 below 30% of max speed and cut to 0.7 above 70%.
        // With acceleration 8 and a 0.02 step, the first update from rest moves 0.224 of the way,
        // to -537.6.
        currentMotorSpeed = Mathf.Lerp(currentMotorSpeed, targetSpeed, dynamicAccel * Time.fixedDeltaTime);
    }
    
    void ApplyDeceleration()
    {
        float targetSpeed = 0f;
        // Moves a fixed fraction toward zero per update (12 × 0.02 = 0.24 at a 0.02 step) and
        // keeps the motor applied, so the wheels slow gradually instead of locking.
        currentMotorSpeed = Mathf.Lerp(currentMotorSpeed, targetSpeed, decelerationRate * Time.fixedDeltaTime);
        
        ApplyMotorForce();
    }
    
    void ApplyMotorForce()
    {
        float speedRatio = Mathf.Abs(currentMotorSpeed) / maxMotorSpeed;
        // Torque falls by up to 15% at full speed: 16000 at rest and 13600 at max speed with the
        // defaults.
        float dynamicTorque = maxTorque * (1f - speedRatio * 0.15f);
        
        backMotor.motorSpeed = currentMotorSpeed;
        backMotor.maxMotorTorque = dynamicTorque;
        backWheel.motor = backMotor;
        backWheel.useMotor = true;
        
        // The front wheel turns at a fraction of the rear speed (0.92 by default).
        forwardMotor.motorSpeed = currentMotorSpeed * forwardWheelMultiplier;
        forwardMotor.maxMotorTorque = dynamicTorque;
        forwardWheel.motor = forwardMotor;
        forwardWheel.useMotor = true;
    }
    
    void ApplyBrakes()
    {
        backMotor.motorSpeed = 0f;
        backMotor.maxMotorTorque = brakingForce;
        backWheel.motor = backMotor;
        backWheel.useMotor = true;
        
        forwardMotor.motorSpeed = 0f;
        forwardMotor.maxMotorTorque = brakingForce;
        forwardWheel.motor = forwardMotor;
        forwardWheel.useMotor = true;
        
        // Zeroing the speed makes the next acceleration start from rest.
        currentMotorSpeed = 0f;
    }
    
    public void ResetState()
    {
        currentMotorSpeed = 0f;
        isForwardPressed = false;
        isBackwardPressed = false;
        isKeyboardForward = false;
        isKeyboardBackward = false;
        physicsUpdateTimer = 0f;
        
        // Called before the buttons are rebound, so the wheels are held still even if no button is
        // found.
        ApplyBrakes();
        
        FindControlButtons();
        SetupButtonListeners();
    }
}
