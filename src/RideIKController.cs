using UnityEngine;

/// <summary>
/// Sits on a ride and tells the rider how to sit on it: the pose the character's Animator plays,
/// and per-axis scales of the ride's spring motion for the body (BodyDynamics[0] for other bodies,
/// [1] for humanoids) and for the four IK limbs (IKDynamics[0..3], humanoids [4..7]).
/// </summary>
public class RideIKController : MonoBehaviour
{
    public CharacterPose Pose = CharacterPose.Default;
    public Vector3[] BodyDynamics = { Vector3.one, Vector3.one };
    public Vector3[] IKDynamics = { Vector3.one, Vector3.one, Vector3.one, Vector3.one, Vector3.one, Vector3.one, Vector3.one, Vector3.one };

    /// <summary>
    /// The Animator state of a pose has the pose's name.
    /// </summary>
    public string GetCharacterPoseFromEnum(CharacterPose pose)
    {
        return pose.ToString();
    }
}
