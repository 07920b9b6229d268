/*
 * Shows short-lived floating text labels. CreateFlyier builds a hidden bitmap-font label centred
 * on a point and registers it. Each frame the controller's Update reads total and delta time from
 * the master time source and advances every registered flyier. A flyier moves by its velocity,
 * scales from startSize to endSize and fades its alpha by normalized progress. Once its time span
 * has elapsed, the controller destroys its text and drops it; pausing hides all labels and stops
 * advancing them.
 */
using System;
using System.Collections.Generic;
using DALTETEC.Core;
using DALTETEC.UI;
using DALTETEC.UI.spill;
using UnityEngine;
public class FlyierController : MonoBehaviour
{
    public class Flyier
    {
        public enum FlyierBehaviour
        {
            MOVE = 1,
            FIXED1 = 2,
            FIXED2 = 3,
            OSCILL = 4
        }

        public float oscillX;

        public float width;
        public float height;
        public SpilBitmapFontText txt = new SpilBitmapFontText();
        public float startTime = -1.0f;
        public float timeLenght = 1.0f;
        public float startSize = -1.0f;
        public float endSize = -1.0f;
        public float sizeTimeCoeff = 1.0f;
        public float startBlendTime = 0.5f;
        public float startBlend = -1.0f;
        public float endBlend = -1.0f;
        public float alphaTimeCoeff = 1.0f;
        public Vector2 vel = new Vector2();
        public Vector2 acc = new Vector2();

        /// <summary>
        /// Overwrites fields for the chosen preset. FIXED1 and FIXED2 leave vel and acc untouched,
        /// so on a fresh Flyier they stay zero and the label does not move. FIXED2 fades in from 0
        /// to 1 while the other presets fade out.
        /// </summary>
        public void SetupFlyierBehaviour(FlyierBehaviour flyierBehaviour)
        {
            if (flyierBehaviour == FlyierBehaviour.MOVE)
            {
                startBlend = 1.0f;
                endBlend = 0.0f;
                startBlendTime = 0.0f;
                vel = new Vector2(0f, 2f);
                acc = new Vector2(0f, -2f);

                startSize = 0.5f;
                endSize = 1.0f;
                sizeTimeCoeff = 2.0f;
                alphaTimeCoeff = 2.0f;
                oscillX = 0.0f;
            }
            else if (flyierBehaviour == FlyierBehaviour.FIXED1)
            {
                startBlend = 1.0f;
                endBlend = 0.0f;
                startBlendTime = 0.5f;
                startSize = 0.5f;
                endSize = 1.0f;
                sizeTimeCoeff = 3.0f;
                alphaTimeCoeff = 2.0f;
                oscillX = 0.0f;
            }
            else if (flyierBehaviour == FlyierBehaviour.FIXED2)
            {
                startBlendTime = 0f;
                startBlend = 0f;
                endBlend = 1.0f;
                startSize = 0.5f;
                endSize = 1.0f;
                sizeTimeCoeff = 2.0f;
                alphaTimeCoeff = 2.0f;
                oscillX = 0.0f;
            }
            else if (flyierBehaviour == FlyierBehaviour.OSCILL)
            {
                startBlend = 1.0f;
                endBlend = 0.0f;
                startBlendTime = 0.0f;
                vel = new Vector2(0f, 1f);
                acc = new Vector2(0f, -1f);

                startSize = 0.5f;
                endSize = 1.0f;
                sizeTimeCoeff = 1.0f;
                alphaTimeCoeff = 2.0f;
                oscillX = 2.0f;
            }
        }

