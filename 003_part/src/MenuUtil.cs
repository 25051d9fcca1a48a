/*
 * Builds a read-only stats panel for one utility object by reading its components and turning each
 * nonzero setting into a labelled text row of a new menu frame. Open first reads the base Utility
 * (title, icons, description, timings, ammo, energy), then any projectile, bounce, area, hull,
 * mass and thrust components, and then spawn, pickup and token components whose rows link to
 * further menus. Rows are either full rows appended with AddItemBottom or half-width pairs, where
 * a second item copies the first one's gridY and sits at gridX 0.5 to share its line. The static
 * topFrame always points at the most recently opened frame, including frames opened from links
 * inside another frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuUtil : MonoBehaviour
{
    /// <summary>
    /// Set by every call to Open, so after a link opens a nested utility menu it refers to that
    /// newer frame, not the one the link sat in.
    /// </summary>
    public static UIMenuFrame topFrame;

    /// <summary>
    /// Both Unity callbacks are empty; the component exists only so a MenuUtil is attached to each
    /// frame built by Open.
    /// </summary>
    void Start()
    {

    }
    void Update()
    {

    }

    /// <summary>
    /// Builds and returns a filled-in frame for inc_util_ob, or null when no object is given.
    /// inc_team uses -2 to mean "not given": it is then taken from the Utility's team ID when that
    /// ID is positive, and otherwise stays -2. Every row is built in a single pass, so the panel
    /// shows the component values as they were at the moment of the call.
    /// </summary>
    public static UIMenuFrame Open(GameObject inc_util_ob = null, int inc_team = -2)
    {
        if (inc_util_ob == null)
        {
            return null;
        }

        // A new frame is created on every call and stored in topFrame before any rows exist, so
        // the static reference already points at it while the rows are being added.
        UIMenuFrame newMenu = UIMenuFrame.CreateFrame("MenuUtil", 1);
        topFrame = newMenu;

        // When the frame's enable callback fires, a brand new frame is built for the same object
        // and this one is closed, so every stat row is rebuilt from current values. The delegate
        // captures the inc_team variable rather than its value, so it sees the team resolved a few
        // lines below (for example -2 replaced by team 3).
        newMenu.callbackEnable = delegate (GameObject inc_ob) { Open(inc_util_ob, inc_team); newMenu.Close(); };
        // Widens and shortens the default frame grid relative to the values CreateFrame set.
        newMenu.gridWidth += 56f;
        newMenu.gridHeight -= 10f;
        newMenu.gameObject.AddComponent<MenuUtil>();


        GameObject ob = inc_util_ob;
        // numClones counts the object itself plus one for each UtilCloner component, e.g. two
        // cloners give 3. Damage, energy and spawn rows later append " x3" when this is above 1.
        UtilCloner[] cloners = ob.GetComponents<UtilCloner>();
        int numClones = 1 + cloners.Length;
        // util can be null; the whole first block is skipped then, but later sections still read
        // its fields.
        Utility util = ob.GetComponent<Utility>();

        //colors
        string col_gray = "<color=#ddddddcc>";


        string col_green = "<color=#bbffbbcc>";
        string col_orange = "<color=#ff9955cc>";
        string col_magenta = "<color=#ffaacccc>";
        string col_blue = "<color=#7777ffcc>";

        if (util != null)
        {
            // Only the -2 "not given" value is replaced; an explicit team passed by the caller,
            // including 0 or -1, is kept as is.
            if (inc_team == -2)
            {
                if (util.GetTeamID() > 0)
                {
                    inc_team = util.GetTeamID();
                }
            }

            // Header row showing the utility's title. Its height is at least 2 grid units and
            // grows to the rounded-up text height, e.g. textHeight 2.3 gives gridHeight 3.
            UIMenuItem titleButt = newMenu.CreateMenuItem(MenuItemType.Action);
            titleButt.SetSelected(-2);
            titleButt.createBg = 0;
            titleButt.SetText(util.GetTitle());

            titleButt.gridHeight = 2f;
            if (titleButt.textHeight > 2f)
            {
                titleButt.gridHeight = Mathf.Ceil(titleButt.textHeight);
            }

            newMenu.AddItemBottom(titleButt);


            // GetIcon is called twice so that two separate objects can be placed on both sides of
            // the title.
            GameObject icon_b = util.GetIcon();
            GameObject icon_r = util.GetIcon();

            if (icon_b != null)
            {
                titleButt.AddContent(icon_b);
                // Each icon is parented to the title row, offset 16 units left or right of its
                // centre and pulled forward on z, turned -90 degrees about X and scaled by 6.
                icon_b.transform.localPosition = new Vector3(-16f, 0f, -2.6f) + titleButt.GetLocalCenter();
                icon_b.transform.localRotation = Trans.QuatEul(-90f, 0f, 0f);
                icon_b.transform.localScale = Vector3.one * 6f;

                // The icon is tinted with the local player's team (MasterPlayers.myTeam), not
                // inc_team. DontRequireReceiver lets icons without an OnTeamSet handler ignore the
                // message without an error.
                icon_b.SendMessage("OnTeamSet", MasterPlayers.myTeam, SendMessageOptions.DontRequireReceiver);

                titleButt.AddContent(icon_r);
                icon_r.transform.localPosition = new Vector3(16f, 0f, -2.6f) + titleButt.GetLocalCenter();
                icon_r.transform.localRotation = Trans.QuatEul(-90f, 0f, 0f);
                icon_r.transform.localScale = Vector3.one * 6f;
                
                icon_r.SendMessage("OnTeamSet", MasterPlayers.myTeam, SendMessageOptions.DontRequireReceiver);
            }

            // The description row gets taller with text length: up to 30 characters it keeps the
            // default height, 31 to 60 characters give 1.6, and more than 60 give 2.4.
            if (util.GetDescription().Length > 0)
            {
                UIMenuItem descButt = newMenu.CreateMenuItem(MenuItemType.Action);
                descButt.SetSelected(-2);
                descButt.createBg = 0;

                if(util.GetDescription().Length > 30)
                {
                    descButt.gridHeight = 1.6f;

                    if (util.GetDescription().Length > 60)
                    {
                        descButt.gridHeight = 2.4f;
                    }
                }

                newMenu.AddItemBottom(descButt);
                descButt.SetTextAnchor(TextAnchor.MiddleLeft);
                descButt.SetText(util.GetDescription());
            }


            // Cooldown (left half) and reload (right half) share one row. The row appears when
            // cooldown is zero or more, or when reload is positive; a cooldown of -1 with no
            // reload hides it.
            if (util.GetCooldownDuration() >= 0f || util.GetReloadDuration() > 0f)
            {
                UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
                butt.SetSelected(-2);
                butt.createBg = 0;
                butt.gridWidth = 0.5f;

                newMenu.AddItemBottom(butt);
                butt.SetTextAnchor(TextAnchor.MiddleLeft);

                // A cooldown above 0 prints with up to two decimals, e.g. 1.333 gives "Cooldown:
                // 1.33 sec". Exactly 0 prints "none", and exactly -1 clears the left cell.
                string cdLine = col_gray+"Cooldown: </color>";
                if (util.GetCooldownDuration() > 0f)
                {
                    cdLine += string.Format("{0:0.##}", util.GetCooldownDuration()) + " sec";
                }
                if (util.GetCooldownDuration() == -1f)
                {
                    cdLine = string.Empty;
                }
                if (util.GetCooldownDuration() == 0f)
                {
                    cdLine += "none";
                }


                butt.SetText(cdLine);

                // Right half of the same row: gridX 0.5 together with the copied gridY puts it
                // beside the cooldown cell, and AddItem (not AddItemBottom) keeps it on that row.
                UIMenuItem butt2 = newMenu.CreateMenuItem(MenuItemType.Action);
                butt2.SetSelected(-2);
                butt2.createBg = 0;
                butt2.gridWidth = 0.5f;
                butt2.gridX = 0.5f;
                butt2.gridY = butt.gridY;
                newMenu.AddItem(butt2);
                butt2.SetTextAnchor(TextAnchor.MiddleLeft);
                
                // Reload prints with at most one decimal, e.g. 2.04 gives "Reload: 2 sec". A
                // reload of 0 or -1 leaves the right cell blank.
                string reloadLine = col_gray + "Reload: </color>" + string.Format("{0:0.#}", util.GetReloadDuration()) + " sec";
                if (util.GetReloadDuration() == -1f)
                {
                    reloadLine = string.Empty;
                }
                if (util.GetReloadDuration() == 0f)
                {
                    reloadLine = string.Empty;
                }
                butt2.SetText(reloadLine);
            }


            // Shown for any nonzero trigger delay, formatted with up to two decimals.
            if(util.triggerDelay != 0)
            {
                UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
                butt.SetSelected(-2);
                butt.createBg = 0;
                newMenu.AddItemBottom(butt);
                butt.SetTextAnchor(TextAnchor.MiddleLeft);

                string holdDelayNum = string.Format("{0:0.##}", util.triggerDelay);
                butt.SetText(col_gray + "Trigger Hold: </color>" + holdDelayNum + " sec");
            }

            // The -1.1 threshold lets -1 through, so lifetimes of -1 and above get a row. -1 reads
            // "No limit", 0 reads "Instant", and anything below -1.1 hides the row.
            if(util.lifetime > -1.1f)
            {
                UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
                butt.SetSelected(-2);
                butt.createBg = 0;
                butt.gridWidth = 0.5f;
                newMenu.AddItemBottom(butt);
                butt.SetTextAnchor(TextAnchor.MiddleLeft);

                string lifeNum = string.Format("{0:0.#}", util.lifetime + " sec");
                if (util.lifetime == -1)
                {
                    lifeNum = "No limit";
                }
                if (util.lifetime == 0)
                {
                    lifeNum = "Instant";
                }

                butt.SetText(col_gray + "Lifetime: </color>" + lifeNum);
            }

            // The label depends on reload: with a positive reload the count reads as "Ammo",
            // otherwise as "Max qty". A maxQty of -1 is shown as ">9000" instead of the number.
            if(util.maxQty != 0)
            {
                UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
                butt.SetSelected(-2);
                butt.createBg = 0;
                butt.gridWidth = 0.5f;
                newMenu.AddItemBottom(butt);
                butt.SetTextAnchor(TextAnchor.MiddleLeft);

                string maxText = col_gray + "Ammo: </color>" + util.maxQty.ToString();
                if (util.GetReloadDuration() <= 0f)
                {
                    maxText = col_gray + "Max qty: </color>" + util.maxQty.ToString();
                }
                if (util.maxQty == -1)
                {
                    maxText = col_gray + "Max qty: </color>>9000";
                }
                if (util.maxQty == 0)
                {
                    maxText = string.Empty;
                }
                butt.SetText(maxText);
            }


            // Energy Req is printed whenever either energy value is nonzero, even when it is 0
            // itself. The right-hand Energy Cost cell is added only for a nonzero drain.
            if(util.energyRequired != 0f || util.energyDrain != 0f)
            {
                UIMenuItem eButt1 = newMenu.CreateMenuItem(MenuItemType.Action);
                eButt1.SetSelected(-2);
                eButt1.createBg = 0;
                eButt1.gridWidth = 0.5f;
                newMenu.AddItemBottom(eButt1);
                eButt1.SetTextAnchor(TextAnchor.MiddleLeft);
                eButt1.SetText(col_gray + "Energy Req: </color>" + string.Format("{0:0.#}", util.energyRequired));

                if (util.energyDrain != 0f)
                {

                    UIMenuItem eButt2 = newMenu.CreateMenuItem(MenuItemType.Action);
                    eButt2.SetSelected(-2);
                    eButt2.createBg = 0;
                    eButt2.gridWidth = 0.5f;
                    eButt2.gridX = 0.5f;
                    eButt2.gridY = eButt1.gridY;
                    newMenu.AddItem(eButt2);
                    eButt2.SetTextAnchor(TextAnchor.MiddleLeft);
                    eButt2.SetText(col_gray+"Energy Cost: </color>" + string.Format("{0:0.#}", util.energyDrain));

                }
            }
        }
        //<<UTIL




        //SPECIAL <<
        UtilityProjectile projUtil = ob.GetComponent<UtilityProjectile>();
        // Projectile rows are skipped for utilities whose lifetime is exactly 0, the case the
        // lifetime row labels "Instant".
        if (projUtil != null && (util.lifetime != 0f))
        {
            // Positive damage prints as orange "Damage", negative as green "Repair" with the sign
            // removed. For example -12 gives "Repair: 12", and with two cloners it reads "Repair:
            // 12 x3".
            if (projUtil.projDamage != 0f)
            {
                UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
                butt.SetSelected(-2);
                butt.createBg = 0;
                butt.gridWidth = 0.5f;
                newMenu.AddItemBottom(butt);
                butt.SetTextAnchor(TextAnchor.MiddleLeft);

                string charge = col_orange+"Damage: </color>" + string.Format("{0:0.#}", projUtil.projDamage);
                if(projUtil.projDamage < 0f)
                {
                    charge = "<color=#bbffbbcc>Repair: </color>" + string.Format("{0:0.#}", (projUtil.projDamage * -1f));
                }

                if(numClones > 1)
                {
                    charge = charge + " x"+numClones.ToString();
                }

                butt.SetText(charge);

                // The vampiric fraction is shown as a whole percent: 0.25 gives "Vampiric: 25%",
                // and -0.25 gives an uncoloured "Self Damage: 25%".
                if (projUtil.projDamageVamp != 0f)
                {
                    UIMenuItem butt2 = newMenu.CreateMenuItem(MenuItemType.Action);
                    butt2.SetSelected(-2);
                    butt2.createBg = 0;
                    butt2.gridWidth = 0.5f;
                    butt2.gridX = 0.5f;
                    butt2.gridY = butt.gridY;
                    newMenu.AddItem(butt2);
                    butt2.SetTextAnchor(TextAnchor.MiddleLeft);

                    string chargeV = col_magenta + "Vampiric: </color>" + string.Format("{0:0}", projUtil.projDamageVamp*100f) + "%";
                    if (projUtil.projDamageVamp < 0f)
                    {
                        chargeV = "Self Damage: " + string.Format("{0:0}", (projUtil.projDamageVamp * -100f)) + "%";
                    }

                    butt2.SetText(chargeV);
                }
            }

            // The sign of projEner chooses the wording: positive values read "Energy Charge",
            // negative ones "Energy Drain" with the sign removed. A nonzero energy return adds a
            // right-hand "Energy Steal" cell on the same row.
            if (projUtil.projEner != 0f)
            {
                UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
                butt.SetSelected(-2);
                butt.createBg = 0;
                butt.gridWidth = 0.5f;
                newMenu.AddItemBottom(butt);
                butt.SetTextAnchor(TextAnchor.MiddleLeft);

                if(projUtil.projEner > 0f)
                {
                    butt.SetText(col_gray+"Energy Charge: </color>" + string.Format("{0:0.#}", projUtil.projEner));
                }
                else
                {
                    butt.SetText(col_gray + "Energy Drain: </color>" + string.Format("{0:0.#}", -projUtil.projEner));
                }

                if (projUtil.projEnerReturn != 0f)
                {
                    UIMenuItem butt2 = newMenu.CreateMenuItem(MenuItemType.Action);
                    butt2.SetSelected(-2);
                    butt2.createBg = 0;
                    butt2.gridWidth = 0.5f;
                    butt2.gridX = 0.5f;
                    butt2.gridY = butt.gridY;
                    newMenu.AddItem(butt2);
                    butt2.SetTextAnchor(TextAnchor.MiddleLeft);

                    string chargeV = col_blue + "Energy Steal: </color>" + string.Format("{0:0.#}", projUtil.projEnerReturn);

                    butt2.SetText(chargeV);
                }

            }

            {
                UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
                butt.SetSelected(-2);
                butt.createBg = 0;
                butt.gridWidth = 0.5f;
                newMenu.AddItemBottom(butt);
                butt.SetTextAnchor(TextAnchor.MiddleLeft);
                butt.SetText(col_gray + "Speed: </color>" + string.Format("{0:0.#}", projUtil.projSpeed));

                if (projUtil.projFriction != 0f)
                {

                    UIMenuItem butt2 = newMenu.CreateMenuItem(MenuItemType.Action);
                    butt2.SetSelected(-2);
                    butt2.createBg = 0;
                    butt2.gridWidth = 0.5f;
                    butt2.gridX = 0.5f;
                    butt2.gridY = butt.gridY;
                    newMenu.AddItem(butt2);
                    butt2.SetTextAnchor(TextAnchor.MiddleLeft);
                    butt2.SetText(col_gray + "Friction: </color>" + string.Format("{0:0.##}", projUtil.projFriction));

                }

                // Acceleration gets its own row below speed. The acceleration period appears
                // beside it only when accelLimit is nonzero, and only when acceleration itself is
                // nonzero.
                if (projUtil.projAccel != 0f)
                {
                    UIMenuItem butt3 = newMenu.CreateMenuItem(MenuItemType.Action);
                    butt3.SetSelected(-2);
                    butt3.createBg = 0;
                    butt3.gridWidth = 0.5f;
                    newMenu.AddItemBottom(butt3);
                    butt3.SetTextAnchor(TextAnchor.MiddleLeft);
                    butt3.SetText(col_gray + "Accel: </color>" + string.Format("{0:0.##}", projUtil.projAccel) + " /sec");
                    if (projUtil.accelLimit  != 0f)
                    {
                        UIMenuItem butt4 = newMenu.CreateMenuItem(MenuItemType.Action);
                        butt4.SetSelected(-2);
                        butt4.createBg = 0;
                        butt4.gridWidth = 0.5f;
                        butt4.gridX = 0.5f;
                        butt4.gridY = butt3.gridY;
                        newMenu.AddItem(butt4);
                        butt4.SetTextAnchor(TextAnchor.MiddleLeft);
                        butt4.SetText(col_gray + "Accel Period: </color>" + string.Format("{0:0.#}", projUtil.accelLimit) + " sec");
                    }
                }
            }

            if (projUtil.projVelocityInheritance != 0)
            {
                UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
                butt.SetSelected(-2);
                butt.createBg = 0;
                newMenu.AddItemBottom(butt);
                butt.SetTextAnchor(TextAnchor.MiddleLeft);
                butt.SetText(col_gray + "Velocity Inherit: </color>" + string.Format("{0:0.##}", projUtil.projVelocityInheritance));
            }

            // These two rows hide their background by setting the first bgColors entry to fully
            // transparent instead of setting createBg to 0. If only knock-back is nonzero, the
            // left cell is still added but left without text.
            if (projUtil.projKickBack != 0f || projUtil.projKnockBack != 0f)
            {
                UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
                butt.SetSelected(-2);
                butt.bgColors[0] = new Color(0f, 0f, 0f, 0f);
                butt.gridWidth = 0.5f;
                newMenu.AddItemBottom(butt);
                butt.SetTextAnchor(TextAnchor.MiddleLeft);
                if (projUtil.projKickBack != 0f)
                {
                    butt.SetTooltip("Recoil force that pushes the firing vessel back. (per projectile)");
                    // Forces are shown multiplied by 10 with a "kJ" unit, e.g. projKickBack 1.5
                    // gives "Kick-back: 15 kJ".
                    butt.SetText(col_gray + "Kick-back: </color>" + string.Format("{0:0.#}", projUtil.projKickBack * 10f) + " kJ");

                }

                if (projUtil.projKnockBack != 0f)
                {
                    UIMenuItem butt2 = newMenu.CreateMenuItem(MenuItemType.Action);
                    butt2.SetSelected(-2);
                    butt2.bgColors[0] = new Color(0f, 0f, 0f, 0f);
                    butt2.gridWidth = 0.5f;
                    butt2.gridX = 0.5f;
                    butt2.gridY = butt.gridY;
                    newMenu.AddItem(butt2);
                    butt2.SetTextAnchor(TextAnchor.MiddleLeft);
                    butt2.SetTooltip("Impact force that pushes the struck vessel. (per projectile)");
                    butt2.SetText(col_gray + "Knock-back: </color>" + string.Format("{0:0.#}", projUtil.projKnockBack * 10f) + " kJ");

                }
            }
        }


        // GetComponentInChildren also looks through child objects, unlike the GetComponent lookups
        // used elsewhere. A disabled bounce component adds no row.
        UtilProjBounce bounce = ob.GetComponentInChildren<UtilProjBounce>();
        if (bounce !=null)
        {
            if (bounce.enabled == true)
            {
                UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
                butt.SetSelected(-2);
                butt.createBg = 0;
                butt.gridWidth = 0.5f;
                newMenu.AddItemBottom(butt);
                butt.SetTextAnchor(TextAnchor.MiddleLeft);

                // A positive bouncesMax shows the limit; 0 or less shows just "Bounces".
                if (bounce.bouncesMax > 0)
                {
                    butt.SetText(col_gray + "Max Bounces: </color>" + (bounce.bouncesMax));
                }
                else
                {
                    butt.SetText("Bounces");
                }
            }
        }
        //<<SPECIAL


        //AREA <<
        UtilAreaAffect[] areaUtils = ob.GetComponents<UtilAreaAffect>();
        // Every UtilAreaAffect component adds its own set of rows in component order, so an object
        // with two area effects lists two radius and damage groups.
        foreach (UtilAreaAffect areaUtil in areaUtils)
        {
            if (areaUtil.GetRadius() > 0f)
            {
                UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
                butt.SetSelected(-2);
                butt.gridWidth = 1f;
                newMenu.AddItemBottom(butt);
                butt.SetTextAnchor(TextAnchor.MiddleLeft);

                // This full-width radius row keeps the default background, since createBg is not
                // set to 0 here.
                string name = "Area Affect "+col_gray + "Radius: </color>" + string.Format("{0:0.#}", areaUtil.GetRadius());

                butt.SetText(name);
            }

            if (areaUtil.aeDamage != 0f)
            {
                UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
                butt.SetSelected(-2);
                butt.createBg = 0;
                butt.gridWidth = 1f;
                newMenu.AddItemBottom(butt);
                butt.SetTextAnchor(TextAnchor.MiddleLeft);

                // The suffixes are added in a fixed order: per-second, then the clone count, then
                // the "Max" prefix. For example aeDamage 40 with affectCollision 2, two cloners
                // and useProxDamage 1 gives "Max Area Damage: 40 /sec x3".
                string charge = col_orange + "Area Damage: </color>" + string.Format("{0:0.#}", areaUtil.aeDamage);
                if (areaUtil.aeDamage < 0f)
                {
                    charge = col_green + "Repair: </color>" + string.Format("{0:0.#}", (areaUtil.aeDamage * -1f));
                }

                // affectCollision 2 is the only mode treated as a per-second effect; damage,
                // energy and propulsion rows all add " /sec" for it.
                if (areaUtil.affectCollision == 2)
                {
                    charge += " /sec";
                }

                if(numClones > 1)
                {
                    charge = charge + " x" + numClones.ToString();
                }

                if (areaUtil.useProxDamage > 0)
                {
                    charge = col_gray + "Max </color>" + charge;
                }

                butt.SetText(charge);

                if (areaUtil.damageVampiric != 0f)
                {
                    UIMenuItem butt2 = newMenu.CreateMenuItem(MenuItemType.Action);
                    butt2.SetSelected(-2);
                    butt2.createBg = 0;
                    butt2.gridWidth = 0.5f;
                    butt2.gridX = 0.5f;
                    butt2.gridY = butt.gridY;
                    newMenu.AddItem(butt2);
                    butt2.SetTextAnchor(TextAnchor.MiddleLeft);

                    // Unlike the projectile version, a negative area vampiric value keeps the
                    // "Vampiric" label and prints a negative percent.
                    string chargeV = col_magenta + "Vampiric: </color>" + string.Format("{0:0}", areaUtil.damageVampiric * 100f) + "%";

                    butt2.SetText(chargeV);
                }
            }

            if (areaUtil.aeEnergy != 0f)
            {
                UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
                butt.SetSelected(-2);
                butt.createBg = 0;
                butt.gridWidth = 0.5f;
                // The row's gridY is set from the frame's current maximum Y before AddItemBottom
                // places it.
                butt.gridY = newMenu.GetMaxY();
                newMenu.AddItemBottom(butt);
                butt.SetTextAnchor(TextAnchor.MiddleLeft);

                // Positive values always show one decimal through "0.0" (5 gives "5.0"), while the
                // negative branch uses "0.#" and drops a trailing zero (-5 gives "Energy Drain:
                // 5").
                string charge = col_blue+"Energy Charge: </color>" + (areaUtil.aeEnergy).ToString("0.0");
                if (areaUtil.aeEnergy < 0f)
                {
                    charge = col_blue + "Energy Drain: </color>" + string.Format("{0:0.#}", (areaUtil.aeEnergy * -1f));
                }

                if (areaUtil.affectCollision == 2)
                {
                    charge += " /sec";
                }

                if (numClones > 1)
                {
                    charge = charge + " x" + numClones.ToString();
                }

                butt.SetText(charge);


                if (areaUtil.energyVampiric != 0f)
                {
                    UIMenuItem butt2 = newMenu.CreateMenuItem(MenuItemType.Action);
                    butt2.SetSelected(-2);
                    butt2.createBg = 0;
                    butt2.gridWidth = 0.5f;
                    butt2.gridX = 0.5f;
                    butt2.gridY = butt.gridY;
                    newMenu.AddItem(butt2);
                    butt2.SetTextAnchor(TextAnchor.MiddleLeft);

                    string chargeV = col_blue+"Energy Steal: </color>" + string.Format("{0:0}", areaUtil.energyVampiric * 100f) + "%";

                    butt2.SetText(chargeV);
                }
            }

            if (areaUtil.aePropulsion != 0f)
            {
                UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
                butt.SetSelected(-2);
                butt.createBg = 0;
                butt.gridWidth = 1f;
                butt.gridY = newMenu.GetMaxY();
                newMenu.AddItemBottom(butt);
                butt.SetTextAnchor(TextAnchor.MiddleLeft);

                // The printed number keeps its sign, while the label is built from three settings.
                // The sign picks outward or inward wording, affectCollision 0 picks
                // Blast/Implosion over Push/Pull, and propForceType 1 picks Force over Velocity.
                // For example -3 with affectCollision 1 and propForceType 0 gives "Pull Velocity:
                // -3".
                string pushName = string.Format("{0:0.#}", areaUtil.aePropulsion);
                string pushType = string.Empty;
                if(areaUtil.aePropulsion > 0f)
                {
                    if(areaUtil.affectCollision == 0)
                    {
                        pushType = "Blast ";
                    }
                    else
                    {
                        pushType = "Push ";
                    }

                    if(areaUtil.propForceType == 1)
                    {
                        pushType += "Force";
                    }
                    else
                    {
                        pushType += "Velocity";
                    }
                }
                else
                {
                    if (areaUtil.affectCollision == 0)
                    {
                        pushType = "Implosion ";
                    }
                    else
                    {
                        pushType = "Pull ";
                    }

                    if (areaUtil.propForceType == 1)
                    {
                        pushType += "Force";
                    }
                    else
                    {
                        pushType += "Velocity";
                    }
                }

                // The "Max" prefix here needs useProxPropulsion to be exactly 1, whereas the
                // damage row accepts any useProxDamage above 0.
                if(areaUtil.useProxPropulsion == 1)
                {
                    pushType = "Max "+pushType;
                }

                pushType = col_gray+pushType + ": </color>" + pushName;

                if (areaUtil.affectCollision == 2)
                {
                    pushType += " /sec";
                }

                butt.SetText(pushType);
            }
        }
        //<<AREA

        //MOD Util <<
        UtilHullMod[] hullMods = ob.GetComponents<UtilHullMod>();
        // Each hull modifier adds a Max Hull row when nonzero, followed by one row per resistance
        // entry. Positive values get a leading "+".
        foreach (UtilHullMod hullMod in hullMods)
        {

            if (hullMod.maxHullMod != 0f)
            {
                UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
                butt.SetSelected(-2);
                butt.createBg = 0;
                butt.gridWidth = 0.5f;
                newMenu.AddItemBottom(butt);
                butt.SetTextAnchor(TextAnchor.MiddleLeft);

                string charge = "" + string.Format("{0:0.#}", hullMod.maxHullMod + "");
                if (hullMod.maxHullMod > 0f)
                {
                    charge = "+" + charge;
                }

                butt.SetText(col_gray + "Max Hull: </color>" + charge);
            }

            // resists and resistsAdd are paired by index. Entries of resists past the end of
            // resistsAdd are skipped, so the shorter array limits how many rows appear.
            for (int i = 0; i < hullMod.resists.Length; i++)
            {
                if(hullMod.resistsAdd.Length <= i)
                {
                    continue;
                }
                UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
                butt.SetSelected(-2);
                butt.createBg = 0;
                butt.gridWidth = 0.5f;
                newMenu.AddItemBottom(butt);
                butt.SetTextAnchor(TextAnchor.MiddleLeft);

                string charge = "" + string.Format("{0:0.#}", (hullMod.resistsAdd[i]*100f) + "%");
                if (hullMod.resistsAdd[i] > 0f)
                {
                    charge = "+" + charge;
                }
                // The resistance name is put in front of the signed percentage on the same cell.
                charge = hullMod.resists[i]+" "+charge;
                butt.SetText(col_gray + "Resist: </color>" + charge);
            }
        }
        //<<HULL

        UtilMassMod[] massMods = ob.GetComponents<UtilMassMod>();
        // Every mass modifier adds a row, even a zero one. The value is multiplied by 1000 and
        // shown in kg with a "+" for positive values, so 0.5 becomes "+500 kg".
        foreach(UtilMassMod massMod in massMods)
        {
            UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
            butt.SetSelected(-2);
            butt.createBg = 0;
            butt.gridWidth = 0.5f;
            newMenu.AddItemBottom(butt);
            butt.SetTextAnchor(TextAnchor.MiddleLeft);

            string charge = "" + string.Format("{0:0.##}", massMod.massMod * 1000f + " kg");
            if (massMod.massMod > 0f)
            {
                charge = "+" + charge;
            }

            butt.SetText(col_gray + "Mass: </color>" + charge);
        }

        UtilThrust[] thrusts = ob.GetComponents<UtilThrust>();
        foreach (UtilThrust engine in thrusts)
        {
            // Thrust bonus is shown multiplied by 100 with an "N" unit. The thrust and friction
            // ratios show how far the multiplier is from 1 as a percentage, and each row is
            // skipped when its multiplier is exactly 1.
            if (engine.thrustBonus != 0)
            {
                UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
                butt.SetSelected(-2);
                butt.createBg = 0;
                newMenu.AddItemBottom(butt);
                butt.SetTextAnchor(TextAnchor.MiddleLeft);

                string charge = "" + string.Format("{0:0.##}", engine.thrustBonus  * 100f + " N");
                if (engine.thrustBonus > 0f)
                {
                    charge = "+" + charge;
                }

                butt.SetText(col_gray+"Thrust Power: </color>" + charge);
            }

            if (engine.thrustMult != 1f)
            {
                UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
                butt.SetSelected(-2);
                butt.createBg = 0;
                newMenu.AddItemBottom(butt);
                butt.SetTextAnchor(TextAnchor.MiddleLeft);

                string charge = "" + string.Format("{0:0.#}", (engine.thrustMult - 1f) * 100f + "%");
                if ((engine.thrustMult - 1f) > 0f)
                {
                    charge = "+" + charge;
                }

                butt.SetText(col_gray+"Thrust Ratio: </color>" + charge);
            }

            if (engine.frictionMult != 1f)
            {
                UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
                butt.SetSelected(-2);
                butt.createBg = 0;
                butt.gridWidth = 0.5f;
                newMenu.AddItemBottom(butt);
                butt.SetTextAnchor(TextAnchor.MiddleLeft);

                // For example frictionMult 0.8 gives a difference of -0.2, which prints as
                // "Friction Ratio: -20%".
                string charge = "" + string.Format("{0:0.#}", (engine.frictionMult - 1f) * 100f)+"%";
                if ((engine.frictionMult - 1f) > 0f)
                {
                    charge = "+" + charge;
                }

                butt.SetText(col_gray+"Friction Ratio: </color>" + charge);
            }
        }


        UtilAAUtilSpawn[] aaUtilSpawns = ob.GetComponents<UtilAAUtilSpawn>();

        // Holds the type IDs already listed, so several components spawning the same utility
        // produce a single row with a count.
        List<int> gotUtils = new List<int>();

        foreach (UtilAAUtilSpawn aaUtilSpawn in aaUtilSpawns)
        {
            Utility gotSpawnUtil = MasterUtils.GetUtilScript(aaUtilSpawn.GetTypeID());

            // Components whose type cannot be resolved, types already listed, and utilities marked
            // hidden are all skipped.
            if (gotSpawnUtil == null || gotUtils.Contains(gotSpawnUtil.GetTypeID()) || gotSpawnUtil.hidden >0)
            {
                continue;
            }

            gotUtils.Add(gotSpawnUtil.GetTypeID());


            // Counts every component of the same type, including the current one. For example
            // three components, two of type A and one of type B, give an "x2" row for A and a row
            // without a count for B.
            int totalAmmo = 0;
            foreach (UtilAAUtilSpawn aaUtilSpawn2 in aaUtilSpawns)
            {
                if (aaUtilSpawn.GetTypeID() == aaUtilSpawn2.GetTypeID())
                {
                    totalAmmo += 1;
                }
            }


            UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
            butt.SetSelected(-2);
            butt.createBg = 0;
            butt.gridWidth = 0.5f;
            newMenu.AddItemBottom(butt);
            butt.SetTextAnchor(TextAnchor.MiddleLeft);


            string spawnName = col_gray + "Affect: </color>";
            if (totalAmmo > 1)
            {
                spawnName = spawnName + "x" + totalAmmo.ToString();
            }
            if (numClones > 1)
            {
                spawnName = spawnName + " (x" + numClones + ")";
            }
            butt.SetText(spawnName);


            UIMenuItem butt2 = newMenu.CreateMenuItem(MenuItemType.Action);
            butt2.gridWidth = 0.5f;
            butt2.gridX = 0.5f;
            butt2.gridY = butt.gridY;
            butt2.SetTextAnchor(TextAnchor.MiddleLeft);

            // The right cell shows the spawned utility's title. Pressing it opens that utility's
            // own stats frame with team -2, so its team comes from its own Utility.
            butt2.SetText(gotSpawnUtil.GetTitle());

            butt2.callbackPress = delegate (object inc_str) { Open(gotSpawnUtil.gameObject, -2); };
        }

        UtilUtilSpawner[] utilSpawns = ob.GetComponents<UtilUtilSpawner>();

        List<int> gotUtils2 = new List<int>();

        foreach (UtilUtilSpawner utilSpawn in utilSpawns)
        {
            // The utility is looked up by label first and by numeric ID only when the label lookup
            // finds nothing.
            Utility gotSpawnUtil = MasterUtils.GetUtilScript(utilSpawn.utilLabel);

            if(gotSpawnUtil == null)
            {
                gotSpawnUtil = MasterUtils.GetUtilScript(utilSpawn.utilID);
            }


            // Duplicates are detected by the resolved utility's type ID. The count below compares
            // each spawner component's own GetTypeID instead.
            if (gotSpawnUtil == null || gotUtils2.Contains(gotSpawnUtil.GetTypeID()) || gotSpawnUtil.hidden > 0)
            {
                continue;
            }

            gotUtils2.Add(gotSpawnUtil.GetTypeID());

            int totalAmmo = 0;
            foreach (UtilUtilSpawner segRef2 in utilSpawns)
            {
                if (utilSpawn.GetTypeID() == segRef2.GetTypeID())
                {
                    totalAmmo += 1;
                }
            }


            UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
            butt.SetSelected(-2);
            butt.createBg = 0;
            butt.gridWidth = 0.5f;
            newMenu.AddItemBottom(butt);
            butt.SetTextAnchor(TextAnchor.MiddleLeft);


            string spawnName = col_gray + "Ejects: </color>";
            if (totalAmmo > 1)
            {
                spawnName = spawnName + "x" + totalAmmo.ToString();
            }
            if (numClones > 1)
            {
                spawnName = spawnName + " (x" + numClones + ")";
            }
            butt.SetText(spawnName);


            UIMenuItem butt2 = newMenu.CreateMenuItem(MenuItemType.Action);
            butt2.gridWidth = 0.5f;
            butt2.gridX = 0.5f;
            butt2.gridY = butt.gridY;
            butt2.SetTextAnchor(TextAnchor.MiddleLeft);
            butt2.SetText(gotSpawnUtil.GetTitle());

            butt2.callbackPress = delegate (object inc_str) { Open(gotSpawnUtil.gameObject, -2); };
        }


        UtilUnitSpawn[] unitSpawns = ob.GetComponents<UtilUnitSpawn>();

        // Unit classes are de-duplicated by their class name string rather than by a numeric ID.
        List<string> gotClasses = new List<string>();

        foreach (UtilUnitSpawn unitSpawn in unitSpawns)
        {
            UnitClass gotClass = MasterUnits.GetClass(unitSpawn.unitClass);

            if (gotClass == null || gotClasses.Contains(unitSpawn.unitClass))
            {
                continue;
            }

            gotClasses.Add(unitSpawn.unitClass);

            UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
            butt.SetSelected(-2);
            butt.createBg = 0;
            butt.gridWidth = 0.5f;
            newMenu.AddItemBottom(butt);
            butt.SetTextAnchor(TextAnchor.MiddleLeft);

            // totalAmmo counts the spawner components for this class and totalAmmo2 adds up their
            // maxSpawns. For example two spawners with maxSpawns 3 each give "Spawns: x2 (6 max)",
            // and a sum of 0 leaves out the "max" part.
            int totalAmmo = 0;
            int totalAmmo2 = 0;
            foreach (UtilUnitSpawn segRef2 in unitSpawns)
            {
                if (unitSpawn.unitClass == segRef2.unitClass)
                {
                    totalAmmo += 1;
                    totalAmmo2 += segRef2.maxSpawns;
                }
            }
            string spawnName = col_gray + "Spawns: </color>";
            if (totalAmmo > 1)
            {
                spawnName = spawnName + "x" + totalAmmo.ToString();
            }
            if (totalAmmo2 != 0)
            {
                spawnName = spawnName + col_gray+" (" + totalAmmo2.ToString() + " max)</color>";
            }
            butt.SetText(spawnName);


            UIMenuItem butt2 = newMenu.CreateMenuItem(MenuItemType.Action);
            butt2.gridWidth = 0.5f;
            butt2.gridX = 0.5f;
            butt2.gridY = butt.gridY;
            butt2.SetTextAnchor(TextAnchor.MiddleLeft);
            butt2.SetText(gotClass.GetTitle());

            // Pressing the class name opens the class menu for that class, again passing -2 as the
            // team.
            butt2.callbackPress = delegate (object inc_str) { MenuClass.OpenClass(gotClass, -2, null); };
        }

        // Pickups are not de-duplicated, so each UtilSlotPickup component adds its own row.
        UtilSlotPickup[] pickupUtils = ob.GetComponents<UtilSlotPickup>();
        foreach(UtilSlotPickup pickupUtil in pickupUtils)
        {
            Utility gotSpawnUtil = null;

            // A positive utilType is tried first; the type name is used only when that lookup
            // fails and the name is not empty. If both fail, the pickup is skipped.
            if(pickupUtil.utilType > 0)
            {
                gotSpawnUtil = MasterUtils.GetUtilScript(pickupUtil.utilType);
            }
            if(gotSpawnUtil == null)
            {
                if(pickupUtil.utilTypeName != string.Empty)
                {
                    gotSpawnUtil = MasterUtils.GetUtilScript(pickupUtil.utilTypeName);
                }
            }
            if(gotSpawnUtil == null)
            {
                continue;
            }

            UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
            butt.SetSelected(-2);
            butt.createBg = 0;
            butt.gridWidth = 0.5f;
            newMenu.AddItemBottom(butt);
            butt.SetTextAnchor(TextAnchor.MiddleLeft);

            int pickupQty = pickupUtil.qty;
            string spawnName = col_gray + "Pickup: </color>";
            // Only quantities above 1 are printed, so a single pickup shows just "Pickup:".
            if(pickupQty > 1)
            {
                spawnName = spawnName + "x" + pickupQty.ToString();
            }
            butt.SetText(spawnName);

            UIMenuItem butt2 = newMenu.CreateMenuItem(MenuItemType.Action);
            butt2.gridWidth = 0.5f;
            butt2.gridX = 0.5f;
            butt2.gridY = butt.gridY;
            butt2.SetTextAnchor(TextAnchor.MiddleLeft);
            butt2.SetText(gotSpawnUtil.GetTitle());
            // A pickup that yields the same utility, compared by label, gets no press callback, so
            // its title is not a link back to the frame already open.
            if (gotSpawnUtil.label != util.label)
            {
                butt2.callbackPress = delegate (object inc_str) { Open(gotSpawnUtil.gameObject, -2); };
            }
        }

        UtilToken utilToken = ob.GetComponent<UtilToken>();
        if(utilToken != null)
        {
            // The token key is the utility label with every "token_" removed; it is used for both
            // quantity lookups and for the purchase.
            string tokenID = util.label.Replace("token_", string.Empty);

            UIMenuItem tokenText1 = newMenu.CreateMenuItem(MenuItemType.Action);
            tokenText1.SetSelected(-2);
            tokenText1.createBg = 0;
            tokenText1.gridWidth = 0.5f;
            newMenu.AddItemBottom(tokenText1);
            tokenText1.SetTextAnchor(TextAnchor.MiddleLeft);
            // "c" and "t" select the current and the total collected quantities in MasterLogin's
            // token records; both are read once, when the frame is built.
            tokenText1.SetText(col_gray + "Current Qty:</color> " + MasterLogin.GetMyTokenQty(tokenID, "c"));

            UIMenuItem tokenText2 = newMenu.CreateMenuItem(MenuItemType.Action);
            tokenText2.SetSelected(-2);
            tokenText2.createBg = 0;
            tokenText2.gridWidth = 0.5f;
            tokenText2.gridY = newMenu.GetMaxY();
            tokenText2.gridX = 0.5f;
            newMenu.AddItem(tokenText2);
            tokenText2.SetTextAnchor(TextAnchor.MiddleLeft);
            tokenText2.SetText(col_gray + "Total Collected:</color> " + MasterLogin.GetMyTokenQty(tokenID, "t"));

            // The purchase button is shown only for this one token key and only while the player
            // is logged in via Steam. Pressing it sends a purchase request for the full token
            // label with quantity 1.
            if (tokenID == "alpha")
            {
                if (MasterLogin.IsLoggedInSteam())
                {
                        UIMenuItem butt = newMenu.CreateMenuItem(MenuItemType.Action);
                        butt.gridHeight = 1.5f;
                        butt.SetText("Purchase with Steam \n (600 for $6.65)");
                        butt.callbackPress = delegate (object inc_str) { MasterLogin.SteamPurchase("token_" + tokenID, 1); };
                        butt.AddToBottom();

                        
                        // Two copies of the shared steam icon are instantiated, so the
                        // dictionary's template is never parented to the button itself.
                        GameObject steamIcon1 = GameObject.Instantiate(MasterUI.icon_dict["steam"]);
                        GameObject steamIcon2 = GameObject.Instantiate(MasterUI.icon_dict["steam"]);

                        if (steamIcon1 != null)
                        {
                            butt.AddContent(steamIcon1);
                            // The icons flank the button 16 units either side of its centre,
                            // placed like the title icons but at scale 1 and a smaller z offset.
                            steamIcon1.transform.localPosition = new Vector3(-16f, 0f, -1.6f) + butt.GetLocalCenter();
                            steamIcon1.transform.localRotation = Trans.QuatEul(-90f, 0f, 0f);
                            steamIcon1.transform.localScale = Vector3.one * 1f;

                            butt.AddContent(steamIcon2);
                            steamIcon2.transform.localPosition = new Vector3(16f, 0f, -1.6f) + butt.GetLocalCenter();
                            steamIcon2.transform.localRotation = Trans.QuatEul(-90f, 0f, 0f);
                            steamIcon2.transform.localScale = Vector3.one * 1f;
                        }
                }
            }
        }
        //<<SLOT

        UIMenuItem backButt = newMenu.CreateMenuItem(MenuItemType.Action);
        backButt.SetSelected(1);
        backButt.gridHeight = 1.5f;
        backButt.SetText("Close Menu");
        backButt.callbackPress = delegate (object inc_str) { newMenu.Close(); };
        backButt.SetTextColor(new Color(0.62f, 0.62f, 0.62f, 1.0f));
        newMenu.AddItemBottom(backButt);

        // The caller receives the same frame that topFrame now points to.
        return newMenu;
    }


}
