/*
 * Watches the head for contact and plays idle blinks. On each physics step while the character is
 * alive on a non-menu player, it sweeps a sphere the size of the head collider from the last
 * position to the current one. Any hit in Layers calls Character.OnHitHead, so fast motion cannot
 * skip past a contact between steps. Start marks the character alive, and a coroutine started on
 * enable fires the blink trigger at random intervals until the character dies.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class CharacterHead : MonoBehaviour {

    public Character Character;

    [SerializeField]
    private Animator Animator;
    [SerializeField]
    private LayerMask Layers = 0;
    [SerializeField]
    private Rigidbody rigidbodyComponent;
    [SerializeField]
    private SphereCollider colliderComponent;

    private Vector3 LastPosition;

    public bool HairStatus;

    private Ray ray;
    private RaycastHit hit;

    private Coroutine blinkingRoutine;

    private void Awake()
    {
        if(colliderComponent == null)
            colliderComponent = GetComponent<SphereCollider>();
        if(rigidbodyComponent == null)
            rigidbodyComponent = GetComponent<Rigidbody>();
    }

    private void OnEnable()
    {   
        blinkingRoutine = StartCoroutine(BlinkingRoutine());
    }

    private void OnDisable()
    {
        if(blinkingRoutine != null)
        {
            StopCoroutine(blinkingRoutine);
            blinkingRoutine = null;
        }
    }

    private void Start()
    {
        LastPosition = rigidbodyComponent.position;

        Character.IsAlive = true;
    }

    private void FixedUpdate()
    {
        if (Character.IsAlive == false) return;
        if (Character.Player == null) return;
        if (Character.Player.IsMenuPlayer) return;

        Vector3 deltaPosition = rigidbodyComponent.position - LastPosition;
        // The cast runs along the path moved since the last step, with a length equal to that
        // distance, so a still head sweeps nothing; trigger colliders are ignored.
        ray = new Ray(LastPosition, deltaPosition);

        // Peak detection
        bool hit = Physics.SphereCast(ray, colliderComponent.radius, out this.hit, deltaPosition.magnitude, Layers, QueryTriggerInteraction.Ignore);

        if (hit)
        {
            Character.OnHitHead();
        }

        // Stored after the check, so the next step sweeps from here.
        LastPosition = rigidbodyComponent.position;
    }

    private IEnumerator BlinkingRoutine()
    {
        // Lets Start mark the character alive before the first check.
        yield return null;

        while(Character.IsAlive)
        {
            Animator.SetTrigger(UphillRushHash.ANIMATION_BLINK);

            // Waits a random 0.5 to 4 seconds between blinks; the loop ends at the first check
            // after death.
            yield return CoroutineUtil.WaitForSeconds(Random.Range(0.5f,4f));
        }
    }
}
