using System.Collections;
using UnityEngine;

public class WeaponScaleChange : MonoBehaviour
{
    private Vector3 originalScale;

    private bool isScaling;

    private Coroutine scaleCoroutine;

    /// <summary>
    /// Scaling can start at most once every 4.5 s. lastSwingTime starts at -cooldown so the first
    /// swing can trigger at once.
    /// </summary>
    private float cooldownTime = 4.5f;

    private float lastSwingTime;

	private void Start()
	{
		originalScale = base.transform.localScale;
		lastSwingTime = -cooldownTime;
	}

    private void Update()
    {
        if (GetComponentInChildren<MeleeWeapon>().isSwinging && !isScaling && Time.time - lastSwingTime >= cooldownTime)
        {
            scaleCoroutine = StartCoroutine(ScaleWeapon());
            lastSwingTime = Time.time;
        }
    }

    /// <summary>
    /// Over 2 s the scale grows from its original size to 2.6 times it in the first second, then
    /// shrinks back in the next. For a (1,1,1) weapon it is about (1.8,1.8,1.8) halfway through
    /// growing.
    /// </summary>
    private IEnumerator ScaleWeapon()
    {
        isScaling = true;
        float num = 2f;
        float num2 = 2.6f;
        float num4;
        for (float num3 = 0f; num3 < num / 2f; num3 += Time.deltaTime)
        {
            num4 = num3 / (num / 2f);
            base.transform.localScale = Vector3.Lerp(originalScale, originalScale * num2, num4);
            yield return null;
        }
        for (float num3 = num / 2f; num3 < num; num3 += Time.deltaTime)
        {
            num4 = (num3 - num / 2f) / (num / 2f);
            base.transform.localScale = Vector3.Lerp(originalScale * num2, originalScale, num4);
            yield return null;
        }
        isScaling = false;
        yield break;
    }

    /// <summary>
    /// Stopping mid-way leaves the scale where it was and does not restore originalScale.
    /// </summary>
    public void CancelScale()
    {
        if (scaleCoroutine != null)
        {
            StopCoroutine(scaleCoroutine);
            isScaling = false;
        }
    }
}
