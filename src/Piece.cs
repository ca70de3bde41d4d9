/*
 * Base behaviour for a placeable level-editor block. While enabled, a piece sits in a static list,
 * and a single static selection drives the manipulator gizmo. Awake moves every child under a
 * generated "Culling" object so the visuals can be hidden by deactivating that one object.
 * UpdateCameraVisibility turns a per-call camera test into that toggle, waiting one second before
 * hiding. After a move, PostTransform clamps the pivot into the editor area, snaps to a fixture
 * and refreshes the world bounds.
 */
using System.Collections.Generic;
using UnityEngine;

public class Piece : MonoBehaviour
{
    private static Piece _selected;
    public static Piece Selected
    {
        get { return _selected; }
        // Shows or hides the manipulator before storing the value, so assigning null also hides
        // the gizmo.
        set
        {
            if (value == null)
            {
                Manipulator.Instance.Hide();
            }
            else
            {
                Manipulator.Instance.Show();
            }
            _selected = value;
        }
    }

    public string UIName;
    [SerializeField]
    Transform _pivot;
    /// <summary>
    /// Falls back first to the midpoint of a track piece's first two nodes, then to the piece's own
    /// local position; e.g. nodes (0,0,0) and (10,2,0) give (5,1,0).
    /// </summary>
    public Vector3 LocalPivotPosition 
    {
        get
        {
            if (_pivot)
                return _pivot.localPosition;
            TrackPiece trackPiece = this as TrackPiece;
            if (trackPiece)
                return (trackPiece.Nodes[0] + trackPiece.Nodes[1]) / 2f;
            return transform.localPosition;
        }
    }
    public Vector3 PivotPosition
    {
        get
        {
            if (_pivot)
                return _pivot.position;
            TrackPiece trackPiece = this as TrackPiece;
            // Same midpoint, but passed through the piece's local-to-world matrix so it is
            // returned in world space like the other branches.
            if (trackPiece)
                return transform.localToWorldMatrix.MultiplyPoint3x4((trackPiece.Nodes[0] + trackPiece.Nodes[1]) / 2f);
            return transform.position;
        }
    }
    [SerializeField]
    private FixtureType fixtureType = FixtureType.None;
    public bool rotatable = true;
    [SerializeField]
    private bool fixtureRotation = true;

    public Sprite Icon;

    [System.NonSerialized]
    public Bounds BoundsWorldSpace;

    protected bool IsDirty;
    private const float OutOfViewDisableThreshold = 1f;
    private bool IsInView = true;
    private bool Visible = true;
    private float TimeOutOfView;

    private GameObject CullingContainer;

    public bool AvailableInEditor;
    //Runtime persistent
    public bool Persistent;
    [HideInInspector]
    public TrackContainer trackContainer;
    public List<ResettableComponent> ResettableComponents = new List<ResettableComponent>();

    public PieceData Data = new PieceData(null, Vector3.zero, Quaternion.identity, Vector3.one);

    /// <summary>
    /// Holds every currently enabled piece; OnEnable adds to it and OnDisable removes from it.
    /// </summary>
    public static List<Piece> Blocks = new List<Piece>();

    public virtual void OnEnable()
    {
        Blocks.Add(this);
    }

    public virtual void OnDisable()
    {
        Blocks.Remove(this);
    }

    public virtual void Rebuild()
    {
        UpdateBounds();
    }

    public virtual void Disconnect()
    {

    }

