/*
 * Runs a linear alpha fade from Update on the Image of the same object. Fade stores the start,
 * target and duration and sets _action. Update moves the alpha on by frame time. StopActionAnim
 * ends the fade and runs its stored callback. Starting a fade stops the running one first, so that
 * fade's callback still fires. With no Image, GameManager.isFadeAnim off or a duration of zero or
 * less, the alpha jumps to the target and the callback runs at once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Fades the image on its object in to AlpValue or out to transparent.</summary>
public class ImageFade : MonoBehaviour
{
    public float fadeInTime = 0.3f;
    public float fadeOutTime = 0.1f;
    public float AlpValue = 1;

    private Image _image;
    private bool _action;
    private float _from, _to, _time, _elapsed;
    private Action _callBack;

    private Image Image
    {
        get { return _image != null ? _image : (_image = GetComponent<Image>()); }
    }

    void Awake()
    {
        if (Image != null)
        {
            // The image's own alpha replaces the inspector's AlpValue as the fade-in target.
            AlpValue = Image.color.a;
        }
    }

    public void FadeInAnim()
    {
        // Fading in always starts from transparent, whatever the current alpha.
        SetAlpha(0);
        Fade(AlpValue, fadeInTime, null);
    }

    public void FadeOutAnim(Action callBack = null)
    {
        Fade(0, fadeOutTime, callBack);
    }

    /// <summary>Ends the running fade where it is; its callback runs at most once.</summary>
    public void StopActionAnim()
    {
        _action = false;
        // The callback is cleared before it runs, so a callback that starts another fade can't
        // make this one fire a second time.
        Action callBack = _callBack;
        _callBack = null;
        if (callBack != null)
        {
            callBack();
        }
    }

    private void Fade(float to, float time, Action callBack)
    {
        StopActionAnim();
        _callBack = callBack;
        if (Image == null || !GameManager.isFadeAnim || time <= 0)
        {
            SetAlpha(to);
            StopActionAnim();
            return;
        }
        _from = Image.color.a;
        _to = to;
        _time = time;
        _elapsed = 0;
        _action = true;
    }

    void Update()
    {
        if (!_action)
        {
            return;
        }
        _elapsed += Time.deltaTime;
        // Linear: a fade from 0 to 1 over 0.3 s reaches 0.5 after 0.15 s. Once elapsed reaches the
        // duration, the alpha is set to the exact target.
        SetAlpha(_elapsed >= _time ? _to : _from + (_to - _from) * _elapsed / _time);
        if (_elapsed >= _time)
        {
            StopActionAnim();
        }
    }

    private void SetAlpha(float a)
    {
        if (Image != null)
        {
            Color c = Image.color;
            c.a = a;
            Image.color = c;
        }
    }
}
