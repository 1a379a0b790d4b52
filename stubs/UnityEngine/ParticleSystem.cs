// Stand-in for the Unity engine (not here): a ParticleSystem that counts what it emits.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        /// <summary>How many particles Emit has emitted in all.</summary>
        public int emitted;

        public void Emit(int count) { emitted += count; }
    }
}
