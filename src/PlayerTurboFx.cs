/*
 * Flashes the vehicle's material for one second after a turbo is added, and plays particles for
 * shots and hits. Awake chooses the material by car id and remembers it. Update tints a
 * per-renderer copy while a flash runs, then destroys that copy and restores the remembered
 * material, which OnDestroy also restores.
 */
using UnityEngine;

public class PlayerTurboFx : MonoBehaviour
{
    public Color fxColor;

    public ParticleSystem[] sparkles;
    public ParticleSystem[] debries;

    public Material defaultMaterial;
    public Material specialMaterial;

    protected Material prevMaterial;

    /// <summary>
    /// Negative means idle; calling OnAddTurbo mid-flash restarts the timer.
    /// </summary>
    protected float fxStartTime = -1.0f;

    private void OnAddTurbo()
    {
        fxStartTime = TimeManager.Instance.MasterSource.TotalTime;
    }

    private void Shooted()
    {
        sparkles[Random.Range(0, sparkles.Length)].Play();
    }

    private void Hit(Vector3 hitPos)
    {
        int debrisIndex = 0;
        Vector3 localHit = transform.InverseTransformPoint(hitPos);

        if (localHit.z < -0.5f) debrisIndex = 3;

        // The x checks run after the z check, so a side hit overrides a rear hit; index 3 needs at
        // least four debries entries.
        if (localHit.x > 0.5f) debrisIndex = 1;
        else
            if (localHit.x < -0.5f) debrisIndex = 2;

        debries[debrisIndex].Play();
    }

    private void Awake()
    {
        if (GameInterface.Instance.CarId == 1)
            renderer.sharedMaterial = defaultMaterial;
        else
            renderer.sharedMaterial = specialMaterial;

        prevMaterial = renderer.sharedMaterial;
    }

    private void OnDestroy()
    {
        renderer.sharedMaterial = prevMaterial;
    }

    private void Update()
    {
        if (fxStartTime < 0.0f) return;

        float fxTime = TimeManager.Instance.MasterSource.TotalTime - fxStartTime;

        if (fxTime >= 1.0f)
        {
            // The copy made by renderer.material below is released before the material returns.
            if (renderer.sharedMaterial != prevMaterial)
                Destroy(renderer.sharedMaterial);
            renderer.sharedMaterial = prevMaterial;

            fxStartTime = -1.0f;
        }
        else
        {
            // White to fxColor over the first half second, then back: fxTime 0.25 and 0.75 both
            // give the midpoint.
            Color flashColor = (fxTime <= 0.5f) ? Color.Lerp(Color.white, fxColor, fxTime * 2.0f) : Color.Lerp(fxColor, Color.white, (fxTime - 0.5f) * 2.0f);

            renderer.material.SetColor("_Color", flashColor);
            renderer.material.SetColor("_SpecColor", flashColor);
            renderer.material.SetColor("_ReflectColor", flashColor);
        }
    }
}
