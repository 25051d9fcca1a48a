/*
 * Builds a lightning bolt as a tube mesh that runs from an origin object to a target point, and
 * rebuilds it on a timer. UpdateMesh keeps a tree of local-space points between calls. It walks
 * the main path through each node's first child, jittering or replacing points, adding and pruning
 * random side branches through CreateOffBranch, and emitting a ring of cross-section vertices at
 * every node. DrawBranch recursively turns side branches into tubes in the same vertex and index
 * lists, which are uploaded at the end. InitComponents, called from Awake, must run before
 * UpdateMesh, which writes into the mesh it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Random = UnityEngine.Random;

using CSharpTree;
public class MeshGenLightning : MonoBehaviour
{
    [HideInInspector]public Mesh thisMesh;
    [HideInInspector]public MeshFilter thisMeshFilt;
    [HideInInspector]public MeshRenderer thisMeshRend;

    /// <summary>
    /// Origin position from the previous UpdateMesh call, compared with the new origin to measure
    /// how far the origin moved.
    /// </summary>
    private Vector3 prevPos;

    public float arcLengthMin = 0.382f;
    public float arcLengthMax = 0.809f;
    public float arcWidth = 0.25f;
    public float arcVarMax = 0.5f;
    /// <summary>
    /// Used two ways: it loosens the maximum segment length, and it sets how far a candidate point
    /// may drift from the target relative to the current point.
    /// </summary>
    public float arcTolerance = 0.6182f;
    public int arcMax = 99;
    public int arcSides = 3;
    public Transform origTrans;
    public Vector3 origPos;
    public Transform destTrans;
    public Vector3 destPos;
    public Vector3 destLocal;
    public float arcWidthDelta;

    public float branchChance = 0.035f;
    public float branchDecay = 0.03f;
    public float branchRatio = 0.6182f;
    public float branchRecursion = 0.04f;
    public float branchArcVarMin = 0.382f;
    public float branchArcVarMax = 0.91f;
    public int branchDepthMax = 4;
    public int branchesMax = 1;

    /// <summary>
    /// The value -1 is replaced with 10 in Start; it is the length of the random target used when
    /// no target is set.
    /// </summary>
    public float boltMaxReach = -1f;

    /// <summary>
    /// Constant drift per second applied to existing points; if left zero, a random one is picked
    /// on the first rebuild and kept.
    /// </summary>
    public Vector3 draft = Vector3.zero;
    public float draftMagMin = 0.1f;
    public float draftMagMax = 0.618f;
    /// <summary>
    /// Lower bound of the random drift scale; a negative value lets some points drift briefly
    /// against the draft.
    /// </summary>
    public float draftRandomize = -0.3182f;

    /// <summary>
    /// Root of the persistent point tree; it stays at local zero, so every other node is an offset
    /// from this object's position.
    /// </summary>
    [HideInInspector] public TreeNode<Vector3> origNode;
    [HideInInspector] public TreeNode<Vector3> destNode;

    public int screenOnly = 0;
    private int intited = 0;

    /// <summary>
    /// Seconds between rebuilds; -1 disables the component after Start, so the bolt is built once
    /// and never animated.
    /// </summary>
    public double animateFreq = 0.05;
    private double prevTimeAnimated = -1;
    public int generateOnStart = 1;

    private Vector3[] crossVerts = new Vector3[0];
    private List<Vector3> boltVerts = new List<Vector3>();
    private List<int> boltTris = new List<int>(); //same# as verts

    public void Awake()
    {
        InitComponents();
    }
    // Use this for initialization
    public void Start()
    {
        // Seeding the timestamp here makes the elapsed time near zero on the first rebuild, so
        // drift and width growth start small.
        prevTimeAnimated = MasterTime.gameTime;
        if (boltMaxReach == -1)
        {
            boltMaxReach = 10f;
        }
        if (generateOnStart > 0)
        {
            UpdateMesh();
        }
        if (animateFreq == -1)
        {
            enabled = false;
        }
    }

    public void InitComponents()
    {
        if (thisMeshFilt == null)
        {
            thisMeshFilt = gameObject.GetComponent<MeshFilter>();
            if (thisMeshFilt == null)
            {
                thisMeshFilt = gameObject.AddComponent<MeshFilter>();
            }
        }
        if (thisMeshRend == null)
        {
            thisMeshRend = gameObject.GetComponent<MeshRenderer>();
            if (thisMeshRend == null)
            {
                thisMeshRend = gameObject.AddComponent<MeshRenderer>();
            }
        }

        // A missing or null first material is replaced with a new Standard material.
        if (thisMeshRend.materials.Length == 0 || thisMeshRend.materials[0] == null)
        {
            thisMeshRend.material = new Material(Shader.Find("Standard"));
        }

        // A new mesh each time; OnDestroy frees it, because meshes created in code are not
        // released with the object.
        thisMesh = new Mesh();
        thisMeshFilt.mesh = thisMesh;

        intited = 1;
    }

    public void OnDestroy()
    {
        if (thisMesh != null)
        {
            Destroy(thisMesh);
        }
    }

    void Update()
    {
        // prevTimeAnimated only changes inside UpdateMesh, so a bolt that is off-screen re-tests
        // every frame and redraws as soon as it becomes visible.
        if (MasterTime.gameTime > animateFreq + prevTimeAnimated)
        {
            if (screenOnly == 0 || Viewer.IsPositionOnScreen(transform.position) > 0)
            {
                UpdateMesh();
            }
        }
    }

    public void UpdateMesh()
    {
        // Keeps Random.Range(arcLengthMin, arcLengthMax) ordered for segment lengths.
        if (arcLengthMin > arcLengthMax)
        {
            arcLengthMin = arcLengthMax;
        }

        prevPos = origPos;
        if (origTrans == null)
        {
            origTrans = transform;
        }
        else
        {
            // Moving this object onto the origin keeps the tree's local coordinates anchored at
            // the origin.
            transform.position = origTrans.position;
        }
        origPos = origTrans.position;

        float rebateArcLengthMaxSqrTick = ((arcLengthMax * arcLengthMax));
        // Squared max length loosened by (1 - arcTolerance); with 0.809 and 0.6182, 0.654 becomes
        // about 0.904, so a segment may reach about 0.95 units.
        float rebateArcLengthMaxSqr = rebateArcLengthMaxSqrTick + rebateArcLengthMaxSqrTick * (1f - arcTolerance);

        if (destTrans != null)
        {
            destPos = destTrans.position;
        }

        // With no target point or offset, a random direction scaled by boltMaxReach is used; a
        // target transform or nonzero destPos overrides destLocal; otherwise an existing destLocal
        // is kept.
        if (destPos == Vector3.zero && destLocal == Vector3.zero)
        {
            destLocal = Trans.RandomDirection() * boltMaxReach;
        }
        else if (destPos != Vector3.zero || destTrans != null)
        {
            destLocal = destPos - origPos;
        }
        float distOrigDestSqr = (destLocal.sqrMagnitude);

        // The tree survives between calls so each rebuild reshapes the previous bolt rather than
        // growing a new one.
        if (origNode == null)
        {
            origNode = new CSharpTree.TreeNode<Vector3>(Vector3.zero);
            destNode = new CSharpTree.TreeNode<Vector3>(destLocal);
        }
        else
        {
            destNode.value = destLocal;
        }

        boltTris = new List<int>();
        int curTri = 0;
        boltVerts = new List<Vector3>();

        crossVerts = new Vector3[arcSides];
        // Ring offsets around the local Z axis; with 3 sides the angles are -90, 30 and 150
        // degrees, giving (-1,0), (0.5,0.866) and (0.5,-0.866) times arcWidth.
        for (int vali = 0; vali < arcSides; vali++)
        {
            float theta = ((360 / arcSides) * vali - 90) * Mathf.Deg2Rad;
            crossVerts[vali] = new Vector3(Mathf.Sin(theta), Mathf.Cos(theta), 0) * arcWidth;
        }

        Quaternion usef = Quaternion.identity;
        Quaternion curRot = Quaternion.identity;
        Vector3[] prevTri = new Vector3[arcSides];
        Vector3[] curTri2 = new Vector3[arcSides];
        Vector3 prevNormDir = Vector3.zero;
        Vector3 useDir = Vector3.zero;
        Vector3 inc_dir = Vector3.zero;

        if (draft == Vector3.zero && draftMagMin > 0)
        {
            draft = Trans.RandomDirection() * UnityEngine.Random.Range(draftMagMin, draftMagMax);
        }

        TreeNode<Vector3> prevNode = origNode;
        TreeNode<Vector3> curNode = destNode;
        int arcI = -1;
        int arcDone = 0;
        float rebateArcLengthMinSqr = rebateArcLengthMaxSqrTick * 1.1f;
        // Drift is scaled by the seconds since the last rebuild, so its speed does not depend on
        // animateFreq.
        Vector3 useDraft = draft * (Single)(MasterTime.gameTime - prevTimeAnimated);
        // Old origin minus new origin; adding it to stored points shifts them back by the origin's
        // movement, so they keep their world positions as the object moves.
        Vector3 diffPosition = prevPos - origPos;

        if (arcWidthDelta != 0)
        {
            arcWidth += (arcWidthDelta * (Single)(MasterTime.gameTime - prevTimeAnimated));
        }
        prevTimeAnimated = MasterTime.gameTime;

        // Each pass handles one node of the main path; prevNode becomes null after the final pass,
        // which ends the loop.
        while (arcDone < 1 && prevNode != null)
        {
            arcI++;
            TreeNode<Vector3> chooseNode = null;

            // Stops at the target or after arcMax + 1 passes; the final pass still emits the
            // closing ring but does not extend the tree.
            if (prevNode == destNode)
            {
                arcDone = 1;
            }
            if (arcI > arcMax)
            {
                arcDone = 1;
            }

            Vector3 useDistanceToDestLocal = destLocal - prevNode.value;
            float distPosDestSqr = (useDistanceToDestLocal.sqrMagnitude);
            Vector3 useDirectionToDestLocal = Vector3.Normalize(useDistanceToDestLocal);

            Vector3 thisDir = Vector3.zero;
            if (prevNode.parent != null)
            {
                thisDir = prevNode.value - prevNode.parent.value;
            }
            if (arcDone < 1)
            {
                float distLocSqr = thisDir.sqrMagnitude;

                // Per-node drift: the scaled draft times a random factor in [draftRandomize, 1],
                // plus the origin correction.
                Vector3 primaryDraft = useDraft * UnityEngine.Random.Range(draftRandomize,1.0f) + diffPosition;

                int useRecursionDepth = 0;

                curNode = destNode;
                Vector3 useExpectedDir = curNode.value - prevNode.value;
                useExpectedDir.Normalize();
                // Within one maximum segment length of the target, the path links straight to the
                // target node.
                if (distPosDestSqr < rebateArcLengthMaxSqrTick)
                {
                    chooseNode = destNode;
                }
                else
                {
                    if (chooseNode == null)
                    {
                        if (prevNode.children.Count == 0)
                        {
                            // New point: the direction to the target is bent toward a random
                            // direction by up to arcVarMax, then scaled to a random segment
                            // length.
                            chooseNode = new TreeNode<Vector3>(prevNode.value + Vector3.Slerp(useExpectedDir, UnityEngine.Random.onUnitSphere, UnityEngine.Random.Range(0, arcVarMax)) * UnityEngine.Random.Range(arcLengthMin, arcLengthMax));
                        }
                        else
                        {
                            // Reuses last rebuild's point, moved by drift, so the bolt flickers
                            // instead of jumping.
                            chooseNode = prevNode.children[0];
                            chooseNode.value += primaryDraft;
                        }
                    }

                    int Did = 0;
                    // Did drops by one per check; a candidate is rejected if it lies too far from
                    // the target or too far from prevNode. After 17 failed checks it logs and
                    // keeps the freshly drawn, unchecked candidate.
                    while (Did < 1)
                    {
                        Did--;
                        float distPosDestSqrLoop = ((destLocal - chooseNode.value).sqrMagnitude);
                        float distOrigPosSqrLoop = ((prevNode.value - chooseNode.value).sqrMagnitude);

                        // With arcTolerance 0.6182, a candidate passes only if its squared
                        // distance to the target is at most about 1.618 times prevNode's.
                        if (distPosDestSqr < distPosDestSqrLoop * arcTolerance || distOrigPosSqrLoop > rebateArcLengthMaxSqr)
                        {
                            chooseNode = new TreeNode<Vector3>(prevNode.value + Vector3.Slerp(useExpectedDir, UnityEngine.Random.onUnitSphere, UnityEngine.Random.Range(0, arcVarMax)) * UnityEngine.Random.Range(arcLengthMin, arcLengthMax));
                        }
                        else
                        {
                            Did = 1;
                        }

                        if (Did < -16)
                        {
                            Debug.Log("couldnt arc to dest");
                            Did = 2;
                        }
                    }
                }

                // The main path continues through child slot 0; every later slot is a side branch.
                if (prevNode.children.Count < 1)
                {
                    prevNode.SetChildren(chooseNode);
                }
                else
                {
                    prevNode.SetChildAt(chooseNode, 0);
                }
                
                // With the branchDecay chance the node keeps only its first child; otherwise each
                // side branch's nodes get decay, regrowth and drift.
                if (prevNode.children.Count > 1) //forking branch
                {
                    if (UnityEngine.Random.value < branchDecay)
                    {
                        prevNode.SetChildren(prevNode.children[0]);
                    }
                    else
                    {
                        int ii = -1;
                        List<TreeNode<Vector3>> postListDecay = new List<TreeNode<Vector3>>();
                        foreach (TreeNode<Vector3> inv in prevNode.children)
                        {
                            ii++;
                            if (ii < 1)
                            {
                                continue; //skip "original" and only look forward
                            }
                            // Each node may lose its children, may be queued for a new branch, and
                            // is moved by the drift either way.
                            foreach (TreeNode<Vector3> ob in inv)
                            {
                                if (UnityEngine.Random.value < branchDecay) //chance of branch decay
                                {
                                    ob.ClearChildren();
                                }
                                else if (UnityEngine.Random.value < branchRecursion && ob.children.Count < branchesMax)
                                {
                                    postListDecay.Add(ob);
                                }
                                ob.value = ob.value + primaryDraft;
                            }
                        }

                        //+Only recurse once per loop
                        foreach (TreeNode<Vector3> ov in postListDecay)
                        {
                            // Counts the steps up to prevNode, capped at branchDepthMax, so
                            // regrowth respects the depth limit.
                            int thisDepth = 1;
                            TreeNode<Vector3> thisNode = ov;
                            while (thisNode.parent != prevNode && thisDepth < branchDepthMax)
                            {
                                thisDepth++;
                                thisNode = thisNode.parent;
                            }
                            if (thisDepth < branchDepthMax)
                            {
                                CreateOffBranch(ov, thisDepth, useDirectionToDestLocal);
                            }
                        }
                    }
                }
                else if (UnityEngine.Random.value < branchChance && arcI > 0) 
                {
                    CreateOffBranch(prevNode, -1, useDirectionToDestLocal);
                }

                // Sets the back link used by thisDir and the depth count.
                chooseNode.parent = prevNode; 
            }
    //!    END     CONSTRUCT BOLT       END    !\\
    //!            GATHER BOLT TRIS            !\\

            if (prevNode.parent != null)
            {
                prevNormDir = thisDir;

                // The first drawn segment starts from a ring collapsed onto the origin, so the
                // bolt tapers to a point there.
                if (prevNode.parent.parent == null) //--only running this tick for the originalNode
                {
                    prevTri = new Vector3[arcSides];
                    for (int crossVertIterator = 0; crossVertIterator < arcSides; crossVertIterator++) //--for the origin, fill in the first add circle, all with the same (the origins) coordinates
                    {
                        prevTri[crossVertIterator] = prevNode.parent.value;
                    }
                }
                if (prevNode.children.Count > 0 && arcDone < 1)
                {
                    useDir = chooseNode.value - prevNode.value;

                    // Aiming the ring halfway between the incoming and outgoing directions makes
                    // it bisect the bend, so the tube does not pinch at corners.
                    curRot = Quaternion.LookRotation(Vector3.Slerp(prevNormDir,useDir,0.5f));
                    curTri2 = new Vector3[arcSides];
                    for (int crossVertIterator = 0; crossVertIterator < arcSides; crossVertIterator++)
                    {
                        curTri2[crossVertIterator] = prevNode.value + curRot * crossVerts[crossVertIterator] * arcWidth;
                    }
                    usef = curRot;
                }
                else
                {
                        // At the last node the ring collapses to a point, tapering the bolt's end.
                        curTri2 = new Vector3[arcSides];
                        for (int ii = 0; ii < arcSides; ii++)
                        {
                            curTri2[ii] = prevNode.value;
                        }
                }
        //+bodify
                for (int ii = 0; ii < arcSides - 1; ii++)
                {
                    curTri = boltTris.Count;
                    boltTris.Add(curTri + 0);
                    boltVerts.Add(prevTri[ii]);
                    boltTris.Add(curTri + 1);
                    boltVerts.Add(curTri2[ii]);
                    boltTris.Add(curTri + 2);
                    boltVerts.Add(prevTri[ii + 1]);
                    boltTris.Add(curTri + 3);
                    boltVerts.Add(prevTri[ii + 1]); //note 4 shared verts, 2 dup
                    boltTris.Add(curTri + 4);
                    boltVerts.Add(curTri2[ii]);
                    boltTris.Add(curTri + 5);
                    boltVerts.Add(curTri2[ii + 1]);
                }

                //* the structure of boltvert arrays is by triangle, there are redundant vertices

                curTri = boltTris.Count;

                boltTris.Add(curTri + 0);
                boltVerts.Add(prevTri[arcSides - 1]);
                boltTris.Add(curTri + 1);
                boltVerts.Add(curTri2[arcSides - 1]);
                boltTris.Add(curTri + 2);
                boltVerts.Add(prevTri[0]);
                boltTris.Add(curTri + 3);
                boltVerts.Add(prevTri[0]);
                boltTris.Add(curTri + 4);
                boltVerts.Add(curTri2[arcSides - 1]);
                boltTris.Add(curTri + 5);
                boltVerts.Add(curTri2[0]);

                // Side branches start at this node's ring; tubes run from it to each child of
                // every side child.
                int offBranchAddI = -1;
                foreach (TreeNode<Vector3> ov in prevNode.children)
                {
                    offBranchAddI++;
                    if (offBranchAddI == 0 || ov == chooseNode)
                    {
                        continue; //skip "original"
                    }

                    foreach (TreeNode<Vector3> ov2 in ov.children)
                    {
                        DrawBranch(ov2, curTri2, useDir, 0);
                    }
                }

                // This ring becomes the start of the next segment.
                prevTri = curTri2;
            }

            prevNode = chooseNode;
        }

        // The target node is reset each rebuild, so it stays a leaf.
        destNode.value = destLocal;
        destNode.ClearChildren();

        // Unshared vertices make RecalculateNormals give flat, faceted shading.
        thisMesh.Clear();
        thisMesh.vertices = boltVerts.ToArray();
        thisMesh.SetTriangles(boltTris.ToArray(), 0);
        thisMesh.RecalculateNormals();
        boltVerts = new List<Vector3>();
        boltTris = new List<int>();
    }

    /// <summary>
    /// Adds one side node off inc_node at a reduced length, then rolls two separate chances to
    /// extend from it. Starting at depth -1 with branchDepthMax 4, a chain can reach five nodes,
    /// since a call at depth 4 adds its node but stops recursing.
    /// </summary>
    private TreeNode<Vector3> CreateOffBranch(TreeNode<Vector3> inc_node, int branchDepth, Vector3 inc_dir)
    {

        branchDepth++;

        inc_dir = Vector3.Slerp(inc_dir, UnityEngine.Random.onUnitSphere, UnityEngine.Random.Range(branchArcVarMin, branchArcVarMax));
        TreeNode<Vector3> branchNode = new TreeNode<Vector3>(inc_node.value + inc_dir * UnityEngine.Random.Range(arcLengthMin, arcLengthMax) * branchRatio);
        inc_node.Add(branchNode);
        if (branchDepth < branchDepthMax)
        {
            if (UnityEngine.Random.value < branchChance)
            {
                CreateOffBranch(branchNode, branchDepth, inc_dir);
            }
            if (branchDepth < branchDepthMax && UnityEngine.Random.value < branchRecursion)
            {
                CreateOffBranch(branchNode, branchDepth, inc_dir);
            }
        }

        return branchNode;
    }

    /// <summary>
    /// Recursively draws a branch from a parent ring to curNode's ring, one tube segment per level;
    /// nodes deeper than branchDepthMax stay in the tree but are not drawn.
    /// </summary>
    private void DrawBranch(TreeNode<Vector3> curNode, Vector3[] prevTri, Vector3 prevdir, int branchDepth)
    {
        branchDepth++;

        if (branchDepth > branchDepthMax)
        {
            return;
        }

        Vector3[] curTri = new Vector3[arcSides];
        Vector3 ddir;
        Quaternion curRot;
        if (curNode.children.Count > 0)
        {
            // Reverses the stored child order in place each time, and the ring left after the
            // loop, built for the last child, is the end of this node's segment.
            curNode.children.Reverse();
            foreach (TreeNode<Vector3> scurNode in (curNode.children))
            {
                ddir = (scurNode.value - curNode.value);

                curRot = Quaternion.LookRotation(Vector3.Slerp(prevdir, ddir, 0.5f));
                for (int crossVertIterator = 0; crossVertIterator < arcSides; crossVertIterator++)
                {
                    curTri[crossVertIterator] = curNode.value + curRot * crossVerts[crossVertIterator] * arcWidth;
                }

                DrawBranch(scurNode, curTri, ddir, branchDepth);
            }
        }
        else
        {                
            // Leaf: the ring collapses to the node's point, giving the branch a pointed tip.
            curTri = new Vector3[arcSides];
            for (int ii = 0; ii < arcSides; ii++)
            {
                curTri[ii] = curNode.value;
            }
        }

        int curTri2 = 0;
        // The same six-unshared-vertex pattern as the main bolt, including the closing pair
        // between the last and first ring points.
        for (int ii = 0; ii < arcSides - 1; ii++)
        {
            curTri2 = boltTris.Count;
            boltTris.Add(curTri2 + 0);
            boltVerts.Add(prevTri[ii]);
            boltTris.Add(curTri2 + 1);
            boltVerts.Add(curTri[ii]);
            boltTris.Add(curTri2 + 2);
            boltVerts.Add(prevTri[ii + 1]);
            boltTris.Add(curTri2 + 3);
            boltVerts.Add(prevTri[ii + 1]); //note 4 shared verts, 2 dup
            boltTris.Add(curTri2 + 4);
            boltVerts.Add(curTri[ii]);
            boltTris.Add(curTri2 + 5);
            boltVerts.Add(curTri[ii + 1]);
        }
        curTri2 = boltTris.Count;
        boltTris.Add(curTri2 + 0);
        boltVerts.Add(prevTri[arcSides - 1]);
        boltTris.Add(curTri2 + 1);
        boltVerts.Add(curTri[arcSides - 1]);
        boltTris.Add(curTri2 + 2);
        boltVerts.Add(prevTri[0]);
        boltTris.Add(curTri2 + 3);
        boltVerts.Add(prevTri[0]);
        boltTris.Add(curTri2 + 4);
        boltVerts.Add(curTri[arcSides - 1]);
        boltTris.Add(curTri2 + 5);
        boltVerts.Add(curTri[0]);
    }
}
