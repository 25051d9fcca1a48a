/*
 * Moves one explosion turtle. Init aims it along the given direction with a random roll and a tilt
 * of up to dirRnd degrees, then fires an impulse. FixedUpdate applies the manager's gravity, and
 * Update counts down life while asking the manager to Burst two particles per frame. On expiry,
 * KillMe spawns cCount children along the current velocity with a narrower spread, until the depth
 * reaches maxRecursions.
 */
using UnityEngine;

[System.Serializable]
public class TurtleManager : MonoBehaviour
{
    private Vector3 startPos;
    private ExplosionManager expMgr;
    private float life;
    private float lifeMax;
    private bool init;
    private int cCount;
    private float force;
    private float dirRnd;
    private int ri;
    public virtual void Init(ExplosionManager _expMgr, int _childCount, float _life, Vector3 _dir, float _dirRnd, float _force, int _ri)
    {
        // Counts of 0 or 1 become 0. With the defaults, a root turtle passes (int)(2 * 0.5) = 1,
        // so its children end up with no children of their own.
        cCount = _childCount <= 1 ? 0 : _childCount;
        expMgr = _expMgr;
        life = lifeMax = _life;
        force = _force;
        dirRnd = _dirRnd;
        startPos = transform.position;
        ri = _ri;

        transform.forward = _dir;
        transform.Rotate(0, 0, Random.value * 360, Space.Self);
        transform.Rotate(Random.value * _dirRnd, 0, 0, Space.Self);

        GetComponent<Rigidbody>().AddRelativeForce(0, 0, _force, ForceMode.Impulse);

        init = true;
    }
    public virtual void FixedUpdate()
    {
        GetComponent<Rigidbody>().AddForce(expMgr.turtleGravity);
    }
    public virtual void Update()
    {
        // Update does nothing before Init, which runs one frame after creation.
        if (!init)
        {
            return;
        }

        life -= Time.deltaTime;
        if (!(life > 0))
        {
            // Destroy takes effect at the end of the frame, so this Update still bursts once more,
            // with the factor clamped to 0.
            KillMe();
        }

        // For a childless turtle with 1 second left of 2, the factor is 0.5. Turtles that have
        // children always burst at 1.
        var burstFactor = cCount <= 0 ? life / lifeMax : 1;

        expMgr.Burst(transform.position, 2, Mathf.Clamp01(burstFactor));
    }
    public virtual void KillMe()
    {
        if (ri < expMgr.maxRecursions)
        {
            for (var a = 0; a < cCount; a++)
            {
                var randomLife = (expMgr.turtleLife + Random.Range(-expMgr.turtleLifeRndPct, expMgr.turtleLifeRndPct)) * expMgr.turtleLifeMulti;

                // Each child's impulse equals the parent's momentum, speed times mass. Since both
                // Rigidbodies are added with default settings, a child starts at about the
                // parent's speed.
                expMgr.SpawnTurtle(transform.position, GetComponent<Rigidbody>().velocity.normalized, expMgr.turtleDirRndMulti * dirRnd, (int)(cCount * expMgr.turtleCountMulti), GetComponent<Rigidbody>().velocity.magnitude * GetComponent<Rigidbody>().mass, ri + 1, randomLife);
            }
        }
        Destroy(gameObject);
    }
    public virtual void Main()
    {
    }
}
