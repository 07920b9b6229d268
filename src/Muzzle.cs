/*
 * Animates a muzzle flash that grows and fades over a set duration. It stays invisible and idle
 * until startMuzzle records a start time. Each frame, Update then works out how far through the
 * duration it is. It grows the scale up to ScaleFactor, fades the tint alpha to zero, and
 * optionally follows a target transform before stopping at the end.
 */
using UnityEngine;

public class Muzzle : MonoBehaviour {
    public float _timeLength = 1.0f;
    public float _scaleFactor = 1.0f;
    protected float _startTime;
    /// <summary>
    /// Starts true, so Update does nothing until startMuzzle is called.
    /// </summary>
    protected bool done = true;
    protected Transform _transformRef;

    public float TimeLength {
        get { return _timeLength; }
        set { _timeLength = value; }
    }

    public float ScaleFactor {
        get { return _scaleFactor; }
        set { _scaleFactor = value; }
    }

    public Transform TransformRef {
        get { return _transformRef; }
        set { _transformRef = value; }
    }

    public void startMuzzle(float now) {
        _startTime = now;
        done = false;
    }

    /// <summary>
    /// The renderer's material must have a _TintColor property, because only its alpha is changed.
    /// </summary>
    protected void SetAlpha(float value) {
        Color curCol = gameObject.renderer.material.GetColor("_TintColor");
        curCol.a = value;
        gameObject.renderer.material.SetColor("_TintColor", curCol);
    }

    public void Awake() {
        SetAlpha(0.0f);
    }

    public void Update() {
        if(done)
            return;

        float now = TimeManager.Instance.MasterSource.TotalTime;
        // With _timeLength 1 and 0.25 seconds elapsed, norm is 0.25. That gives scale 0.25 ×
        // _scaleFactor and alpha 0.75.
        float norm = (now - _startTime) / _timeLength;
        if (norm > 1.0f)
            norm = 1.0f;
        // Clamped to 1 above, so the last frame shows zero alpha and full scale before the
        // animation stops.
        if(norm == 1.0f)
            done = true;
        float scale = _scaleFactor * norm;
        // Keeps the scale from reaching zero at the very start, when norm is 0.
        if(scale < 0.01f)
            scale = 0.01f;
        SetAlpha(1.0f - norm);
        gameObject.transform.localScale = new Vector3(scale, scale, scale);
        // Keeps the flash attached to a moving target, such as a gun barrel, when one is set.
        if (_transformRef != null)
            gameObject.transform.position = _transformRef.position;
    }
}
