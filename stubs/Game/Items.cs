/*
 * Plain stand-in for the game's items, effects and scene behaviours that the plugin patches or
 * reads: the fields it reads and the methods it patches, each with a plain body and never inlined.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class AmbienceManager : MonoBehaviour
{
    public static AmbienceManager instance;
    public Material skyboxMaterial;

    private void Awake() { instance = this; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        if (skyboxMaterial != null) RenderSettings.skybox = skyboxMaterial;
    }
}

public class Character : MonoBehaviour
{
    public static Character localCharacter;

    private void Awake() { localCharacter = this; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }
}

public class Campfire : MonoBehaviour
{
    public enum FireState { Off, Stoked }

    public FireState state;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() { }
}

public class Candle : MonoBehaviour
{
    public ParticleSystem fireParticle;
    public GameObject awakeField;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() { }
}

public class Lantern : MonoBehaviour
{
    public float lightIntensity;
    public Light lanternLight;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() { }
}

public class Flare : MonoBehaviour
{
    public Color flareColor = Color.clear;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EnableFlareVisuals() { }
}

public class Item : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }
}

public class SFX_PlayOneShot : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }
}

public class PlayerTrackParticles : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }
}

public class SpawnGameObject : MonoBehaviour
{
    public GameObject toSpawn;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Go()
    {
        Object.Instantiate(toSpawn, transform.position, transform.rotation);
    }
}

namespace Peak
{
    public class Jetpack : MonoBehaviour
    {
        public ParticleSystem jetpackParticles;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ActivateJetpack()
        {
            if (jetpackParticles != null) jetpackParticles.Play();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ForceStopJetpack()
        {
            if (jetpackParticles != null) jetpackParticles.Stop();
        }
    }
}
