/*
 * Makes a weapon grow when its child MeleeWeapon starts swinging. The object's local scale rises
 * to 2.6 times over one second and then falls back over one second, at most once every 4.5
 * seconds.
 */
using System.Collections;
using UnityEngine;

public class WeaponScaleChange : MonoBehaviour
{
    private Vector3 originalScale;

    private bool isScaling;

    private Coroutine scaleCoroutine;

    private float cooldownTime = 4.5f;

    private float lastSwingTime;

	private void Start()
	{
		originalScale = transform.localScale;
		// Setting the last swing one cooldown in the past lets the very first swing trigger at
		// once, even at time zero.
		lastSwingTime = -cooldownTime;
	}

    private void Update()
    {
        // For example, a swing that triggers at t=10 blocks the next one until t=14.5, measured
        // from when the scaling started.
        if (GetComponentInChildren<MeleeWeapon>().isSwinging && !isScaling && Time.time - lastSwingTime >= cooldownTime)
        {
            scaleCoroutine = StartCoroutine(ScaleWeapon());
            lastSwingTime = Time.time;
        }
    }

    private IEnumerator ScaleWeapon()
    {
        isScaling = true;
        float duration = 2f;
        float maxScale = 2.6f;
        float progress;
        for (float elapsed = 0f; elapsed < duration / 2f; elapsed += Time.deltaTime)
        {
            // Progress goes from 0 to 1 over the first second; at elapsed 0.5 the scale is 1.8
            // times the original.
            progress = elapsed / (duration / 2f);
            transform.localScale = Vector3.Lerp(originalScale, originalScale * maxScale, progress);
            yield return null;
        }
        for (float elapsed = duration / 2f; elapsed < duration; elapsed += Time.deltaTime)
        {
            progress = (elapsed - duration / 2f) / (duration / 2f);
            transform.localScale = Vector3.Lerp(originalScale * maxScale, originalScale, progress);
            yield return null;
        }
        isScaling = false;
    }

    /// <summary>
    /// Stopping the coroutine leaves localScale at whatever size it had reached, and originalScale
    /// is not restored.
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
