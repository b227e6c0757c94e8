/*
 * Drives a spinning, growing projectile that homes on enemy units and deals repeated area damage.
 * Start zeroes its scale, picks a target and attaches RemoveAfterSeconds set to 8. Each Update
 * spins the first child, searches again, moves toward the target's main rig and grows up to scale
 * 1.6. Both searches read the team from this object's TeamHolder.
 */
using BepInEx;
using Landfall.TABS;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SuperStick : MonoBehaviour
{
    public float rotationSpeed;
    public float growthSpeed = 30;

    private Vector3 initialScale;
    private GameObject nearestTarget;

    /// <summary>
    /// 1440 degrees per second is four turns of the child each second.
    /// </summary>
    public SuperStick()
    {
        growthSpeed = 30;
        rotationSpeed = 1440;
    }

    private void Start()
    {
        initialScale = Vector3.zero;
        transform.localScale = initialScale;
        transform.rotation = Quaternion.identity;

        FindNearestTarget();
        gameObject.AddComponent<RemoveAfterSeconds>().seconds = 8f;
    }
    /// <summary>
    /// Once this reaches zero, TakeAttack resets it to 0.2, so hits repeat every 0.2 s while a
    /// target exists.
    /// </summary>
    public float attackCountdown = 1.2f;
    private void Update()
    {
        // Rotate the stick
        transform.GetChild(0).Rotate(Vector3.forward * rotationSpeed * Time.deltaTime);

        // Move towards nearest target
        FindNearestTarget();
        if (nearestTarget != null)
        {
            attackCountdown -= Time.deltaTime;
            Vector3 directionToTarget = nearestTarget.GetComponent<Landfall.TABS.Unit>().data.mainRig.transform.position - transform.position;
            directionToTarget.Normalize();
            transform.position += directionToTarget * growthSpeed * Time.deltaTime;
            if (attackCountdown <= 0)
                StartCoroutine(TakeAttack());
        }

        // Continuously increase in scale
        if (transform.localScale.x < 1.6f)
        {
            // Grows 48 units per second (1.6 × 30); at 60 fps that is about 0.8 per frame, so the
            // 1.6 cap, clamped per axis by Vector3.Min, is reached in two frames.
            Vector3 newScale = transform.localScale + Vector3.one * 1.6f * growthSpeed * Time.deltaTime;
            transform.localScale = Vector3.Min(newScale, Vector3.one * 1.6f);
        }
    }
    /// <summary>
    /// Picks the closest living unit of another team by distance to its main rig; with no
    /// candidate, the previous nearestTarget is kept.
    /// </summary>
    private void FindNearestTarget()
    {
        // Get all potential targets
        Unit[] potentialTargets = FindObjectsOfType<Unit>();

        // Find the nearest target
        float nearestDistance = Mathf.Infinity;
        foreach (Unit potentialTarget in potentialTargets)
        {
            if (potentialTarget != null)
            {
                if (potentialTarget.Team != GetComponent<TeamHolder>().team)
                {
                    if (!potentialTarget.data.Dead)
                    {
                        float distance = Vector3.Distance(transform.position, potentialTarget.data.mainRig.transform.position);
                        if (distance < nearestDistance)
                        {
                            nearestDistance = distance;
                            nearestTarget = potentialTarget.gameObject;
                        }
                    }
                }
            }
        }
        if(nearestTarget != null)
            Debug.Log("Nearest target: " + nearestTarget.name);
    }
    /// <summary>
    /// Completes inside StartCoroutine, so the countdown resets in the same frame. Each enemy
    /// within 2.1 units takes 100 damage and an impulse of 200 opposite the target rig's forward.
    /// </summary>
    public IEnumerator TakeAttack()
    {
        foreach (Unit enemy in FindObjectsOfType<Unit>())
        {
            if (enemy != null)
            {
                if (enemy.Team != GetComponent<TeamHolder>().team)
                {
                    if (!enemy.dead)
                    {
                        if (Vector3.Distance(transform.position, enemy.data.mainRig.transform.position) < 2.1f)
                        {
                            enemy.data.healthHandler.TakeDamage(100f, (transform.position - nearestTarget.GetComponent<Landfall.TABS.Unit>().data.mainRig.position).normalized * 5.0f, GetComponent<TeamHolder>().spawner.GetComponentInChildren<Unit>(), DamageType.Default);
                            enemy.data.mainRig.AddForce(nearestTarget.GetComponent<Landfall.TABS.Unit>().data.mainRig.transform.forward * -1f * 200, ForceMode.Impulse);
                        }
                    }
                }
            }
        }
        attackCountdown = 0.2f;
        yield break;
    }
}
