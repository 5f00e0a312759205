// Stand-in for the iTween plug-in: ScaleFrom / ScaleTo tween localScale in scaled time through
// one iTween component per object; a new tween replaces the running one, starting from the
// current scale (as in iTween, where the later tween's updates win).
using UnityEngine;

public class iTween : MonoBehaviour
{
    Vector3 _from, _to;
    float _duration, _elapsed;

    /// <summary>Sets localScale to scale at once and tweens it back to the current scale.</summary>
    public static void ScaleFrom(GameObject target, Vector3 scale, float time)
    {
        Vector3 original = target.transform.localScale;
        target.transform.localScale = scale;
        Launch(target, original, time);
    }

    public static void ScaleTo(GameObject target, Vector3 scale, float time) { Launch(target, scale, time); }

    static void Launch(GameObject target, Vector3 scale, float time)
    {
        iTween tween = target.GetComponent<iTween>();
        if (tween == null) tween = target.AddComponent<iTween>();
        tween._from = target.transform.localScale;
        tween._to = scale;
        tween._duration = time;
        tween._elapsed = 0f;
        tween.enabled = true;
    }

    void Update()
    {
        _elapsed += Time.deltaTime;
        bool done = _elapsed >= _duration - 1e-4f;
        transform.localScale = done ? _to : Vector3.Lerp(_from, _to, _elapsed / _duration);
        if (done) enabled = false;
    }
}
