/*
 * Places a UI element at the screen position of a world target, keeps it inside the screen, and
 * reports which edge or corner it was pushed against. Each Update takes the level's main camera
 * and projects Target plus Offset to screen space. It then clamps the result and writes it to the
 * transform position. GhostIndicator reads ClampDirection to choose which arrow to show.
 */
using UnityEngine;
using UnityEngine.UI;
using TSGUI;

/// <summary>
/// Screen edge or corner that a clamped position was pushed to; None means the point was already
/// inside the bounds.
/// </summary>
public enum Direction
{
    None = -1,
    Left,
    BottomLeft,
    Down,
    BottomRight,
    Right,
    UpperRight,
    Up,
    UpperLeft
}

[RequireComponent(typeof(RectTransform))]
public class GUIObjectFollower : MonoBehaviour
{
    /// <summary>
    /// Written only while clampToScreen is on; when it is off this property is never updated.
    /// </summary>
    public Direction ClampDirection { get; private set; }

    public Transform Target = null;
    
    public Camera CameraToUse = null;

    private Transform thisTransform = null;

    [SerializeField]
    private RectTransform rect = null;

    public Vector3 Offset = Vector3.up;

    [SerializeField]
    private bool clampToScreen = true;

    private void Start()
    {
        this.thisTransform = transform;

        if (this.rect == null)
        {
            this.rect = this.GetComponent<RectTransform>();
        }
    }

    private void Update()
    {
        if (!SingleSceneSingleton<LevelManager>.Exists)
        {
            return;
        }

        // Replaced every frame, so any camera assigned in the inspector is overwritten by the
        // level's main camera.
        this.CameraToUse = SingleSceneSingleton<LevelManager>.Instance.MainCamera.Camera;
        
        Vector3 targetPoint = this.Target.position + this.Offset;
        
        // Clamp objects behind the camera to the edge of screen.
        Vector3 cameraForward = this.CameraToUse.transform.forward;
        Vector3 cameraPosToPoint = targetPoint - this.CameraToUse.transform.position;
        float dot = Vector3.Dot(cameraForward, cameraPosToPoint);
        // A point at or behind the camera plane has its forward component flipped to a small
        // positive value. For example, a dot of -10 becomes +0.1, so the point projects toward the
        // screen edge instead of the wrong side.
        if (dot <= 0)
        {
            Vector3 newCameraPosToPoint = cameraForward * dot * 1.01f;
            targetPoint = this.CameraToUse.transform.position + (cameraPosToPoint - newCameraPosToPoint);
        }
        
        targetPoint = RectTransformUtility.WorldToScreenPoint(this.CameraToUse, targetPoint);

        if (clampToScreen)
        {
            // The bounds keep the element's half-size inside the screen. A 100-pixel-wide element
            // on a 1920-pixel screen gets x in [50, 1870].
            var minX = this.rect.rect.width / 2;
            var maxX = Screen.width - this.rect.rect.width / 2;
            var minY = this.rect.rect.height / 2;
            var maxY = Screen.height - this.rect.rect.height / 2;

            ClampDirection = Direction.None;
            
            // Corners are tested first, so a point past two edges reports a diagonal rather than
            // the first single edge it matches.
            if (targetPoint.x < minX && targetPoint.y < minY)
            {
                ClampDirection = Direction.BottomLeft;
            }
            else if (targetPoint.x < minX && targetPoint.y > maxY)
            {
                ClampDirection = Direction.UpperLeft;
            }
            else if (targetPoint.x > maxX && targetPoint.y < minY)
            {
                ClampDirection = Direction.BottomRight;
            }
            else if (targetPoint.x > maxX && targetPoint.y > maxY)
            {
                ClampDirection = Direction.UpperRight;
            }
            else if (targetPoint.x < minX)
            {
                ClampDirection = Direction.Left;
            }
            else if (targetPoint.x > maxX)
            {
                ClampDirection = Direction.Right;
            }
            else if (targetPoint.y < minY)
            {
                ClampDirection = Direction.Down;
            }
            else if (targetPoint.y > maxY)
            {
                ClampDirection = Direction.Up;
            }
            
            targetPoint = new Vector3(Mathf.Clamp(targetPoint.x, minX, maxX), Mathf.Clamp(targetPoint.y, minY, maxY), 0);
        }

        this.thisTransform.position = targetPoint;
    }
}