        public bool Update(float time, float dt)
        {
            // Normalized progress: with startTime 10 and timeLenght 2, time 11 gives 0.5. It is
            // clamped only from above, and Update returns true once it reaches 1, i.e. when time
            // is at least startTime + timeLenght.
            float dtime = (time - startTime) / timeLenght;

            if (dtime > 1.0f)
                dtime = 1.0f;
            float x = txt.ScreenRect.x;
            float y = txt.ScreenRect.y;

            // For OSCILL, horizontal acceleration follows a sine of time, so the label sways while
            // it rises and slows.
            if (oscillX != 0.0f)
                acc.x = (float)Math.Sin(time * 3) * oscillX;
            if (acc != Vector2.zero)
                vel += acc * dt;
            if (vel != Vector2.zero)
            {
                // Velocity is added to the previous frame's rect position once per frame without
                // dt, while acceleration is scaled by dt.
                x += vel.x;
                y += vel.y;
            }

            float size = 1.0f;
            if (startSize != -1.0f)
                size = startSize + (endSize - startSize) * Math.Min(dtime * sizeTimeCoeff, 1);

            txt.Position = new Vector2(x, y);
            txt.ScreenRect = new Rect(txt.Position.x, txt.Position.y, width, height);
            // Scaling about the rect centre makes the label grow in place rather than from its
            // corner.
            txt.Transform = Overlay.ScaleAroundPivot(new Vector2(size, size), txt.ScreenRect.center);

            if (startBlend != -1.0f)
            {
                Color color = txt.Color;
                // Fading begins only after startBlendTime. Example for FIXED1 (1 to 0,
                // startBlendTime 0.5): progress 0.75 gives i = 0.25 / 0.5 = 0.5, factor 0.75 * 0.5
                // = 0.375, alpha 0.625; at progress 1 alpha reaches 0.
                float i = Math.Max(0, (dtime - startBlendTime) / (1.0f - startBlendTime));
                color.a = startBlend + (endBlend - startBlend) * Math.Min(dtime * i, 1f);
                txt.Color = color;
            }

            txt.Visibility = true;

            return dtime == 1f;
        }
    }

    protected bool _paused;
    protected List<Flyier> flyierList = new List<Flyier>();

    /// <summary>
    /// Font and text are set before TextSize is read, because width and height come from it. The
    /// rect corner is offset by half the size so that (x, y) is the label's centre; the label stays
    /// hidden until its first Update.
    /// </summary>
    public Flyier CreateFlyier(string text, string fontName, float x, float y, Color color, float time, float timeLenght)
    {
        Flyier f = new Flyier();
        f.startTime = time;
        f.timeLenght = timeLenght;
        f.txt.Font = UIManager.Instance.GetFont(fontName);
        f.txt.Text = text;
        f.txt.Align = BitmapFontText.TextAlign.MiddleCenter;
        f.width = f.txt.TextSize.x;
        f.height = f.txt.TextSize.y;
        f.txt.Position = new Vector2(x, y);
        f.txt.ScreenRect = new Rect((x - f.width * 0.5f), (y - f.height * 0.5f), f.width, f.height);
        f.txt.Color = color;
        f.txt.Visibility = false;
        flyierList.Add(f);
        return f;
    }

    /// <summary>
    /// Hides every label and makes Update return early, so labels are neither moved nor shown while
    /// paused.
    /// </summary>
    void OnPause()
    {
        _paused = true;
        foreach (Flyier flyier in flyierList)
            flyier.txt.Visibility = false;
    }

    void OnResume()
    {
        _paused = false;
        foreach (Flyier flyier in flyierList)
            flyier.txt.Visibility = true;
    }

    public void OnEnd()
    {
        Debug.Log("--- Flyier controller OnEnd");

        foreach (Flyier flyier in flyierList)
            flyier.txt.Destroy();
        flyierList.Clear();
    }

    void Update()
    {
        if (_paused == true)
            return;

        float time = TimeManager.Instance.MasterSource.TotalTime;
        float dt = TimeManager.Instance.MasterSource.DeltaTime;
        // Survivors go into a new list because removing from flyierList while enumerating it would
        // throw.
        List<Flyier> keepList = new List<Flyier>();

        // Finished flyiers are destroyed and dropped by swapping lists.
        foreach (Flyier f in flyierList)
        {
            if (!(f.Update(time, dt)))
                keepList.Add(f);
            else
                f.txt.Destroy();
        }

        flyierList.Clear();
        flyierList = keepList;
    }
}
