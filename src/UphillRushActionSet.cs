using UnityEngine;

/// <summary>
/// The keyboard and controller actions InputController reads besides its on-screen buttons:
/// Escape for the menu, Space for the powerup, W/S to move forward and back, A/D to rotate.
/// </summary>
public class UphillRushActionSet
{
    public bool MenuPressed { get { return Input.GetKeyDown(KeyCode.Escape); } }
    public bool ActivatePowerupPressed { get { return Input.GetKeyDown(KeyCode.Space); } }
    public bool MoveForwardPressed { get { return Input.GetKey(KeyCode.W); } }
    public bool MoveBackwardPressed { get { return Input.GetKey(KeyCode.S); } }
    public bool RotateLeftPress { get { return Input.GetKey(KeyCode.A); } }
    public bool RotateRightPress { get { return Input.GetKey(KeyCode.D); } }
}
