// Stand-in for Unity's animation, rendering and sound components, without devices: they keep their
// state; a sound that plays prints "(sound) <clip>" so that what the speakers would play is seen.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps its parameters; there is no controller, clip or root motion here.
    /// </summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public bool applyRootMotion;

        public void SetBool(string name, bool value)
        {
            parameters[name] = value;
        }

        public void SetFloat(string name, float value)
        {
            parameters[name] = value;
        }

        /// <summary>
        /// A trigger stays true here until set again; Unity clears one when a transition uses it.
        /// </summary>
        public void SetTrigger(string name)
        {
            parameters[name] = true;
        }

        public bool GetBool(string name)
        {
            return parameters.TryGetValue(name, out object value) && (bool)value;
        }

        public float GetFloat(string name)
        {
            return parameters.TryGetValue(name, out object value) ? (float)value : 0f;
        }
    }

    public struct AnimatorStateInfo
    {
    }

    public abstract class StateMachineBehaviour
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public float range = 10f;
    }

    public class Renderer : Behaviour
    {
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class ParticleSystem : Component
    {
        bool emitting = true;

        public EmissionModule emission => new EmissionModule(this);

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get => system.emitting;
                set => system.emitting = value;
            }
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// A disabled camera counts here; Unity's Camera.main takes only an enabled one tagged
        /// MainCamera.
        /// </summary>
        public static Camera main => Engine.Objects<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));
    }

    public class AudioClip : Object
    {
        public float length { get; }

        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    public class AudioSource : Behaviour
    {
        float endsAt = -1f;

        public AudioClip clip;
        public float volume = 1f;

        public bool isPlaying => Time.unscaledTime < endsAt;

        /// <summary>
        /// Plays and prints even on a disabled source or inactive object; Unity warns and plays
        /// nothing then.
        /// </summary>
        public void Play()
        {
            endsAt = Time.unscaledTime + clip.length;
            Console.WriteLine("(sound) " + clip.name);
        }
    }
}

namespace UnityEngine.Animations
{
    // The game imports this namespace and calls nothing in it.
    internal static class Namespace
    {
    }
}
