// Stand-in for the Joystick Pack's on-screen joystick (Joystick, FixedJoystick): not the pack's
// code. In Unity a touch drag sets the stick; here whoever holds the stick sets it.
using UnityEngine;

public class Joystick : MonoBehaviour
{
	public float Horizontal { get; set; }
	public float Vertical { get; set; }
}

public class FixedJoystick : Joystick
{
}
