/// <summary>
/// Three input schemes, implicitly numbered 0 to 2 in the order listed.
/// </summary>
public enum ControlType
{
	Touch,
	KeyboardMouse,
	Gamepad
}
