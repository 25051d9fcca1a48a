/*
 * Drives an AI-controlled unit on the server by writing steering and dodge input into the owner's
 * UnitInput, UnitMovement and UnitRotation each frame. Update zeroes the input, lets an attached
 * UtilAimer chase its target, and every moveToCheckFreq game seconds calls MoveCheck to choose a
 * goal: a defendee, a fixed defend position or the head of a waypoint list. MoveToUpdate and
 * MoveTo turn that goal into travel mode 1 (steer straight at moveTo) or mode 2 (follow a Seeker
 * path when a wall that affects this unit lies in between). When dodgeCheckFreq is positive,
 * DodgeCheck predicts where each of nine move directions would carry the unit and starts a timed
 * dodge away from enemy projectiles.
 */
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class UtilUnitMover : MonoBehaviour
{
    [HideInInspector]
    public Utility utilScript;

    [HideInInspector]
    public UtilSlot utilUtilSlot;

    [HideInInspector]
    public GameObject ownerOb;

    [HideInInspector]
    public Transform ownerTrans;

    [HideInInspector]
    public CapsuleCollider ownerCapCol;

    [HideInInspector]
    public UnitRotation unitRotation;

    [HideInInspector]
    public UnitInput unitInput;

    [HideInInspector]
    public UnitMovement unitMovement;

    [HideInInspector]
    public Unit unitScript;

    [HideInInspector]
    public UtilAimer utilAimer;

    [HideInInspector]
    public Seeker seeker;

    [HideInInspector]
    public float unitWidth;

    [HideInInspector]
    public float unitLength;

    /// <summary>
    /// Corners of the unit's footprint relative to its centre on the XZ plane, rebuilt from the
    /// current yaw in each DodgeCheck; allocated only when the owner has a CapsuleCollider.
    /// </summary>
    private Vector3[] colliderRect;

    /// <summary>
    /// The same corners moved by one predicted displacement into world space; reused for every
    /// direction DodgeCheck tests, so no arrays are allocated per check.
    /// </summary>
    private Vector3[] colliderMovedRect;

    /// <summary>
    /// Set to 1 by Start when a UtilAimer is found; at 1 the aimer is switched on only while it has
    /// a target, and any other value keeps it switched off.
    /// </summary>
    public int aimerActive = -1;

    /// <summary>
    /// At 1 the unit also drives toward the aimer's target, stopping at the aimer's aimProx
    /// distance.
    /// </summary>
    public int aimerFollow;

    /// <summary>
    /// Awake turns the zero vector into a NaN sentinel, so an unset position is later detected with
    /// float.IsNaN on x rather than by comparing with zero.
    /// </summary>
    public Vector3 defendPos;

    /// <summary>
    /// When positive and no defendee is set, MoveCheck adopts the nearest teammate within
    /// defendRadius as defendee.
    /// </summary>
    public int defendNearest;

    public GameObject defendee;

    /// <summary>
    /// Real-time seconds between DodgeChecks; zero or negative, as by default, disables dodging.
    /// </summary>
    public double dodgeCheckFreq = -1.0;

    [HideInInspector]
    public double dodgeCheckPrev = -1.0;

    public double moveToCheckFreq = 1.6000000238418579;

    /// <summary>
    /// Game time of the last MoveTo call, stamped even when MoveTo stops; Update and MoveToUpdate
    /// both measure moveToCheckFreq from it.
    /// </summary>
    [HideInInspector]
    public double moveToPrev = -1.0;

    public Vector3 moveTo;

    /// <summary>
    /// Waypoints still to visit, first entry is the current target; MoveToList stores the caller's
    /// list itself, so later y rewrites and removals also show in the caller's list.
    /// </summary>
    public List<Vector3> moveToList;

    public DelegateGameObject moveToListFinishDel;

    [HideInInspector]
    public Path movePath;

    [HideInInspector]
    public int movePathWaypoint;

    /// <summary>
    /// Nonzero while a dodge is in progress; Update feeds dodgeDir to UnitMovement until
    /// dodgeMoveDur game seconds have passed.
    /// </summary>
    public int dodging;

    /// <summary>
    /// 0 means idle, 1 means steering straight at moveTo, 2 means following movePath waypoints.
    /// </summary>
    public int traveling;

    public float defendRadius = 13f;

    public Vector3 defendOffset = Vector3.zero;

    /// <summary>
    /// Arrival distance for the current goal; the aimer-follow branch sets it to aimProx and
    /// MoveCheck puts it back to travelToProx.
    /// </summary>
    private float moveToProx = 2f;

    /// <summary>
    /// Start overwrites the initial 2 with the size-based value, unless a TravelProx parameter
    /// replaces it.
    /// </summary>
    public float travelToProx = 2f;

    [HideInInspector]
    public float moveToWaypointDist = 2f;

    private float dodgeRadius = 10f;

    /// <summary>
    /// Index into UnitMovement's nine move directions; -1 until the first dodge starts.
    /// </summary>
    private int dodgeDir = -1;

    private double dodgeTime = -1.0;

    /// <summary>
    /// Seconds ahead that DodgeCheck predicts movement, used both to scale velocity and thrust and
    /// in the friction term.
    /// </summary>
    private float movePredictTime = 0.5f;

    private float movePredictLeeway = 0.2f;

    private float dodgeMoveDur = 0.5f;

    private float projTrajTime = 1f;

    /// <summary>
    /// Runs before Start, so inspector or spawner values are read and a zero defendPos or moveTo
    /// becomes the NaN sentinel before MoveCheck or MoveTo read it.
    /// </summary>
    private void Awake()
    {
        if (defendPos == Vector3.zero)
        {
            defendPos = new Vector3(float.NaN, float.NaN, float.NaN);
        }
        if (moveTo == Vector3.zero)
        {
            moveTo = new Vector3(float.NaN, float.NaN, float.NaN);
        }
        // Defaults to this object's transform; Start replaces it with the owner's transform when
        // the owner is taken from the Utility.
        ownerTrans = base.transform;
    }

    /// <summary>
    /// Wires missing references from the Utility and its owner and reads optional parameters; on
    /// clients the component is disabled but the wiring still completes.
    /// </summary>
    private void Start()
    {
        if (!Network.isServer)
        {
            base.enabled = false;
        }
        if (!utilScript)
        {
            utilScript = base.transform.GetComponent<Utility>();
        }
        if (!utilUtilSlot && (bool)utilScript)
        {
            utilUtilSlot = utilScript.slotScript;
        }
        if (!ownerOb && (bool)utilScript)
        {
            ownerOb = utilScript.ownerOb;
            ownerTrans = ownerOb.transform;
            ownerCapCol = ownerOb.GetComponent<CapsuleCollider>();
        }
        if (ownerCapCol != null)
        {
            unitWidth = ownerCapCol.radius + movePredictLeeway;
            unitLength = ownerCapCol.height / 2f + movePredictLeeway;
            // Example: radius 0.5 and height 3 give width 0.7 and length 1.7, so both distances
            // become 1.6 × 1.7 = 2.72; radius 0.3 and height 1 give 1.12, which the floor raises
            // to 2.
            travelToProx = (moveToWaypointDist = Mathf.Max(2f, 1.6f * Mathf.Max(unitWidth, unitLength)));
            colliderRect = new Vector3[4];
            colliderMovedRect = new Vector3[4];
            colliderRect[0] = default(Vector3);
            colliderRect[1] = default(Vector3);
            colliderRect[2] = default(Vector3);
            colliderRect[3] = default(Vector3);
            colliderMovedRect[0] = default(Vector3);
            colliderMovedRect[1] = default(Vector3);
            colliderMovedRect[2] = default(Vector3);
            colliderMovedRect[3] = default(Vector3);
        }
        if (!unitRotation && (bool)ownerOb)
        {
            unitRotation = ownerOb.GetComponent<UnitRotation>();
        }
        if (!unitMovement && (bool)ownerOb)
        {
            unitMovement = ownerOb.GetComponent<UnitMovement>();
        }
        if (!unitScript && (bool)ownerOb)
        {
            unitScript = ownerOb.GetComponent<Unit>();
        }
        if (!unitInput && (bool)ownerOb)
        {
            unitInput = ownerOb.GetComponent<UnitInput>();
        }
        if (!utilAimer)
        {
            utilAimer = base.transform.GetComponent<UtilAimer>();
            if ((bool)utilAimer)
            {
                aimerActive = 1;
            }
        }
        if (!seeker)
        {
            seeker = base.transform.GetComponent<Seeker>();
        }
        // Every parameter read below goes through utilScript, so without it the defaults stay.
        if (!(utilScript != null))
        {
            return;
        }
        if (utilScript.HasParameter("Defendee"))
        {
            string parameterString = utilScript.GetParameterString("Defendee");
            // The Defendee parameter holds a unit ID as text; it is looked up among live units,
            // and an unknown ID leaves defendee unset.
            int num = MaterialHelper.ParseInt(parameterString);
            Unit unit = MasterUnits.GetUnit(num);
            if (unit != null)
            {
                SetDefendee(unit.gameObject);
            }
        }
        if (utilScript.HasParameter("DefendRadius") && !double.IsNaN(utilScript.GetParameterDouble("DefendRadius")))
        {
            defendRadius = (float)utilScript.GetParameterDouble("DefendRadius");
        }
        if (utilScript.HasParameter("DefendNearest"))
        {
            defendNearest = utilScript.GetParameterInt("DefendNearest");
        }
        if (utilScript.HasParameter("DefendOffX"))
        {
            defendOffset.x = utilScript.GetParameterFloat("DefendOffX");
        }
        if (utilScript.HasParameter("DefendOffZ"))
        {
            defendOffset.z = utilScript.GetParameterFloat("DefendOffZ");
        }
        if (utilScript.HasParameter("DefendOffZ"))
        {
            defendOffset.z = utilScript.GetParameterFloat("DefendOffZ");
        }
        // Read after the size-based value from above, so an explicit TravelProx wins;
        // moveToWaypointDist keeps the size-based value.
        if (utilScript.HasParameter("TravelProx"))
        {
            travelToProx = utilScript.GetParameterFloat("TravelProx");
        }
    }

    /// <summary>
    /// Runs only on the server, since Start disables the component elsewhere.
    /// </summary>
    private void Update()
    {
        // Cleared first so that, without a fresh call from InputTowards or the aimer branch this
        // frame, the previous frame's values do not carry over.
        unitInput.serverCurrentVInput = 0f;
        unitInput.serverCurrentSInput = 0f;
        if ((bool)utilAimer)
        {
            if (aimerActive == 1)
            {
                if ((bool)utilAimer.target)
                {
                    utilAimer.active = 1;
                    if (aimerFollow == 1)
                    {
                        moveToProx = utilAimer.aimProx;
                        MoveToUpdate(utilAimer.target.transform.position);
                    }
                }
                else
                {
                    utilAimer.active = 0;
                }
            }
            else
            {
                utilAimer.active = 0;
            }
        }
        // The periodic goal check is skipped while the aimer is engaged, so combat aiming takes
        // priority over defend and waypoint goals.
        if ((!utilAimer || utilAimer.active == 0) && MasterTime.gameTime > moveToPrev + moveToCheckFreq)
        {
            MoveCheck();
        }
        if (traveling > 0)
        {
            // For mode 1 this is the offset to the goal; mode 2 replaces it with the unit
            // direction to the current waypoint and stops at the path's last waypoint instead.
            Vector3 vector = moveTo - ownerTrans.position;
            if (traveling == 1)
            {
                if (defendee != null)
                {
                    // Follows the defendee unless the aimer holds some other target and the unit
                    // is already within moveToProx of the defendee, so the unit may fight near its
                    // charge without being pulled back.
                    if (utilAimer == null || utilAimer.target == null || utilAimer.target == defendee || (ownerTrans.position - defendee.transform.position).sqrMagnitude > moveToProx * moveToProx)
                    {
                        if (defendOffset != Vector3.zero)
                        {
                            // The offset is rotated by the defendee's rotation, so it stays in the
                            // defendee's own frame; for example (0,0,-3) keeps the unit three
                            // units behind it whichever way it faces.
                            MoveToUpdate(defendee.transform.position + defendee.transform.rotation * defendOffset);
                        }
                        else
                        {
                            MoveToUpdate(defendee.transform.position);
                        }
                    }
                }
                InputTowards(moveTo);
            }
            // The count checks also cover a path that the seeker has not filled yet, so mode 2
            // does nothing until waypoints arrive.
            if (traveling == 2 && movePath.vectorPath.Count > 0 && movePathWaypoint < movePath.vectorPath.Count)
            {
                vector = (movePath.vectorPath[movePathWaypoint] - ownerTrans.position).normalized;
                InputTowards(movePath.vectorPath[movePathWaypoint]);
                // A waypoint counts as reached within moveToWaypointDist; after the last one the
                // unit stops, or MoveCheck moves on to the next waypoint-list entry.
                if ((ownerTrans.position - movePath.vectorPath[movePathWaypoint]).sqrMagnitude < moveToWaypointDist * moveToWaypointDist)
                {
                    movePathWaypoint++;
                    if (movePathWaypoint >= movePath.vectorPath.Count)
                    {
                        if (moveToList.Count == 0)
                        {
                            StopMoving();
                        }
                        else
                        {
                            MoveCheck();
                        }
                    }
                }
            }
            // Only mode 1 stops on proximity here, because in mode 2 the vector has been
            // normalized and its length is always 1.
            if (traveling == 1 && vector.sqrMagnitude < moveToProx * moveToProx && moveToList.Count == 0)
            {
                StopMoving();
            }
            // Turning happens only when the aimer is idle, and only when the x or z part of the
            // vector reaches 0.62 in size; a smaller offset in both axes keeps the current facing.
            if ((!utilAimer || utilAimer.active == 0) && (!(vector.x < 0.62f) || !(vector.x > -0.62f) || !(vector.z < 0.62f) || !(vector.z > -0.62f)))
            {
                unitRotation.RotateToQuat(Quaternion.LookRotation(vector.normalized));
            }
        }
        // The dodge interval is timed in real time, while the dodge length below is timed in game
        // time.
        if (dodgeCheckFreq > 0.0 && dodgeCheckPrev + dodgeCheckFreq < MasterTime.realTime)
        {
            DodgeCheck();
        }
        if (dodging > 0)
        {
            unitMovement.InputDirection(dodgeDir);
            if (dodgeTime + (double)dodgeMoveDur < MasterTime.gameTime)
            {
                dodging = 0;
            }
        }
    }

    /// <summary>
    /// Chooses the current goal in order: find a defendee if asked, follow it or return to
    /// defendPos, move along the waypoint list, then refresh a mode-1 goal.
    /// </summary>
    public void MoveCheck()
    {
        // Undoes any aimProx value set by the aimer-follow branch in Update.
        moveToProx = travelToProx;
        if (defendNearest > 0 && defendee == null)
        {
            Collider[] array = Physics.OverlapSphere(ownerTrans.position, defendRadius, MasterGame.GetLayerMask("unit"));
            GameObject gameObject = null;
            Collider[] array2 = array;
            foreach (Collider collider in array2)
            {
                Unit component = collider.transform.GetComponent<Unit>();
                // Skips colliders without a Unit, the unit itself, other teams, and any candidate
                // no closer than the best found so far.
                if (!component || !ownerOb || component.GetID() == unitScript.GetID() || component.GetTeamID() != utilScript.teamID || gameObject && !((ownerTrans.position - collider.transform.position).sqrMagnitude < (ownerTrans.position - gameObject.transform.position).sqrMagnitude))
                {
                    continue;
                }
                gameObject = collider.gameObject;
                // defendee is updated for each closer candidate, so after the loop it holds the
                // nearest teammate in range.
                defendee = gameObject;
            }
        }
        if (defendee != null)
        {
            if (utilAimer == null || utilAimer.target == null || utilAimer.target == defendee || (ownerTrans.position - defendee.transform.position).sqrMagnitude > moveToProx * moveToProx)
            {
                if (defendOffset != Vector3.zero)
                {
                    MoveToUpdate(defendee.transform.position + defendee.transform.rotation * defendOffset);
                }
                else
                {
                    MoveToUpdate(defendee.transform.position);
                }
            }
        }
        else if (!float.IsNaN(defendPos.x) && (ownerTrans.position - defendPos).sqrMagnitude > defendRadius * defendRadius)
        {
            MoveToUpdate(defendPos);
        }
        if (moveToList.Count > 0)
        {
            // The head waypoint is removed once reached; the finish delegate fires when the list
            // becomes empty as a result.
            if ((ownerTrans.position - moveToList[0]).sqrMagnitude < moveToWaypointDist * moveToWaypointDist)
            {
                moveToList.RemoveAt(0);
                if (moveToList.Count == 0 && moveToListFinishDel != null)
                {
                    moveToListFinishDel(base.gameObject);
                }
            }
            // Re-issues MoveTo toward the new head; with an empty list only the stored references
            // are kept.
            MoveToList(moveToList, moveToListFinishDel);
        }
        if (traveling == 1)
        {
            // moveTo is unchanged here, so MoveToUpdate only runs MoveTo again once the check
            // interval has passed.
            MoveToUpdate(moveTo);
        }
    }

    public void StopMoving()
    {
        // The NaN sentinel makes later distance tests against moveTo false and makes MoveTo stop
        // at once.
        moveTo = new Vector3(float.NaN, float.NaN, float.NaN);
        traveling = 0;
    }

    /// <summary>
    /// Avoids a raycast and repath for small goal changes: a full MoveTo runs only when the goal
    /// jumps by more than 11 in squared distance, when idle, or when the interval has passed.
    /// Example: a target that moved 2 units (4 squared) while traveling only updates moveTo.
    /// </summary>
    public void MoveToUpdate(Vector3 incVec)
    {
        if ((incVec - moveTo).sqrMagnitude > 11f || traveling == 0 || moveToCheckFreq + moveToPrev < MasterTime.gameTime)
        {
            MoveTo(incVec);
        }
        else
        {
            moveTo = incVec;
        }
    }

    public void MoveTo(Vector3 incVec)
    {
        int num = 1;
        moveToPrev = MasterTime.gameTime;
        // A NaN goal or a missing transform is treated as a request to stop.
        if (ownerTrans == null || float.IsNaN(incVec.x))
        {
            StopMoving();
            return;
        }
        moveTo = incVec;
        Vector3 vector = moveTo - ownerTrans.position;
        float magnitude = vector.magnitude;
        float num2 = travelToProx * travelToProx;
        // When the goal is far enough away, any wall along the straight line that affects this
        // unit switches to path mode 2.
        if (magnitude > num2)
        {
            RaycastHit[] array = Physics.RaycastAll(ownerTrans.position, vector.normalized, magnitude, MasterGame.GetLayerMask("wall"));
            RaycastHit[] array2 = array;
            for (int i = 0; i < array2.Length; i++)
            {
                Wall wall = array2[i].transform.GetComponent<Wall>();
                if (wall != null && wall.AffectsUnit(unitScript) > 0)
                {
                    num = 2;
                    break;
                }
            }
        }
        if (num == 2 && seeker != null)
        {
            // A new path is requested only when none is being computed, so repeated calls do not
            // stack requests; the callback falls back to direct steering if the search fails.
            if (movePath == null || movePath.IsDone())
            {
                OnPathDelegate callback = delegate (Path p)
                {
                    if (p.error)
                    {
                        traveling = 1;
                    }
                };
                movePath = seeker.StartPath(ownerTrans.position, moveTo, callback);
            }
            // A path already marked as failed falls back to direct steering; otherwise waypoints
            // restart from the beginning.
            if (movePath.error)
            {
                traveling = 1;
                Debug.Log(movePath);
            }
            else
            {
                movePathWaypoint = 0;
                traveling = num;
            }
        }
        else
        {
            traveling = 1;
            // Direct mode stops at once when the unit is already within travelToProx of the goal
            // and no waypoints are queued.
            if (num2 > (ownerTrans.position - incVec).sqrMagnitude && moveToList.Count < 1)
            {
                StopMoving();
            }
        }
    }

    /// <summary>
    /// Starts a waypoint route; MoveCheck pops entries as they are reached and calls this again
    /// with the same list.
    /// </summary>
    public void MoveToList(List<Vector3> inc_list, DelegateGameObject inc_del = null)
    {
        moveToList = inc_list;
        moveToListFinishDel = inc_del;
        if (moveToList.Count > 0)
        {
            for (int i = 0; i < moveToList.Count; i++)
            {
                // Every waypoint gets y = 10, so proximity checks compare against points at that
                // height.
                moveToList[i] = new Vector3(moveToList[i].x, 10f, moveToList[i].z);
            }
            MoveTo(moveToList[0]);
        }
    }

    /// <summary>
    /// Returns -1 with no owner transform or when no direction can be chosen, 0 when no enemy
    /// projectile is near (clearing dodging), and otherwise the number of threatening projectiles
    /// after starting a dodge.
    /// </summary>
    public int DodgeCheck()
    {
        dodgeCheckPrev = MasterTime.realTime;
        if (ownerTrans == null)
        {
            return -1;
        }
        Collider[] array = Physics.OverlapSphere(ownerTrans.position, dodgeRadius, MasterGame.GetLayerMask("util"));
        List<UtilityProjectile> list = new List<UtilityProjectile>();
        Collider[] array2 = array;
        foreach (Collider collider in array2)
        {
            UtilityProjectile component = collider.gameObject.GetComponent<UtilityProjectile>();
            // Only projectiles from another team count as threats.
            if (component != null && component.utilScript.teamID != utilScript.teamID)
            {
                list.Add(component);
            }
        }
        if (list.Count > 0)
        {
            // Per direction, summed expected damage in array3 and whether the direction is open
            // (1) or walled off (0) in array4.
            float[] array3 = new float[9];
            int[] array4 = new int[9] { 1, 1, 1, 1, 1, 1, 1, 1, 1 };
            float num = ownerTrans.eulerAngles.y * ((float)Math.PI / 180f);
            float num2 = (ownerTrans.eulerAngles.y + 90f) * ((float)Math.PI / 180f);
            // With yaw in radians, corner 0 is forward×length plus right×width, corner 3 is
            // forward minus right, and 2 and 1 are their mirrors, so 0,1,2,3 go round the
            // rectangle.
            colliderRect[0].x = Mathf.Sin(num) * unitLength + Mathf.Sin(num2) * unitWidth;
            colliderRect[0].z = Mathf.Cos(num) * unitLength + Mathf.Cos(num2) * unitWidth;
            colliderRect[3].x = Mathf.Sin(num) * unitLength - Mathf.Sin(num2) * unitWidth;
            colliderRect[3].z = Mathf.Cos(num) * unitLength - Mathf.Cos(num2) * unitWidth;
            colliderRect[2].x = -colliderRect[0].x;
            colliderRect[2].z = -colliderRect[0].z;
            colliderRect[1].x = -colliderRect[3].x;
            colliderRect[1].z = -colliderRect[3].z;
            float num3 = unitMovement.GetApplicableFriction() * Time.fixedDeltaTime * movePredictTime;
            Vector3 vector = default(Vector3);
            for (int j = 0; j < 9; j++)
            {
                // Predicted displacement over movePredictTime for move direction j: current
                // velocity plus that direction's thrust, both reduced by the friction term num3.
                float num4 = ((float)UnitMovement.moveDirectionAngles[j] + ownerTrans.eulerAngles.y) * ((float)Math.PI / 180f);
                float num5 = UnitMovement.moveDirectionRatios[j] * unitMovement.GetApplicableThrust();
                Vector3 vector2 = new Vector3(unitMovement.vx * movePredictTime - unitMovement.vx * num3 + Mathf.Sin(num4) * num5 * movePredictTime * movePredictTime - num3 * movePredictTime * Mathf.Sin(num4) * num5, 0f, unitMovement.vz * movePredictTime - unitMovement.vz * num3 + Mathf.Cos(num4) * num5 * movePredictTime * movePredictTime - num3 * movePredictTime * Mathf.Cos(num4) * num5);
                colliderMovedRect[0] = colliderRect[0] + vector2 + ownerTrans.position;
                colliderMovedRect[1] = colliderRect[1] + vector2 + ownerTrans.position;
                colliderMovedRect[2] = colliderRect[2] + vector2 + ownerTrans.position;
                colliderMovedRect[3] = colliderRect[3] + vector2 + ownerTrans.position;
                RaycastHit hitInfo = default(RaycastHit);
                // A wall that affects units along the predicted displacement closes direction j.
                if (Physics.Raycast(ownerTrans.position, vector2, out hitInfo, vector2.magnitude, MasterGame.GetLayerMask("wall")))
                {
                    Wall component2 = hitInfo.collider.transform.GetComponent<Wall>();
                    if (component2 != null && component2.affUnit > 0)
                    {
                        array4[j] = 0;
                    }
                }
                foreach (UtilityProjectile item in list)
                {
                    int num6 = 0;
                    // The projectile's path is taken as the segment from 0.2 s ahead to
                    // projTrajTime beyond that.
                    Vector3 vector3 = item.transform.position + new Vector3(item.vx * 0.2f, 0f, item.vz * 0.2f);
                    Vector3 vector4 = vector3 + new Vector3(item.vx * projTrajTime, 0f, item.vz * projTrajTime);
                    // Quick rejection: if both ends of the segment lie past the same side of the
                    // collider bounds, shifted by the displacement, it cannot reach the unit.
                    if (vector3.x < ownerCapCol.bounds.min.x + vector2.x && vector4.x < ownerCapCol.bounds.min.x + vector2.x)
                    {
                        continue;
                    }
                    if (vector3.z < ownerCapCol.bounds.min.z + vector2.z && vector4.z < ownerCapCol.bounds.min.z + vector2.z)
                    {
                        continue;
                    }
                    if (vector3.x > ownerCapCol.bounds.max.x + vector2.x && vector4.x > ownerCapCol.bounds.max.x + vector2.x)
                    {
                        continue;
                    }
                    if (vector3.z > ownerCapCol.bounds.max.z + vector2.z && vector4.z > ownerCapCol.bounds.max.z + vector2.z)
                    {
                        continue;
                    }
                    // A hit is counted when the segment crosses any rectangle edge or ends inside
                    // the rectangle, which is checked as the two triangles 0-1-2 and 0-3-2.
                    if (LineIntersectsLine(vector3, vector4, colliderMovedRect[0], colliderMovedRect[1]) || LineIntersectsLine(vector3, vector4, colliderMovedRect[1], colliderMovedRect[2]) || LineIntersectsLine(vector3, vector4, colliderMovedRect[2], colliderMovedRect[3]) || LineIntersectsLine(vector3, vector4, colliderMovedRect[3], colliderMovedRect[0]))
                    {
                        num6 = 1;
                    }
                    if (num6 < 1 && (PointInTriangle(vector4, colliderMovedRect[0], colliderMovedRect[1], colliderMovedRect[2]) || PointInTriangle(vector4, colliderMovedRect[0], colliderMovedRect[3], colliderMovedRect[2])))
                    {
                        num6 = 1;
                    }
                    if (num6 <= 0)
                    {
                        continue;
                    }
                    // Damage adds up per direction, including area damage from the projectile's
                    // UtilAreaAffect children.
                    array3[j] += item.GetApplicableDamage();
                    UtilAreaAffect[] componentsInChildren = item.gameObject.GetComponentsInChildren<UtilAreaAffect>();
                    foreach (UtilAreaAffect utilAreaAffect in componentsInChildren)
                    {
                        array3[j] += utilAreaAffect.aeDamage;
                    }
                }
            }
            // Direction 1 is taken at once when it carries no predicted damage and is open.
            if (array3[1] == 0f && array4[1] == 1)
            {
                StartDodge(1);
                return list.Count;
            }
            // Each direction pushes away from itself in proportion to its damage, so the sum
            // points away from where the danger lies.
            for (int l = 1; l < 9; l++)
            {
                vector += -unitMovement.GetMoveDirectionVector(l) * array3[l];
            }
            // Signed angle from the unit's facing, negative when the push lies to the other side,
            // mapped to a direction index.
            float num7 = Vector3.Angle(ownerTrans.forward, vector.normalized);
            if (Vector3.Cross(ownerTrans.forward, vector.normalized).y < 0f)
            {
                num7 = 0f - num7;
            }
            int angleMoveDirection = UnitMovement.GetAngleMoveDirection(num7);
            if (array4[angleMoveDirection] == 1)
            {
                StartDodge(angleMoveDirection);
                return list.Count;
            }
            // Next tries the neighbouring indices with wraparound: for index 8 the order is 8, 1,
            // 7, and for index 1 it is 1, 2, 8.
            angleMoveDirection++;
            if (angleMoveDirection > 8)
            {
                angleMoveDirection = 1;
            }
            if (array4[angleMoveDirection] == 1)
            {
                StartDodge(angleMoveDirection);
                return list.Count;
            }
            angleMoveDirection -= 2;
            if (angleMoveDirection == 0)
            {
                angleMoveDirection = 8;
            }
            if (angleMoveDirection < 0)
            {
                angleMoveDirection = 7;
            }
            if (array4[angleMoveDirection] == 1)
            {
                StartDodge(angleMoveDirection);
                return list.Count;
            }
            int inc_dir = -1;
            float num9 = 55555f;
            // Last resort: the open direction with the least summed damage below the starting
            // value; -1 is returned if none qualifies.
            for (int num10 = 0; num10 < 9; num10++)
            {
                if (array3[num10] < num9 && array4[num10] == 1)
                {
                    num9 = array3[num10];
                    inc_dir = num10;
                }
            }
            if (inc_dir > -1)
            {
                StartDodge(inc_dir);
                return list.Count;
            }
            return -1;
        }
        dodging = 0;
        return 0;
    }

    /// <summary>
    /// Update then holds this direction for dodgeMoveDur game seconds.
    /// </summary>
    public void StartDodge(int inc_dir)
    {
        dodgeDir = inc_dir;
        dodgeTime = MasterTime.gameTime;
        dodging = 1;
    }

    /// <summary>
    /// Segment test on the XZ plane: the two ratios are where each segment meets the other's line,
    /// and both must fall in 0..1, ends included. Parallel or collinear segments give a zero
    /// denominator and count as not crossing.
    /// </summary>
    public static bool LineIntersectsLine(Vector3 l1p1, Vector3 l1p2, Vector3 l2p1, Vector3 l2p2)
    {
        float num = (l1p1.z - l2p1.z) * (l2p2.x - l2p1.x) - (l1p1.x - l2p1.x) * (l2p2.z - l2p1.z);
        float num2 = (l1p2.x - l1p1.x) * (l2p2.z - l2p1.z) - (l1p2.z - l1p1.z) * (l2p2.x - l2p1.x);
        if (num2 == 0f)
        {
            return false;
        }
        float num3 = num / num2;
        num = (l1p1.z - l2p1.z) * (l1p2.x - l1p1.x) - (l1p1.x - l2p1.x) * (l1p2.z - l1p1.z);
        float num4 = num / num2;
        if (num3 < 0f || num3 > 1f || num4 < 0f || num4 > 1f)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Twice the signed area of the triangle p1, p2, p3 on the XZ plane; its sign tells which side
    /// of the line p2-p3 the point p1 lies on.
    /// </summary>
    public static float mathsign(Vector3 p1, Vector3 p2, Vector3 p3)
    {
        return (p1.x - p3.x) * (p2.z - p3.z) - (p2.x - p3.x) * (p1.z - p3.z);
    }

    /// <summary>
    /// Inside when all three edge tests share a sign, so either winding of the triangle works.
    /// </summary>
    public static bool PointInTriangle(Vector3 pt, Vector3 v1, Vector3 v2, Vector3 v3)
    {
        bool flag = mathsign(pt, v1, v2) < 0f;
        bool flag2 = mathsign(pt, v2, v3) < 0f;
        bool flag3 = mathsign(pt, v3, v1) < 0f;
        return flag == flag2 && flag2 == flag3;
    }

    public void InputTowards(Vector3 incVec)
    {
        unitInput.InputToward(incVec);
    }

    /// <summary>
    /// Also called by UtilUnitSpawn so that a spawned unit's movers guard the unit that spawned
    /// them.
    /// </summary>
    public void SetDefendee(GameObject inc_ob)
    {
        defendee = inc_ob;
    }
}
