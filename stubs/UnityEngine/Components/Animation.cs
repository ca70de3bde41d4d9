// Stand-in for the engine's animation (UnityEngine): Animator, Animation, AnimationClip, QueueMode,
// AvatarIKGoal. Nothing is animated: parameters, states, IK goals and body pose are held values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueueMode
    {
        PlayNow = 2
    }

    public enum AvatarIKGoal
    {
        LeftFoot = 0,
        RightFoot = 1,
        LeftHand = 2,
        RightHand = 3
    }

    public class AnimationClip : Object
    {
        // Puts the object in the clip's pose at that time; the clip holds no curves here, so nothing moves.
        public void SampleAnimation(GameObject go, float time) { }
    }

    public class Animation : Behaviour
    {
        readonly List<string> queue = new List<string>();

        public AnimationClip clip { get; }

        public bool Play()
        {
            if (clip == null) return false;
            queue.Clear();
            queue.Add(clip.name);
            return true;
        }

        public void PlayQueued(string animation, QueueMode queue)
        {
            this.queue.Clear();
            this.queue.Add(animation);
        }

        public void Stop() { queue.Clear(); }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly HashSet<int> triggers = new HashSet<int>();
        readonly Dictionary<AvatarIKGoal, Vector3> ikPositions = new Dictionary<AvatarIKGoal, Vector3>();
        readonly Dictionary<AvatarIKGoal, Quaternion> ikRotations = new Dictionary<AvatarIKGoal, Quaternion>();
        readonly Dictionary<AvatarIKGoal, float> ikPositionWeights = new Dictionary<AvatarIKGoal, float>();
        readonly Dictionary<AvatarIKGoal, float> ikRotationWeights = new Dictionary<AvatarIKGoal, float>();
        Vector3 lookAtPosition;
        float lookAtWeight;
        int currentState;

        public float speed { get; set; } = 1f;
        public Vector3 bodyPosition { get; set; }
        public Quaternion bodyRotation { get; set; } = Quaternion.identity;

        // The engine's hash of a state or parameter name (here a stable string hash).
        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return h;
            }
        }

        public void SetFloat(string name, float value) { floats[StringToHash(name)] = value; }
        public void SetTrigger(int id) { triggers.Add(id); }
        public void Play(string stateName) { currentState = StringToHash(stateName); }

        // Back to the default state, parameters cleared.
        public void Rebind()
        {
            floats.Clear();
            triggers.Clear();
            currentState = 0;
        }

        // Evaluates one step: triggers are consumed.
        public void Update(float deltaTime) { triggers.Clear(); }

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { ikPositions[goal] = goalPosition; }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { ikRotations[goal] = goalRotation; }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { ikPositionWeights[goal] = value; }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { ikRotationWeights[goal] = value; }
        public void SetLookAtPosition(Vector3 position) { lookAtPosition = position; }
        public void SetLookAtWeight(float weight) { lookAtWeight = weight; }
        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight) { lookAtWeight = weight; }
    }
}
