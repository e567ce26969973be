// Stand-in for the parts of Unity that play and show things, and for the packages the game uses
// (Audio, UI, TextMesh Pro, Post Processing, Cinemachine, Tilemaps), written for this project.
// Nothing is drawn or heard: values are kept, and what is played is recorded by clip name for the host.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine
{
    public class AudioClip : Object { }
    public class Sprite : Object { }
    public class Material : Object { }

    public class AudioSource : Behaviour
    {
        public static readonly List<string> played = new List<string>();
        public AudioClip clip;
        public float volume = 1;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            played.Add(clip?.name);
        }

        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip) => played.Add(clip?.name);
    }

    public static class AudioListener
    {
        public static bool pause;
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
        public Material material;
    }

    public class ParticleSystem : Component
    {
        public void Play() { }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        /// <summary>
        /// Any name is stored and reported as set, where Unity's mixer returns false for a name
        /// that is not an exposed parameter.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic { }

    public class Text : Graphic
    {
        public string text = "";
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text = "";
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public class BoolParameter
    {
        public bool value;
    }

    public class PostProcessEffectSettings
    {
        public BoolParameter enabled = new BoolParameter();
    }

    public class DepthOfField : PostProcessEffectSettings { }

    public class PostProcessProfile : Object
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSettings) where T : PostProcessEffectSettings =>
            (outSettings = settings.OfType<T>().FirstOrDefault()) != null;
    }

    public class PostProcessVolume : Behaviour
    {
        public PostProcessProfile profile;
    }
}

namespace Cinemachine
{
    // Follows its target at once, with no damping
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public Transform Follow;

        void LateUpdate()
        {
            if (Follow != null)
                transform.position = Follow.position;
        }

        /// <summary>
        /// The rotation argument is ignored, whereas Cinemachine's camera also takes the given
        /// rotation.
        /// </summary>
        public void ForceCameraPosition(Vector3 position, Quaternion rotation) => transform.position = position;
    }
}

namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : Object { }
    public class Tile : TileBase { }

    public class Tilemap : Behaviour
    {
        readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();

        public TileBase GetTile(Vector3Int position) => tiles.GetValueOrDefault(position);
        public void SetTile(Vector3Int position, TileBase tile) => tiles[position] = tile;

        public BoundsInt cellBounds => tiles.Count == 0 ? default : new BoundsInt(
            new Vector3Int(tiles.Keys.Min(p => p.x), tiles.Keys.Min(p => p.y), 0),
            new Vector3Int(tiles.Keys.Max(p => p.x) + 1, tiles.Keys.Max(p => p.y) + 1, 1));
    }
}
