// Stand-in for Unity's media components and assets: Animator (remembers the state played and
// reports it finished after a frame; keeps triggers and bools), AudioSource, Sprite, Texture2D,
// Material and the renderers, each holding its state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        string currentState = "";
        int playedFrame;
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly HashSet<string> triggers = new HashSet<string>();
        public float speed = 1f;

        /// <summary>Whether the animator is bound and running: its object is active and it is enabled.</summary>
        public bool isInitialized
        {
            get { return isActiveAndEnabled; }
        }

        public void Play(string _state)
        {
            Play(_state, 0);
        }

        public void Play(string _state, int _layer)
        {
            currentState = _state;
            playedFrame = Time.frameCount;
        }

        public void Play(string _state, int _layer, float _normalizedTime)
        {
            Play(_state, _layer);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int _layer)
        {
            // Normalized time is 0 on the frame Play ran and 1 on any later frame, regardless of
            // clip or speed; in Unity it grows with playback.
            return new AnimatorStateInfo(currentState, Time.frameCount > playedFrame ? 1f : 0f);
        }

        public void SetTrigger(string _name)
        {
            triggers.Add(_name);
        }

        /// <summary>Whether the trigger was set and not reset.</summary>
        public bool IsTriggerSet(string _name)
        {
            return triggers.Contains(_name);
        }

        public void SetBool(string _name, bool _value)
        {
            bools[_name] = _value;
        }
    }

    public struct AnimatorStateInfo
    {
        readonly string state;

        public AnimatorStateInfo(string _state, float _normalizedTime)
        {
            state = _state;
            normalizedTime = _normalizedTime;
        }

        public float normalizedTime { get; }

        public bool IsName(string _name)
        {
            return state == _name;
        }
    }

    public class AnimationClip : Object
    {
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public float pitch = 1f;
        public bool playOnAwake = true;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;

        public static Sprite Create(Texture2D _texture, Rect _rect, Vector2 _pivot)
        {
            // The pivot is dropped here, unlike Unity, which keeps it in the sprite.
            return new Sprite { texture = _texture, rect = _rect };
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureScale = Vector2.one;

        public Material() { }

        public Material(Material _source)
        {
            color = _source.color;
            mainTexture = _source.mainTexture;
            mainTextureScale = _source.mainTextureScale;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer { }
}
