/*
 * Turns a unit's googly-eye pupils into ranged weapons that fire together as a special move. Start
 * copies the RangeWeapon from the loaded Leg_WizardStaff onto each pupil and swaps in this
 * projectile. DoMove launches the Attack coroutine only when none is running. Attack tints the
 * eyes, fires each one at the enemy torso, then restores the colour after 3 seconds before
 * allowing the next volley.
 */
using BepInEx;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class 火眼金睛 : Move
{
    public Transform[] eyes;

    public Landfall.TABS.Unit unit;

    public GameObject projectile;

    public Color targetColor;

    private Color originalColor;

    private void Start()
    {
        isattacking = false;
        unit = GetComponentInParent<Landfall.TABS.Unit>();
        eyes = new Transform[GetComponentInParent<Landfall.TABS.Unit>().data.head.GetComponentsInChildren<GooglyEye>().Length];
        int k = 0;
        foreach (GooglyEye ge in GetComponentInParent<Landfall.TABS.Unit>().data.head.GetComponentsInChildren<GooglyEye>())
        {
            eyes[k] = ge.pupil;
            k += 1;
        }
        foreach (Transform eye in eyes)
        {
            FhpSLib.OtherLibrary.AddCopiedComponent<RangeWeapon>(eye.gameObject, SLMALoader.SDic["weapons"]["Leg_WizardStaff"].GetComponentInChildren<RangeWeapon>());
            eye.gameObject.GetComponentInChildren<RangeWeapon>().ObjectToSpawn = projectile;
            eye.gameObject.GetComponentInChildren<RangeWeapon>().connectedData = GetComponentInParent<Landfall.TABS.Unit>().data;
            eye.gameObject.AddComponent<ShootPosition>();
            // Overwritten per eye, so the restored colour is that of the last eye's first
            // material.
            originalColor = eye.gameObject.GetComponentInChildren<Renderer>().materials[0].color;
        }
    }
    bool isattacking;

    public override void DoMove(Rigidbody enemyWeapon, Rigidbody enemyTorso, DataHandler targetData)
    {
        // The flag limits this to one volley per 3-second window, however often DoMove is called.
        if (!isattacking)
        {
            isattacking = true;
            StartCoroutine(Attack(enemyTorso));
        }
    }

    IEnumerator Attack(Rigidbody enemyTorso)
    {
        yield return new WaitUntil(() => eyes != null);
        // Opens only the first googly eye found under the head.
        GetComponentInParent<Landfall.TABS.Unit>().data.head.GetComponentInChildren<GooglyEye>().SetState(GooglyEye.EyeState.Open);
        foreach (Transform eye in eyes)
        {
            ChineseLibrary.颜色设置(eye.gameObject, targetColor);
            eye.gameObject.GetComponentInChildren<RangeWeapon>().Attack(eye.position, enemyTorso, (enemyTorso.position - eye.position).normalized);
        }
        yield return new WaitForSeconds(3);
        foreach (Transform eye in eyes)
            ChineseLibrary.颜色设置(eye.gameObject, originalColor);
        isattacking = false;
    }
}
