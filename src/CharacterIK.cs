/*
 * Uses Unity's IK pass to pin a character's body, feet and hands to a ride. InitIK plays the
 * ride's pose, and the first OnAnimatorIK pass after it samples the body pose and the four anchors
 * in this transform's local space. Each later pass while IsAlive and RideIK are set replays those
 * samples relative to the RideIK transform, optionally offset by the player's spring motion, so
 * the limbs follow the ride. For menu players the head also turns toward the main camera.
 * ExecuteInEditMode runs the same logic in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CharacterIK : T6MonoBehaviour
{
    public bool IsAlive = true;
    public IKType IKType;
    public RideIKController RideIK;
    public Player Player;
    /// <summary>
    /// Slots follow the AvatarIKGoal order: 0 left foot, 1 right foot, 2 left hand, 3 right hand,
    /// the same order ResetSockets fills.
    /// </summary>
    public Transform[] IKAnchors = new Transform[4];

    /// <summary>
    /// IsIKInitializing stays true until a sample is taken, and sampling is allowed only once
    /// InitIK had a RideIK to pose from.
    /// </summary>
    bool IsIKInitializing = true;
    bool IsReadyForIKSampling = false;
    Vector3 OriginalPosition;
    Quaternion OriginalRotation;
    Vector3[] IKPositions = new Vector3[4];
    Quaternion[] IKRotations = new Quaternion[4];

    public bool UseSpringDynamics = true;
    public bool PreviewUpdate;

    public Animator Animator { get; private set; }

    private void Awake()
    {
    }

    private void OnAnimatorMove()
    {

    }

    public void InitIK()
    {
        if (Animator == null)
            Animator = GetComponent<Animator>();

        IsIKInitializing = true;
        IsReadyForIKSampling = false;

        // Without a RideIK no pose is played and no sample is taken, so the IK pass only zeroes
        // weights.
        if (RideIK)
        {
            Animator.Play(RideIK.GetCharacterPoseFromEnum(RideIK.Pose));
            IsReadyForIKSampling = true;
        }
    }

    void SetIK(bool on)
    {
        // Only anchored goals get weights, so an empty slot leaves that limb to the animation.
        for (int i = 0; i < 4; i++)
        {
            if (RideIK && IKAnchors[i])
            {
                float IKWeight = on ? 1f : 0f;
                Animator.SetIKPositionWeight((AvatarIKGoal)i, IKWeight);
                Animator.SetIKRotationWeight((AvatarIKGoal)i, IKWeight);
            }
        }
    }

    void EditorUpdate()
    {
        if (Animator && PreviewUpdate)
        {
            // Advances the Animator by one fixed time step, and only when preview is on.
            Animator.Update(Time.fixedDeltaTime);
        }
    }

    void OnEnable()
    {
        InitIK();
    }

    void OnDisable()
    {
    }

    void OnAnimatorIK(int layerIndex)
    {
        if (IsIKInitializing)
        {
            SetIK(false);

            // Stored in this transform's local space so each frame can re-express them under
            // RideIK's transform.
            if (IsReadyForIKSampling)
            {
                OriginalPosition = transform.worldToLocalMatrix.MultiplyPoint3x4(Animator.bodyPosition);
                OriginalRotation = Quaternion.Inverse(transform.rotation) * Animator.bodyRotation;

                for (int i = 0; i < 4; i++)
                {
                    if (IKAnchors[i])
                    {
                        IKPositions[i] = transform.worldToLocalMatrix.MultiplyPoint3x4(IKAnchors[i].transform.position);
                        IKRotations[i] = Quaternion.Inverse(transform.rotation) * IKAnchors[i].rotation;
                    }
                }

                IsIKInitializing = false;
            }
        }

        if (IsAlive && RideIK)
        {


            int bodyDynamics;
            int segmentEnd;
            // Humanoid uses BodyDynamics[1] and IKDynamics[4..7]; any other type uses
            // BodyDynamics[0] and IKDynamics[0..3].
            if (IKType == IKType.Humanoid)
            {
                bodyDynamics = 1;
                segmentEnd = 4;
            }
            else            // IKType.Quadruped
            {
                bodyDynamics = 0;
                segmentEnd = 0;
            }

            if(Player && UseSpringDynamics)
            {
                // The spring's local offset is scaled per axis, so an offset of (0, 0.2, 0) with a
                // scale of (1, 0.5, 1) raises the body 0.1 in ride space.
                Animator.bodyPosition = RideIK.transform.localToWorldMatrix.MultiplyPoint3x4(OriginalPosition + Vector3.Scale(Player.SpringDynamics.LocalPosition, RideIK.BodyDynamics[bodyDynamics]));
                Animator.bodyRotation = RideIK.transform.rotation * Player.SpringDynamics.LocalRotation * OriginalRotation;
            }
            else
            {
                Animator.bodyPosition = RideIK.transform.localToWorldMatrix.MultiplyPoint3x4(OriginalPosition);
                Animator.bodyRotation = RideIK.transform.rotation * OriginalRotation;
            }

            SetIK(true);

            for (int i = 0; i < 4; i++)
            {
                if (IKAnchors[i])
                {
                    if(Player && UseSpringDynamics)
                    {
                        Animator.SetIKPosition((AvatarIKGoal)i, RideIK.transform.localToWorldMatrix.MultiplyPoint3x4(IKPositions[i] + Vector3.Scale(Player.SpringDynamics.LocalPosition, RideIK.IKDynamics[i + segmentEnd])));
                    }
                    else
                    {
                        Animator.SetIKPosition((AvatarIKGoal)i, RideIK.transform.localToWorldMatrix.MultiplyPoint3x4(IKPositions[i]));
                    }

                    Animator.SetIKRotation((AvatarIKGoal)i, RideIK.transform.rotation * IKRotations[i]);
                }
            }

            if (Player && Player.IsMenuPlayer)
            {
                // Full look-at weight with no body turn, 0.4 of the turn on the head and 0.8 on
                // the eyes.
                Animator.SetLookAtWeight(1, 0, 0.4f, 0.8f);

                Camera GetMainCamera = Camera.main;
                if (GetMainCamera != null) {
                  Animator.SetLookAtPosition(GetMainCamera.transform.position);
                }

            }
            else
            {
                Animator.SetLookAtWeight(0f);
            }
        }
    }

    /// <summary>
    /// Resizing keeps existing entries and pads or trims to four, since the loops here index slots
    /// 0 to 3.
    /// </summary>
    void OnValidate()
    {
        // Hard clamp
        if (IKAnchors.Length != 4)
            System.Array.Resize(ref IKAnchors, 4);
    }

    [ContextMenu("Reset Sockets")]
    void ResetSockets()
    {
        // Only empty slots are filled, so manual assignments survive; each search looks under this
        // transform by side, limb and "anchor".
        if (!IKAnchors[0])
            IKAnchors[0] = T6Utils.FindTransformByKeyword(transform, true, "left", "foot", "anchor");
        if (!IKAnchors[1])
            IKAnchors[1] = T6Utils.FindTransformByKeyword(transform, true, "right", "foot", "anchor");
        if (!IKAnchors[2])
            IKAnchors[2] = T6Utils.FindTransformByKeyword(transform, true, "left", "hand", "anchor");
        if (!IKAnchors[3])
            IKAnchors[3] = T6Utils.FindTransformByKeyword(transform, true, "right", "hand", "anchor");
    }
}
