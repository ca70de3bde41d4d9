/*
 * Turns a round UI area into a prize wheel with eight slices that the player flicks to spin, and
 * the spin always stops inside a slice chosen beforehand. ResetWheel fills each slice's label and
 * sprite from the data sheet, stores the winning index in DesiredResult and turns input back on.
 * OnDrag rotates the wheel by the angle the pointer swept since the last event. OnEndDrag turns
 * that last angle into a signed release speed and starts the Spin coroutine. Spin turns input off
 * and works out a total rotation whose exponential slow-down ends on the chosen slice, playing a
 * tick at each slice boundary. At the end it plays the winning slice's effect and sets
 * IsDoneSpinning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using TSGUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PrizeWheelInteractionController : Graphic, IBeginDragHandler, IDragHandler, IEndDragHandler {
    [SerializeField] private TSEffectsGroup[] Pieces;
    [SerializeField] private Text[] pieceRewardTextValues;
    [SerializeField] private Image[] pieceRewardImageValues;
    [SerializeField] private RectTransform Wheel;
    [SerializeField] private string TickSoundEffect;
    [SerializeField] private string PrizeSoundEffect;
    /// <summary>
    /// Index of the winning slice, from 0 to 7. Spin aims for this slice and then plays
    /// Pieces[DesiredResult].
    /// </summary>
    [HideInInspector] public int DesiredResult;
    private bool isInteractable;
    /// <summary>
    /// Signed degrees the wheel turned on the most recent drag event. OnEndDrag reads it to get the
    /// release speed.
    /// </summary>
    private float angle;
    private float speed;
    [SerializeField] List<TSEffectsGroup> starEffects = new List<TSEffectsGroup>();
    [HideInInspector] public bool IsDoneSpinning { get; private set; }
    [SerializeField] private float MinimumSpeed = 360f;
    /// <summary>
    /// Base of the exponential slow-down. Spin divides by Log(SlowDown), so a value of 1 or less
    /// gives a zero or negative divisor.
    /// </summary>
    [SerializeField] private float SlowDown = 2f;

    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }
    private PlayerData PlayerData { get { return GameController.PlayerData; } }

    /// <summary>
    /// Floored modulo: the result takes the sign of b, unlike C# %. Example: fmod(-90, 360) = 270.
    /// </summary>
    public float fmod(float a, float b) { return a - b * Mathf.Floor(a / b); }

    public void ResetWheel(string prizeWheelIdentifier, int winningIndex) {
        // Expects at least eight Pieces, one for each slice.
        for (int i = 0; i < 8; i++) {
            Pieces[i].ResetTweensManual();
        }

        UpdatePrizeWheelData(prizeWheelIdentifier, winningIndex);
        // Sets the wheel back to 0 so the next spin starts from a known angle.
        Wheel.rotation = Quaternion.Euler(0f, 0f, 0f);
        this.raycastTarget = true;
        this.isInteractable = true;
        this.IsDoneSpinning = false;
    }

    void UpdatePrizeWheelData(string prizeWheelIdentifier, int winningIndex) {
        DataPrizeWheel dataPrizeWheel = DataSheet.PrizeWheel.GetById( prizeWheelIdentifier );
        // Sets one label and one sprite per option. The text and image arrays must be at least as
        // long as the options list.
        for( int i = 0; i < dataPrizeWheel.options.Count; ++i ) {
            PrizeWheelOptionData wheelOption = dataPrizeWheel.options[i];
            DataReward reward                 = new DataReward( wheelOption );

            pieceRewardTextValues[i].text = wheelOption.amount.ToString();

            ObscuredString singleReward        = reward.GetSingleRewardType();
            // When the reward has no other prize, the single reward type is passed twice.
            ObscuredString secondaryReward    = reward.HasOtherPrize() ? reward.otherPrizes : singleReward;
            pieceRewardImageValues[i].sprite = RewardManager.GetSprite( SpriteSize.Small, singleReward, secondaryReward );
        }

        DesiredResult = winningIndex;
    }

    public override bool Raycast(Vector2 sp, Camera eventCamera) {
        // Takes a hit only when the point is closer than half the rect's width to its local
        // origin. This makes the clickable area a circle instead of the whole rectangle.
        bool insideRadius = this.rectTransform.InverseTransformPoint(sp).magnitude < this.rectTransform.sizeDelta.x / 2f;
        return base.Raycast(sp, eventCamera) && insideRadius;
    }

    protected override void OnPopulateMesh(VertexHelper vh) {
        // Draws no geometry. The Graphic is only there to receive raycasts and drag events over
        // the wheel.
        vh.Clear();
    }

    public void OnBeginDrag(PointerEventData eventData) {
    }

    public void OnDrag(PointerEventData eventData) {
        if (!isInteractable) {
            return;
        }

        // Both pointer positions become unit vectors from the wheel's centre.
        Vector3 position = this.rectTransform.InverseTransformPoint(eventData.position).normalized;
        Vector3 lastPosition = this.rectTransform.InverseTransformPoint(eventData.position - eventData.delta).normalized;

        // For unit vectors, the z of the cross product is the sine of the signed angle between
        // them. Example: last (1,0) and now (0,1) give z = 1, so 90°.
        angle = Mathf.Asin(Vector3.Cross(lastPosition, position).z) * Mathf.Rad2Deg;

        Wheel.Rotate(0f, 0f, angle);
    }

    public void OnEndDrag(PointerEventData eventData) {
        if (!isInteractable) {
            return;
        }

        // Example: 6° in a 0.016 s frame gives 375°/s. A 3° step gives 187.5, which is raised to
        // 360 and keeps its sign. Mathf.Sign(0) is 1, so an angle of 0 spins forward at
        // MinimumSpeed.
        speed = angle / Time.unscaledDeltaTime;
        speed = Mathf.Sign(speed) * Mathf.Max(Mathf.Abs(speed), MinimumSpeed);
        StartCoroutine(Spin());
    }

    public IEnumerator Spin() {
        // Input stays off until ResetWheel, so a second drag cannot start another coroutine.
        this.raycastTarget = false;
        this.isInteractable = false;
        SetStarEffects(true);
        
        //the spinning state
        float startPosition = fmod(Wheel.rotation.eulerAngles.z + 180f, 360f) - 180f;
        // Example: result 0 gives 0.5 and result 4 gives -3.5, both in slice units of 45°.
        float shiftedResult = (DesiredResult + 4) % 8 - 3.5f; //shifted to achieve range of -3.5 to 3.5
        // The jitter of ±0.4 slice stays 4.5° away from the slice edges. That margin is larger
        // than the 3° stop tolerance below.
        float targetPosition = (shiftedResult + UnityEngine.Random.Range(-0.4f, 0.4f)) * 45f;

        //offset to indicate how much needs to be rotated until the animation completes
        float offset = targetPosition - startPosition;
        // Wraps the offset to the equal difference closest to zero, within ±180°.
        offset -= Mathf.Round(offset / 360f) * 360f;

        float direction = Mathf.Sign(speed);
        // The exponential slow-down's natural stopping distance is speed / ln(SlowDown). Example:
        // 720°/s with SlowDown 2 gives about 1039°.
        float totalSpin = speed / Mathf.Log(SlowDown);
        float endPosition = startPosition + totalSpin;
        // Snaps the spin to the nearest value that is a whole number of turns plus offset.
        // Example: start 0, offset 22.5, end 1039 gives round(2.82) × 360 + 22.5 = 1102.5.
        totalSpin = Mathf.Round((endPosition - offset) / 360f) * 360f + offset;

        // Adds full turns until the spin goes the same way as the flick.
        while (Mathf.Sign(totalSpin) != direction) {
            totalSpin += direction * 360f;
        }

        // Picks the base so that speed / ln(base) equals totalSpin. Example: exp(720 / 1102.5) ≈
        // 1.92. Because both have the same sign, the base is above 1.
        float correctedSlowDown = Mathf.Exp(speed / totalSpin);

        float timeStamp = Time.unscaledTime;
        float spin = 0f;
        int oldTick = 0;
        // The curve only approaches totalSpin and never reaches it, so the loop stops within 3°.
        // The wheel keeps the last frame's angle.
        while (Mathf.Abs(spin - totalSpin) > 3f) {
            float time = Time.unscaledTime - timeStamp;
            // Closed-form integral of the speed decaying as speed × base^-t. Unscaled time makes
            // the spin ignore Time.timeScale.
            spin = -speed * (Mathf.Pow(correctedSlowDown, -time) - 1f) / Mathf.Log(correctedSlowDown);
            Wheel.rotation = Quaternion.Euler(0f, 0f, startPosition + spin);

            // Counts 45° boundaries, and a tick plays whenever the count changes.
            int newTick = Mathf.RoundToInt((startPosition + spin) / 45f + 0.5f);
            if (newTick != oldTick) {
                AudioController.Play(TickSoundEffect);
                oldTick = newTick;
            }

            yield return 0;
        }

        AudioController.Play(PrizeSoundEffect);
        SetStarEffects(false);
        Pieces[DesiredResult].Play(true);
        IsDoneSpinning = true;
    }

    private void SetStarEffects(bool isOn) {
        if (isOn) {
            for (int i = 0; i < starEffects.Count; i++) {
                starEffects[i].Play(true);
            }
        } else {
            for (int i = 0; i < starEffects.Count; i++) {
                starEffects[i].ResetTweensManual();
            }
        }
    }
}
