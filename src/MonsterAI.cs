using UnityEngine;
public class MonsterAI : MonoBehaviour {
    [Header("Settings")]
    public float speed = 0.5f; // Super slow, aimless wander
    public Animator anim;

    private Vector3 targetPos;
    private bool isMoving = false;
    private float timer = 0f;

    void OnEnable() {
        Stop();
    }

    void Update() {
        timer -= Time.deltaTime;

        // Pick a new random direction every 2-5 seconds
        if (timer <= 0) {
            // A moving creature always stops when the timer runs out; an idle one starts walking
            // on about half of the checks.
            if (!isMoving && Random.value > 0.5f) StartMoving();
            else Stop();
            timer = Random.Range(2f, 5f);
        }

        if (isMoving) {
            // Move slowly in a straight line
            transform.position = Vector3.MoveTowards(transform.position, targetPos, speed * Time.deltaTime);

            // If it gets close to target, stop
            if (Vector3.Distance(transform.position, targetPos) < 0.01f) {
                Stop();
            }
        }
    }

    void StartMoving() {
        // Pick random spot within 1-3 units
        Vector2 rng = Random.insideUnitCircle.normalized;
        // Height stays the same; the target lies 1 to 3 units away along the flat direction.
        targetPos = transform.position + new Vector3(rng.x, 0, rng.y) * Random.Range(1f, 3f);
        isMoving = true;

        if (anim) {
            // Facing is set once per walk because the direction holds until the next target.
            anim.SetFloat("X", rng.x);
            anim.SetFloat("Y", rng.y);
            anim.SetBool("IsWalking", true);
        }
    }

    private void Stop() {
        isMoving = false;
        if (anim) anim.SetBool("IsWalking", false);
    }
}
