/*
 * Gathers player input from the action set, on-screen menu flags, arrow keys and optional
 * accelerometer tilt, and exposes it as movement, rotation, power-up and menu values for other
 * code to read. UpdateInput runs every FixedUpdate, and also every Update while the time scale is
 * zero, since FixedUpdate is not called while time is stopped. With controls disabled, gameplay
 * values are cleared each step and the sampled input only dismisses tutorial steps, while menu
 * presses are still tracked. SetControls and SetTilt switch these modes, and the PhysicsPlayer
 * reference is assigned by the player object.
 */
using UnityEngine;

public class InputController : Singleton<InputController>
{
    private UphillRushActionSet actionSet;

    private PhysicalPlayer physicsPlayer;

    private float rotationValue;

    private float movementValue;

    private bool didPressPowerup;

    [HideInInspector]
    public bool menuMoveBackward;

    [HideInInspector]
    public bool menuMoveForward;

    [HideInInspector]
    public bool menuRotateLeft;

    [HideInInspector]
    public bool menuRotateRight;

    [HideInInspector]
    public bool menuPowerupUsed;

    [HideInInspector]
    public bool menuPowerupUsedTutorial;

    private bool isMenuPressed;

    [HideInInspector]
    public bool menuPressedMenu;

    private bool controlsEnabled;

    private bool isTiltEnabled;

    private float previousTiltValue;

    public PhysicalPlayer PhysicsPlayer
    {
        get
        {
            return physicsPlayer;
        }
        set
        {
            physicsPlayer = value;
        }
    }

    public float Movement
    {
        get
        {
            return movementValue;
        }
    }

    public float Rotation
    {
        get
        {
            return rotationValue;
        }
    }

    public bool DidPressPowerup
    {
        get
        {
            return didPressPowerup;
        }
    }

    public bool DidPressMenu
    {
        get
        {
            return isMenuPressed;
        }
    }

    private void Awake()
    {
        actionSet = new UphillRushActionSet();
    }

    private void Update()
    {
        if (Time.timeScale == 0f)
        {
            UpdateInput();
        }
    }

    private void FixedUpdate()
    {
        UpdateInput();
    }

    private float CalculateTiltRotation()
    {
        float tiltValue = Input.acceleration.x;
        // A reading that jumps past 0.8 from below, or from above 0.8 to below -0.8, is ignored for
        // one frame and the previous tilt is returned, damping sudden spikes.
        if ((tiltValue > 0.8f && previousTiltValue < 0.8f) || (tiltValue < -0.8f && previousTiltValue > 0.8f))
        {
            float lastTilt = previousTiltValue;
            previousTiltValue = tiltValue;
            // The result is doubled, so a reading of 0.4 gives 0.8. On a spike the new reading is
            // still stored, so the next call compares against it and the spike is held back only
            // once.
            return lastTilt * 2f;
        }
        previousTiltValue = tiltValue;
        return tiltValue * 2f;
    }

    internal void ResetInput()
    {
        movementValue = 0f;
        rotationValue = 0f;
        didPressPowerup = false;
        // While the tutorial state is 14, the on-screen power-up flag is left set here.
        if (TutorialManager.TutorialState != 14)
        {
            menuPowerupUsed = false;
        }
    }

    /// <summary>
    /// Always clears the menu press; pass true to also clear all on-screen button flags.
    /// </summary>
    internal void ResetMenuInput(bool shouldResetButtons = false)
    {
        isMenuPressed = false;
        menuPressedMenu = false;
        if (shouldResetButtons)
        {
            menuMoveBackward = false;
            menuMoveForward = false;
            menuRotateLeft = false;
            menuRotateRight = false;
            menuPowerupUsed = false;
            menuPowerupUsedTutorial = false;
        }
    }

    private void UpdateInput()
    {
        if (!controlsEnabled)
        {
            ResetInput();
            // Menu presses are tracked even while gameplay controls are off.
            isMenuPressed = (actionSet.MenuPressed || menuPressedMenu);
            // These locals shadow the fields, so Movement and Rotation stay at the zero set by
            // ResetInput and the sampled values only drive the tutorial checks below.
            float movementValue = GetMovementValue();
            float rotationValue = GetRotationValue();
            // Tutorial steps 3, 4 and 5 are hidden once the player gives the matching movement or
            // rotation input while that step is showing.
            if (TutorialManager.TutorialState == 3 && movementValue != 0f && Singleton<TutorialManager>.Instance.IsShowing("step_3"))
            {
                Singleton<TutorialManager>.Instance.HideStep("step_3");
            }
            if (TutorialManager.TutorialState == 4 && rotationValue != 0f && Singleton<TutorialManager>.Instance.IsShowing("step_4"))
            {
                Singleton<TutorialManager>.Instance.HideStep("step_4");
            }
            if (TutorialManager.TutorialState == 5 && rotationValue != 0f && Singleton<TutorialManager>.Instance.IsShowing("step_5"))
            {
                Singleton<TutorialManager>.Instance.HideStep("step_5");
            }
        }
        else
        {
            this.movementValue = GetMovementValue();
            this.rotationValue = GetRotationValue();
            // Power-up and menu presses count if either the action set or the on-screen flag
            // reports them.
            didPressPowerup = (actionSet.ActivatePowerupPressed || menuPowerupUsed);
            isMenuPressed = (actionSet.MenuPressed || menuPressedMenu);
        }
    }

    private float GetMovementValue()
    {
        float movement = 0f;
        // Backward and forward each add 1 in opposite directions and cancel when both are held, so
        // the result is -1, 0 or 1.
        if (menuMoveBackward || actionSet.MoveBackwardPressed)
        {
            movement -= 1f;
        }
        if (menuMoveForward || actionSet.MoveForwardPressed)
        {
            movement += 1f;
        }
        return movement;
    }

    private float GetRotationValue()
    {
        // Tilt, on-screen or action-set presses, and arrow keys all add up and the sum is not
        // clamped: a tilt of 0.5 with right pressed and the right arrow held gives 1.0 + 1 + 1 =
        // 3.
        float rotation = 0f;
        if (isTiltEnabled)
        {
            rotation = CalculateTiltRotation();
        }
        else
        {
            rotation = 0f;
        }
        if (menuRotateLeft || actionSet.RotateLeftPress)
        {
            rotation -= 1f;
        }
        if (menuRotateRight || actionSet.RotateRightPress)
        {
            rotation += 1f;
        }
        if (Input.GetKey(KeyCode.RightArrow))
        {
            rotation += 1f;
        }
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            rotation -= 1f;
        }
        return rotation;
    }

    internal void SetControls(bool enabled)
    {
        controlsEnabled = enabled;
    }

    internal void SetTilt(bool tiltInputEnabled)
    {
        isTiltEnabled = tiltInputEnabled;
    }
}
