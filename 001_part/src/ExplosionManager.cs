/*
 * Drives a particle explosion. Awake spawns turtleCount "turtle" child objects, each with a
 * Rigidbody. One frame later each turtle gets a TurtleManager, which calls Burst every frame to
 * emit particles from this object's ParticleEmitter at the turtle's position. When a turtle
 * expires it spawns child turtles through SpawnTurtle, until maxRecursions is reached. Start
 * recolours the ParticleAnimator from the SubExplosion's animColor, and CheckParticles destroys
 * the whole object once no particles remain.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class ExplosionManager : MonoBehaviour
{
    public int turtleCount = 5;
    public float turtleCountMulti = 0.5f;

    public int maxRecursions = 3;

    public float turtleLife = 2.0f;
    public float turtleLifeRndPct = 0.25f;
    public float turtleLifeMulti = 1.0f;

    public float turtleForce = 10.0f;
    public Vector3 turtleDirection = Vector3.up;
    public float tutleDirectionRndAngle = 90.0f;
    public float turtleDirRndMulti = 0.5f;

    public Vector3 turtleGravity = new Vector3(0.0f, -1.0f, 0.0f);

    public float pSizeMin = 0.3f;
    public float pSizeMax = 0.8f;

    public Color animColor;

    private int turtleIndex = 0;
    private float pLife;
    public virtual void Awake()
    {
        // pLife is read before any turtle exists, because Burst uses it as the energy of every
        // emitted particle.
        pLife = GetComponent<ParticleEmitter>().minEnergy;

        for (var a = 0; a < turtleCount; a++)
        {
            // With the defaults, each root turtle gets (int)(5 * 0.5) = 2 children, recursion
            // index 1 and a life of 2.0 ± 0.25. Unlike KillMe, turtleLifeMulti is not applied
            // here.
            SpawnTurtle(transform.position, turtleDirection, tutleDirectionRndAngle, (int)(turtleCount * turtleCountMulti), turtleForce, 1, (turtleLife + Random.Range(-turtleLifeRndPct, turtleLifeRndPct)));
        }
        // The one-second wait in CheckParticles covers the frame before the turtles are
        // initialised, when particleCount is still zero.
        StartCoroutine(CheckParticles());
    }
    public virtual void Start()
    {
        animColor = ((SubExplosion)transform.GetComponent(typeof(SubExplosion))).animColor;

        var explosionAnim = (ParticleAnimator)transform.GetComponent(typeof(ParticleAnimator));
        var colors = explosionAnim.colorAnimation;
        // The five colour keys go from a white flash, through animColor, to two shifted tints with
        // lower alpha. This assumes colorAnimation has at least five entries.
        colors[0] = Color.white;
        colors[1] = animColor;
        colors[2] = animColor;
        colors[3] = animColor + new Color(0.4f, -0.3f, -0.7f, -0.2f);
        colors[4] = animColor + new Color(0.0f, -0.5f, -0.2f, -0.6f);
        explosionAnim.colorAnimation = colors;
    }
    public virtual void Update()
    {
    }
    public virtual void Burst(Vector3 _pos, int _pCount, float _lifeFactor)
    {
        for (var a = 0; a < _pCount; a++)
        {
            var vec = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)).normalized;
            // Particle speed scales with lifeFactor, so a turtle whose bursts are fading emits
            // almost motionless particles.
            vec *= _lifeFactor * 0.2f;

            // For example, lifeFactor 1 gives sizes 0.36 to 0.96, and lifeFactor 0 gives 0.06 to
            // 0.16.
            var pSize = Random.Range(pSizeMin, pSizeMax) * (_lifeFactor + 0.2f);

            GetComponent<ParticleEmitter>().Emit(_pos, vec, pSize, pLife, Color.white);
        }
    }
    public virtual IEnumerator CheckParticles()
    {
        yield return new WaitForSeconds(1);
        while (GetComponent<ParticleEmitter>().particleCount > 0)
        {
            yield return null;
        }
        Destroy(gameObject);
    }
    public virtual void SpawnTurtle(Vector3 _pos, Vector3 _dir, float _dirRnd, int _childCount, float _force, int _ri, float _life)
    {
        var turtle = new GameObject("turtle" + turtleIndex);
        turtle.transform.parent = transform;
        turtle.transform.position = _pos;
        turtle.AddComponent(typeof(Rigidbody));
        turtle.GetComponent<Rigidbody>().drag = 0.5f;
        // Built-in gravity is off because TurtleManager.FixedUpdate applies turtleGravity instead.
        turtle.GetComponent<Rigidbody>().useGravity = false;

        StartCoroutine(InitTurtle(turtle, _dir, _dirRnd, _childCount, _force, _ri, _life));

        turtleIndex++;
    }
    public virtual IEnumerator InitTurtle(GameObject _turtle, Vector3 _dir, float _dirRnd, int _childCount, float _force, int _ri, float _life)
    {
        // Until this frame has passed, the turtle has no TurtleManager, so it gets no impulse and
        // emits nothing.
        yield return null;

        var turtleMgr = (TurtleManager)_turtle.AddComponent<TurtleManager>();
        turtleMgr.Init((ExplosionManager)transform.GetComponent("ExplosionManager"), _childCount, _life, _dir, _dirRnd, _force, _ri);
    }
    public virtual void SetAnimColor(Vector3 incVec)
    {
        // colorAnimation is built only in Start, so calling this after Start changes the field
        // without recolouring the particles.
        animColor = new Color(incVec.x, incVec.y, incVec.z, 0.9f);
    }
    public virtual void Main()
    {
    }
}
