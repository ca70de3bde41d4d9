/*
 * Runs a rider's life cycle on its ride. In Awake it sets Balance, Boost and MaxBoostChain from
 * the selected skin's data sheet row and its upgrade counts, and Init later applies materials and
 * an IK type from character data. While alive, the limbs are kinematic and the Animator and
 * CharacterIK drive them. OnHitHead, reached from CharacterHead's sweep or a DeathTrigger, calls
 * SetAlive(false), which detaches the body and turns it into a ragdoll that keeps the ride's
 * velocity, and moves the main camera onto it.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class Character : MonoBehaviour {

    public CharacterHead Head { get { return head; } }
    public CharacterScriptable CharData { get; private set; }
    public CharacterIK CharacterIK { get; private set; }

    public Player Player;

    public SkinnedMeshRenderer Skin;
    public GameObject ShieldObject;
    public Camera FollowingCamera;

    public bool IsAlive;
    public bool IsInvincible;
    /// <summary>
    /// Static, so this one flag covers every Character at once; OnHitHead checks it next to the
    /// per-instance IsInvincible.
    /// </summary>
    public static bool IsInvincibleCheat;

    [Header("Stats")]
    [Range(1, 20)]
    public int Balance = 1;
    [Range(1, 20)]
    public int Boost = 1;
    [Range(1, 5)]
    public int MaxBoostChain = 1;

    [SerializeField]
    private CharacterHead head;
    [SerializeField]
    private Rigidbody[] Limbs;

    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }
    private PlayerData PlayerData { get { return GameController.PlayerData; } }

    private void Awake()
    {
        // IK
        CharacterIK = GetComponent<CharacterIK>();
        if (CharacterIK == null)
            CharacterIK = gameObject.AddComponent<CharacterIK>();

        // Index 0 is skipped and keeps its collision detection; the other limbs stop detecting
        // collisions until SetAlive(false) turns them on for the ragdoll.
        for (int i = 1; i < Limbs.Length; ++i)
        {
            var limb = Limbs[i];
            if (limb == null) continue;
            limb.detectCollisions = false;
        }

        UpdateStats();
    }

    /// <summary>
    /// Update balance and boost values of the currently selected character based on the upgrade values.
    /// </summary>
    private void UpdateStats()
    {
        // On any early return in this method, the inspector values of Balance, Boost and
        // MaxBoostChain stay in place.
        if (PlayerData == null || DataSheet == null)
        {
            Debug.LogWarning("PlayerData == null || DataSheet == null");
            return;
        }

        // Read stats
        string characterIdentifier = PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
        DataCharacter characterData = DataSheet.Characters.GetCharacterByIdentifier(characterIdentifier);
        PlayerCharacterUnlock unlock = PlayerData.CharacterUnlocks.GetCharacterById(characterIdentifier);

        if (characterData == null)
            return;

        // The level is the starting stat plus bought upgrades, so a starting balance of 3 with 2
        // upgrades looks up the row for level 5; with no unlock record the starting stat alone is
        // used.
        int levelBalance = characterData.startingStatOne;
        int levelBoost = characterData.startingStatTwo;
        if (unlock != null)
        {
            levelBalance += unlock.statOneUpgradeCounter;
            levelBoost += unlock.statTwoUpgradeCounter;
        }

        DataStatUpgrade balanceUpgrade = DataSheet.StatUpgrades.GetStatUpgradeForLevel(levelBalance);
        DataStatUpgrade boostUpgrade = DataSheet.StatUpgrades.GetStatUpgradeForLevel(levelBoost);
        if (balanceUpgrade == null || boostUpgrade == null)
            return;

        DataStatUpgrade.StatEffect balanceEffect = balanceUpgrade.GetStatEffect(true, 1);
        DataStatUpgrade.StatEffect boostEffect = boostUpgrade.GetStatEffect(true, 2);
        if (balanceEffect == null || boostEffect == null)
            return;

        // Apply stats
        Balance = Mathf.RoundToInt(balanceEffect.value1);
        // Effect values are rounded to the nearest int; the Range attributes only limit inspector
        // edits, not these values. MaxBoostChain takes the boost effect's second value.
        Boost = Mathf.RoundToInt(boostEffect.value1);
        MaxBoostChain = Mathf.RoundToInt(boostEffect.value2);
    }

    public void Init(CharacterScriptable characterData)
    {
        CharData = characterData;
        Skin.materials = characterData.Materials;

        CharacterIK.IKType = (IKType)(characterData.BodyType == BodyType.Female ? 1 : 0);
    }

    public void OnHitHead()
    {
        // A missing Player or either invincibility flag makes a hit do nothing.
        if (IsInvincible || IsInvincibleCheat) return;
        if (Player == null) return;

        // The IsAlive check makes any later hits do nothing, and hits while paused are dropped.
        if (IsAlive && SingleSceneSingleton<LevelManager>.Instance.GameState != GameState.Paused)
        {
            // Unparents the character and makes every limb a simulated body that starts with the
            // ride's velocity.
            SetAlive(false);

            Player.SetCollisionBetweenCharacterAndRide(true);

            // This is a global layer setting, so after death every ride collides with every
            // character.
            Physics.IgnoreLayerCollision(UphillRushHash.LAYER_RIDE, UphillRushHash.LAYER_CHARACTER, false);

            // Set main camera to spectate the ragdoll
            SingleSceneSingleton<LevelManager>.Instance.MainCamera.SetCamera(FollowingCamera, 0.5f, MainCamera.Blender.FadeCurve.EaseOut);

            // Game over fires only in the Playing state; in other unpaused states the rider still
            // falls but the run result is not sent.
            if (SingleSceneSingleton<LevelManager>.Instance.GameState == GameState.Playing)
                SingleSceneSingleton<LevelManager>.Instance.OnGameOver(GameOverReason.HitHead);
        }
    }

    private void SetAlive(bool alive)
    {
        // Calling with the current state does nothing, so parenting and limb velocities stay
        // untouched.
        if (IsAlive != alive)
        {
            if (alive == false)
            {
                transform.SetParent(null);
            }
            else if (Player)
            {
                // On revival the character is reattached to the player's container with zero local
                // offset; without a Player it stays where it is.
                transform.SetParent(Player.characterContainer);
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
            }

            for (int i = 0; i < Limbs.Length; ++i)
            {
                var limb = Limbs[i];
                if (limb == null) continue;

                // Alive limbs are kinematic and ignore collisions so the animation drives them;
                // dead limbs are simulated and collide.
                limb.isKinematic = alive;
                limb.detectCollisions = !alive;

                if (alive == false && Player)
                {
                    // Each limb takes the ride body's velocity at the limb's own position, spin
                    // included, so the ragdoll carries on the ride's motion instead of falling
                    // from rest.
                    limb.velocity = Player.PhysicalPlayer.Rigidbody.GetPointVelocity(limb.position);
                    limb.angularVelocity = Player.PhysicalPlayer.Rigidbody.angularVelocity;
                }
            }

            IsAlive = alive;

            // Disable Animator & IK
            CharacterIK.IsAlive = false;
            // If the Animator stayed on, it would keep overwriting the ragdoll's limb poses.
            CharacterIK.Animator.enabled = alive;
        }
    }
}
