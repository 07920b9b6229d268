/*
 * Starts a race level and scrolls two materials' textures over time. Start sets up the level root,
 * builds the track, prepares traffic branches, switches the interface to the race page if an
 * interface exists, starts gameplay, and then starts music clip 1 at zero volume. Update shifts
 * both textures horizontally by the master clock's total time, and OnDestroy resets them.
 */
using UnityEngine;

[AddComponentMenu("LH3/LH3Game")]
public class LH3Game : MonoBehaviour
{
    public Material arrowsMaterial = null;
    public Material coneMaterial = null;

    void Start() {
        LevelRoot.Instance.Initialize();
        RacingManager.Instance.track.Build();
        TrafficManager.Instance.InitTrafficBranches();
        if (InterfaceController.Instance != null)
            InterfaceController.Instance.State = InterfaceController.RacePage;
        Gameplay.Instance.InitializeGameplay();
        // Index 1 of the music clips starts playing, and the next call silences it at once.
        LH3Sounds.Instance.ChangeMusic(1);
        LH3Sounds.Instance.SetMusicVolume(0);

    }

    /// <summary>
    /// Puts back the zero offset that Update kept overwriting, so the materials are left unshifted
    /// after this object goes away.
    /// </summary>
    void OnDestroy() {
        if (arrowsMaterial != null)
            arrowsMaterial.mainTextureOffset = Vector2.zero;
        if (coneMaterial != null)
            coneMaterial.mainTextureOffset = Vector2.zero;
    }

    void Update() {
        if (arrowsMaterial != null)
            arrowsMaterial.mainTextureOffset = new Vector2(TimeManager.Instance.MasterSource.TotalTime, 0);
        if (coneMaterial != null)
            coneMaterial.mainTextureOffset = new Vector2(TimeManager.Instance.MasterSource.TotalTime, 0);

    }
}
