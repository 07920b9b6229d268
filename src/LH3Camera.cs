/*
 * Keeps one globally reachable camera component: Awake stores it in a static field, asserting none
 * exists yet, and OnDestroy clears it again.
 */
using UnityEngine;
using DALTETEC.Core;

public class LH3Camera : MonoBehaviour
{
    protected static LH3Camera instance = null;
    public static LH3Camera Instance {
        get { return instance; }
    }

    void Awake() {
        Asserts.Assert(null == instance);
        instance = this;
    }

    void OnDestroy() {
        Asserts.Assert(this == instance);
        instance = null;
    }
}
