// Stand-in for Unity's ParticleSystem: whether it is playing. No particles are simulated.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool playing;

        public bool isPlaying
        {
            get { return playing; }
        }

        /// <summary>
        /// Starts no child systems, unlike Unity's Play.
        /// </summary>
        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }

        /// <summary>Removes the particles alive; none are simulated, so nothing changes.</summary>
        public void Clear() { }
    }
}
