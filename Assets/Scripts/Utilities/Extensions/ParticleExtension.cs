using UnityEngine;

public static class ParticleExtension
{
    /// <summary>
    /// Plays the named particle effect ("Cash"). There is no particle system here: it is logged.
    /// </summary>
    public static void PlayParticle(this MonoBehaviour target, string name)
    {
        // The log prefix names the target's concrete type, not MonoBehaviour.
        NorviviaDebugger.DebugLog("Particle: " + name, target);
    } // end of PlayParticle()
} // end of class ParticleExtension
