/*
 * Counts frames and elapsed time. Once more than UPDATE_INTERVAL seconds have passed, it shows
 * their rounded ratio on the label and starts counting again.
 */
using UnityEngine;

public class FPS : MonoBehaviour
{
    public UILabel fpsLabel;
    public const float UPDATE_INTERVAL = 1f;    //Update FPS after every UPDATE_INTERVAL

    private int _frames;
    private float _fps;
    private float _time;

    void Start()
    {
        _frames = 0;
    }

    void Update()
    {
        _frames++;
        _time += Time.deltaTime;

        if (_time > UPDATE_INTERVAL)
        {
            // Example: 61 frames over 1.02 s gives 59.8, shown as 60.
            _fps = _frames / _time;
            _fps = Mathf.Round(_fps);
            fpsLabel.text = _fps.ToString();
            _frames = 0;
            _time = 0f;
        }
    }
}
