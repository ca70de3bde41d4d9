/*
 * Holds a ride's setup and runtime behaviour. The setup covers its camera, effects, sockets and
 * wheel and animation settings, plus three stats from 1 to 20. After the data sheet and player
 * data become available, Start derives those stats from the selected ride skin's identifier, its
 * upgrade counters and the stat upgrade table. Every physics step, FixedUpdate reads
 * PhysicalPlayer's velocity along its right axis to spin the wheel meshes and set the walk
 * animation speed.
 */
using System.Collections;
using UnityEngine;

public class Ride : MonoBehaviour
{    
    public PhysicalPlayer PhysicalPlayer;
    public Camera FollowingCamera;
    public RideEffectsManager EffectsManager;
    public bool IsBouncing;

    public T6Socket[] Sockets;

    [Header("Rolling (Visual only)")]
    public Transform[] Wheels;
    public float WheelRadius;
    public float WheelWidth;
    public float WheelAngularVelocity;
    public float WheelRotation;
    public float MaximumAngularVelocity;

    [Header("Walk animation")]
    public Animator Animator; // animator used to play walk animation on ride
    public float AnimationSpeedMultiplier; // multiplier applied to animation player speed while moving
    public float AnimationMaxSpeed; // Max speed of animation player, setting to 0 means no max speed

    [Header("Stats")]
    [Range(1, 20)]
    public int Speed = 1;
    [Range(1, 20)]
    public int Acceleration = 1;
    [Range(1, 20)]
    public int Strength = 1;

    private Ride()
    {
        // Gives the wheel fields their default values when an instance is constructed.
        ResetWheels();
    }

    ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }
    PlayerData PlayerData { get { return GameController.PlayerData; } }

    IEnumerator Start()
    {
        // Waiting at least one frame and then until both sources are non-null means UpdateStats
        // never reads missing data.
        yield return null; 

        while(DataSheet == null || PlayerData == null)
        {
            yield return null;
        }

        UpdateStats();
    }

    [ContextMenu("Reset Wheels")]
    private void ResetWheels()
    {
        WheelRadius = 0.24f; // Meters
        WheelWidth = 0.23f; // Meters
        WheelAngularVelocity = 0.0f;  // Radians per second
        WheelRotation = 0.0f; // Rotation of dragon ride mesh in radians
        MaximumAngularVelocity = 12.0f; // Radians per second
    }

    void UpdateStats()
    {
        string rideIdentifier = PlayerData.RideSkinSelections.mainSelectedSkin.identifier;
        ParsedDataSheet dataSheet = GameController.DataSheet;
        DataRide dataRide = dataSheet.Rides.GetRideByIdentifier(rideIdentifier);
        PlayerRideUnlock rideUnlockData = PlayerData.RideUnlocks.GetRideById(rideIdentifier);
        
        if (dataRide == null) return;

        // Level = starting stat + upgrade counter. For example, a starting stat of 3 with 2
        // upgrades looks up the level 5 row of the upgrade table.
        int levelStats1 = (int)dataRide.startingStatOne;
        int levelStats2 = (int)dataRide.startingStatTwo;
        int levelStats3 = (int)dataRide.startingStatThree;

        if(rideUnlockData != null)
        {
            levelStats1 += (int)rideUnlockData.statOneUpgradeCounter;
            levelStats2 += (int)rideUnlockData.statTwoUpgradeCounter;
            levelStats3 += (int)rideUnlockData.statThreeUpgradeCounter;
        }        

        DataStatUpgrade statUpgradeStats1 = dataSheet.StatUpgrades.GetStatUpgradeForLevel(levelStats1);
        DataStatUpgrade statUpgradeStats2 = dataSheet.StatUpgrades.GetStatUpgradeForLevel(levelStats2);
        DataStatUpgrade statUpgradeStats3 = dataSheet.StatUpgrades.GetStatUpgradeForLevel(levelStats3);

        // Any missing row or effect returns early and leaves all three stats at their current
        // values, so a partial update never happens.
        if (statUpgradeStats1 == null || statUpgradeStats2 == null || statUpgradeStats3 == null) return;

        DataStatUpgrade.StatEffect statEffect1 = statUpgradeStats1.GetStatEffect(true, 1);
        DataStatUpgrade.StatEffect statEffect2 = statUpgradeStats2.GetStatEffect(true, 2);
        DataStatUpgrade.StatEffect statEffect3 = statUpgradeStats3.GetStatEffect(true, 3);

        if (statEffect1 == null || statEffect2 == null || statEffect3 == null) return;

        // Stat slot 1 feeds Acceleration, slot 2 feeds Speed and slot 3 feeds Strength.
        Acceleration = (int)Mathf.RoundToInt(statEffect1.value1);
        Speed = (int)Mathf.RoundToInt(statEffect2.value1);
        Strength = (int)Mathf.RoundToInt(statEffect3.value1);
    }

    void FixedUpdate()
    {
        float forwardVelocity = Vector3.Dot(PhysicalPlayer.GetComponent<Rigidbody>().velocity, PhysicalPlayer.transform.right);

        Vector3 forwardRelativeVelocity = Vector3.Dot(PhysicalPlayer.GetComponent<Rigidbody>().velocity, PhysicalPlayer.transform.right) * PhysicalPlayer.transform.right;

        // Compute the angular velocity of the wheel.
        if (PhysicalPlayer.ContactPoints > 0)
        {
            // Updated only while PhysicalPlayer reports contact points. In the air the wheels keep
            // their last angular velocity.
            WheelAngularVelocity = Mathf.Sign(forwardVelocity) * forwardRelativeVelocity.magnitude / WheelRadius;
        }

        // Clamp wheel angular velocity to specified maximum.
        if (Mathf.Abs(WheelAngularVelocity) > MaximumAngularVelocity)
        {
            // At 5 m/s with a radius of 0.24 m, the wheel would turn at about 20.8 rad/s. It is
            // clamped to ±12 here, keeping the sign of the motion.
            WheelAngularVelocity = Mathf.Sign(WheelAngularVelocity) * MaximumAngularVelocity;
        }

        // Compute the rotations of the wheels mesh.
        WheelRotation += WheelAngularVelocity * Time.fixedDeltaTime;
        Quaternion rotation = Quaternion.Euler(WheelRotation * Mathf.Rad2Deg, 0.0f, 0.0f);
         
        // Rotate the wheels.
        for (int i = 0; i < Wheels.Length; ++i)
        {
            Wheels[i].transform.localRotation = rotation;
        }

        // Set walk animation speed based on ride speed
        if (Animator)
        {
            Animator.speed = forwardRelativeVelocity.magnitude * AnimationSpeedMultiplier;
            if (AnimationMaxSpeed != 0)
            {
                // The animator speed is never negative, because it comes from a magnitude. An
                // AnimationMaxSpeed of 0 turns the cap off.
                Animator.speed = Mathf.Clamp(Animator.speed, 0, AnimationMaxSpeed);
            }
        }
    }

}
