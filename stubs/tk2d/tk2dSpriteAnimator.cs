// Stand-in for 2D Toolkit's tk2dSpriteAnimator: plays a clip on the sprite of its object through Update, at the clip's fps
// on Time.deltaTime; a Once clip stops on its last frame and raises AnimationCompleted. Its clips (2D Toolkit's Library)
// are listed here; the art is blank, so a clip name it does not know is added as a one-frame Once clip showing the
// sprite's current frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteAnimator : MonoBehaviour
{
    public List<tk2dSpriteAnimationClip> clips = new List<tk2dSpriteAnimationClip>();
    public int DefaultClipId;

    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;

    private tk2dSpriteAnimationClip _clip;
    private float _frameTime;
    private bool _playing;
    private bool _paused;

    public tk2dSpriteAnimationClip CurrentClip
    {
        get { return _clip; }
    }

    public tk2dSpriteAnimationClip DefaultClip
    {
        get { return DefaultClipId >= 0 && DefaultClipId < clips.Count ? clips[DefaultClipId] : GetClipByName("default"); }
    }

    public bool Playing
    {
        get { return _playing; }
    }

    public tk2dSpriteAnimationClip GetClipByName(string clipName)
    {
        foreach (tk2dSpriteAnimationClip clip in clips)
        {
            if (clip != null && clip.name == clipName)
            {
                return clip;
            }
        }
        tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
        tk2dSpriteAnimationClip added = new tk2dSpriteAnimationClip { name = clipName, wrapMode = tk2dSpriteAnimationClip.WrapMode.Once };
        added.frames = new[] { new tk2dSpriteAnimationFrame
        {
            spriteCollection = sprite != null ? sprite.Collection : null,
            spriteId = sprite != null ? sprite.spriteId : 0,
        } };
        clips.Add(added);
        return added;
    }

    public bool IsPlaying(string clipName)
    {
        return _playing && _clip != null && _clip.name == clipName;
    }

    public void Play()
    {
        Play(_clip ?? DefaultClip);
    }

    public void Play(string clipName)
    {
        Play(GetClipByName(clipName));
    }

    public void Play(tk2dSpriteAnimationClip clip)
    {
        if (clip == null)
        {
            return;
        }
        _clip = clip;
        _frameTime = 0f;
        _playing = true;
        _paused = false;
        ShowFrame(0);
    }

    public void Pause()
    {
        _paused = true;
    }

    public void Stop()
    {
        _playing = false;
        _paused = false;
    }

    public void StopAndResetFrame()
    {
        Stop();
        ShowFrame(0);
    }

    // Shows that frame of the current clip (the default clip if none); playing goes on from it.
    public void SetFrame(int frame)
    {
        if (_clip == null)
        {
            _clip = DefaultClip;
        }
        frame = Mathf.Clamp(frame, 0, Math.Max(_clip.frames.Length - 1, 0));
        _frameTime = frame;
        ShowFrame(frame);
    }

    public void SetSprite(tk2dSpriteCollectionData collection, int spriteId)
    {
        tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
        if (sprite != null)
        {
            sprite.SetSprite(collection, spriteId);
        }
    }

    private void Update()
    {
        if (!_playing || _paused || _clip == null)
        {
            return;
        }
        int count = _clip.frames.Length;
        _frameTime += Time.deltaTime * (_clip.fps > 0f ? _clip.fps : 30f);
        int frame = (int)_frameTime;
        if (_clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop && count > 0)
        {
            ShowFrame(frame % count);
        }
        else if (frame < count)
        {
            ShowFrame(frame);
        }
        else
        {
            ShowFrame(count - 1);
            _playing = false;
            if (AnimationCompleted != null)
            {
                AnimationCompleted(this, _clip);
            }
        }
    }

    private void ShowFrame(int frame)
    {
        if (_clip == null || frame < 0 || frame >= _clip.frames.Length || _clip.frames[frame] == null)
        {
            return;
        }
        SetSprite(_clip.frames[frame].spriteCollection, _clip.frames[frame].spriteId);
    }
}