    /// <summary>
    /// Tests against each child renderer's world-space axis-aligned box rather than the mesh
    /// itself, so a ray through empty space inside a box still counts as a hit.
    /// </summary>
    public bool IntersectsRay(Ray ray)
    {
        Renderer[] renderers = this.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in renderers)
        {
            if (r.bounds.IntersectRay(ray))
                return true;
        }
        return false;
    }
    public bool IntersectsBounds(Bounds box)
    {
        Renderer[] renderers = this.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in renderers)
        {
            if (r.bounds.Intersects(box))
                return true;
        }
        return false;
    }

    public void UpdateCulling()
    {
        UpdateCulling(Visible);
    }

    protected virtual void UpdateCulling(bool Visible)
    {
        if (CullingContainer == null)
            return;
        if (Visible)
        {
            CullingContainer.SetActive(true);
        }
        else
        {
            CullingContainer.SetActive(false);
        }
    }

    /// <summary>
    /// Example: a piece that leaves view at unscaled time 10 stays visible on a call at 10.5 and is
    /// hidden on a call at 11.0, when the 1 second threshold is reached. Coming back into view
    /// shows it at once. Hiding only happens during a call, so a piece that is not updated keeps
    /// its state.
    /// </summary>
    public void UpdateCameraVisibility(bool IsInView_)
    {
        if (IsInView_)
        {
            TimeOutOfView = 0f;
            if (!Visible)
            {
                Visible = true;
                UpdateCulling();
            }
        }
        else if (IsInView)
        {
            // Records the time only on the transition from in view to out of view, so repeated
            // out-of-view calls all measure from that first moment.
            TimeOutOfView = Time.unscaledTime;
        }

        IsInView = IsInView_;

        if (!IsInView)
        {
            if (Visible)
            {
                float TimeOutOfViewDiff = Time.unscaledTime - TimeOutOfView;

                if (TimeOutOfViewDiff >= OutOfViewDisableThreshold)
                {
                    Visible = false;
                    UpdateCulling();
                }
            }
        }
    }

    protected virtual void Awake()
    {
        CullingContainer = new GameObject("Culling");
        CullingContainer.transform.parent = transform;
        CullingContainer.transform.localPosition = Vector3.zero;
        CullingContainer.transform.localRotation = Quaternion.identity;
        CullingContainer.transform.localScale = Vector3.one;
        // i advances only past the Culling object, because reparenting removes the child at i and
        // the next child slides into that index. e.g. [A, B, Culling] becomes [B, Culling], then
        // [Culling]; i then steps to 1 and the loop ends.
        for (int i = 0; i < transform.childCount;)
        {
            Transform child = transform.GetChild(i);
            if(child.gameObject != CullingContainer)
            {
                child.transform.parent = CullingContainer.transform;
            }
            else
            {
                i++;
            }
        }
    }

    [ContextMenu("Update Bounds")]
    public void UpdateBounds()
    {
        // Reactivates hidden visuals first because GetComponentsInChildren skips inactive objects.
        // The UpdateCulling call at the end restores the previous visible state.
        CullingContainer.SetActive(true);
        Bounds bounds = new Bounds();
        bool initalised = false;
        Renderer[] renderers = this.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in renderers)
        {
            // Zero-size boxes are skipped so they cannot stretch the result toward the origin. If
            // no renderer or collider has any size, BoundsWorldSpace becomes the default zero-size
            // box at the origin.
            if (r.bounds.size == Vector3.zero) continue;

            if (!initalised)
            {
                bounds = r.bounds;
                initalised = true;
            }
            else
            {
                bounds.Encapsulate(r.bounds);
            }
        }
        Collider[] colliders = this.GetComponentsInChildren<Collider>();
        foreach (Collider c in colliders)
        {
            if (c.bounds.size == Vector3.zero) continue;

            if (!initalised)
            {
                bounds = c.bounds;
                initalised = true;
            }
            else
            {
                bounds.Encapsulate(c.bounds);
            }
        }
        BoundsWorldSpace = bounds;
        UpdateCulling();
    }

    public static void DeleteSelected()
    {
        if (Selected != null)
        {
            // Disconnect runs before the object is destroyed, and clearing Selected through the
            // setter also hides the manipulator.
            Selected.Disconnect();
            Destroy(Selected.gameObject);
            Selected = null;
        }
    }

    public void PostTransform()
    {
        Vector3 snapped = PivotPosition;
        // Only x and y are clamped to the editor rectangle. e.g. a pivot at x 12 with xMax 10
        // moves the whole piece by -2 on x.
        snapped.x = Mathf.Clamp(snapped.x, LevelEditorBounds.Instance.Bounds.xMin, LevelEditorBounds.Instance.Bounds.xMax);
        snapped.y = Mathf.Clamp(snapped.y, LevelEditorBounds.Instance.Bounds.yMin, LevelEditorBounds.Instance.Bounds.yMax);
        transform.position += snapped - PivotPosition;
        // Snapping works from the transform position, not the pivot, and can move the piece after
        // clamping; bounds are recomputed last so they match the final position.
        Snap();
        UpdateBounds();
    }

    public virtual void Snap()
    {
        // A piece with no fixture type never snaps. Otherwise it jumps to the nearest fixture of
        // its type, if one is found, and takes that fixture's rotation only when fixtureRotation
        // is set.
        if (fixtureType == FixtureType.None) return;
        Fixture nearest = Fixture.GetNearestFixture(transform.position, fixtureType);
        if (nearest)
        {
            transform.position = nearest.transform.position;
            if (fixtureRotation)
                transform.rotation = nearest.transform.rotation;
        }
    }

    public void UpdateTransformData()
    {
        // Stores local values, so Data is relative to the piece's parent.
        Data.Position = transform.localPosition;
        Data.Rotation = transform.localRotation;
        Data.Scale = transform.localScale;
    }
}
