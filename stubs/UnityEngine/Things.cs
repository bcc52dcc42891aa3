// Stand-in for the Unity engine's physics, rendering, sound and drawing components, kept as plain readable
// state: there is no physics world, renderer or sound device. The host sets what the physics engine would
// (wheel rpm, velocity) and sends trigger and collision messages through Player.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool isTrigger;
        public Rigidbody attachedRigidbody => gameObject.GetComponentInParent<Rigidbody>();
    }

    public class BoxCollider : Collider { public Vector3 size = Vector3.one, center; }
    public class SphereCollider : Collider { public float radius = 0.5f; }
    public class MeshCollider : Collider { }

    public class Collision
    {
        public Collision(Collider collider, Vector3 relativeVelocity = default) { this.collider = collider; this.relativeVelocity = relativeVelocity; }
        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public Vector3 relativeVelocity { get; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        // There is no physics world: a ray hits nothing.
        public static bool Raycast(Vector3 origin, Vector3 direction) => false;
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) => false;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit) { hit = default; return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance) { hit = default; return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) { hit = default; return false; }
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity, centerOfMass;
        public bool isKinematic, useGravity = true;
        public float mass = 1f, drag, angularDrag = 0.05f, maxAngularVelocity = 7f;
        public RigidbodyConstraints constraints;
        /// <summary>
        /// ForceMode is ignored here: every call adds force / mass * Time.fixedDeltaTime to
        /// velocity at once. Unity scales the force by mode (an impulse of 10 on mass 2 adds 5, not
        /// 5 * fixedDeltaTime) and applies it in the next physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (!isKinematic) velocity += force / mass * Time.fixedDeltaTime; }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(force), mode);
        /// <summary>
        /// An empty body: torque never changes angularVelocity here, unlike Unity.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { }
        public void MovePosition(Vector3 p) => transform.position = p;
        public void MoveRotation(Quaternion r) => transform.rotation = r;
        public void Sleep() { velocity = angularVelocity = Vector3.zero; }
        public void WakeUp() { }
    }

    public class WheelCollider : Collider
    {
        public float motorTorque, brakeTorque, steerAngle, radius = 0.35f, suspensionDistance = 0.3f, mass = 20f;

        /// <summary>Set by the physics engine; here the host sets it.</summary>
        public float rpm { get; set; }
        public bool isGrounded { get; set; } = true;

        public int Substeps { get; private set; }
        /// <summary>
        /// Only stepsBelowThreshold is kept, and speedThreshold and stepsAboveThreshold are
        /// ignored. Unity picks between the two counts by the vehicle's speed.
        /// </summary>
        public void ConfigureVehicleSubsteps(float speedThreshold, int stepsBelowThreshold, int stepsAboveThreshold) => Substeps = stepsBelowThreshold;

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.position;
            quat = transform.rotation * Quaternion.Euler(0, steerAngle, 0);
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Gives any Camera found, where Unity gives the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();
        public int cullingMask = -1;
        public float fieldOfView = 60f, orthographicSize = 5f, depth;
        public Color backgroundColor;
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0, 0, 1, 1);
        /// <summary>
        /// Both conversions give the point back unchanged, while Unity projects it through the
        /// camera's view and projection.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 p) => p;
        public Vector3 ScreenToWorldPoint(Vector3 p) => p;
    }

    public class RenderTexture : Texture { }

    public class Material : Object
    {
        public Material() { }
        /// <summary>
        /// Copies only color, mainTexture and name, not the extra colors set through SetColor,
        /// while Unity copies every property of the source.
        /// </summary>
        public Material(Material source) { color = source.color; mainTexture = source.mainTexture; name = source.name; }
        public Color color = Color.white;
        public Texture mainTexture;
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        public void SetColor(string property, Color c) { if (property == "_Color") color = c; else _colors[property] = c; }
        public Color GetColor(string property) => property == "_Color" ? color : _colors.TryGetValue(property, out var c) ? c : default;
    }

    public class Renderer : Component
    {
        Material _material;
        public Material[] materials = Array.Empty<Material>();
        public Material sharedMaterial { get => _material ??= new Material(); set => _material = value; }
        /// <summary>
        /// Gives the shared material itself. Unity's getter makes a copy for this renderer the
        /// first time and returns that copy.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public bool enabled = true;
    }

    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { public Sprite sprite; public Color color = Color.white; }
    public class LineRenderer : Renderer { }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public enum TextureFormat { RGB24, RGBA32, ARGB32 }

    public class Texture2D : Texture
    {
        byte[] _png;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        /// <summary>Reads the size of a PNG image; data that is not a PNG leaves the texture as it was and gives false.</summary>
        public bool LoadImage(byte[] data)
        {
            // Unlike Unity, JPG data is refused and no pixels are decoded. Only the first four
            // signature bytes are checked, the size comes straight from the big-endian IHDR fields
            // at bytes 16 to 23, and the bytes are kept for EncodeToPNG.
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
                return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            _png = data;
            return true;
        }

        /// <summary>
        /// ReadPixels and Apply do nothing here, so the texture's contents never change, unlike
        /// Unity.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }

        /// <summary>The image that was loaded, or a blank PNG of the texture's size.</summary>
        public byte[] EncodeToPNG() => _png ?? Png.Blank(Math.Max(width, 1), Math.Max(height, 1));
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            Create(texture, rect, pivot, pixelsPerUnit, texture?.name ?? "");

        internal static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, string name) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, name = name };
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public class Mesh : Object { }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public int emitted { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
        public void Emit(int count) => emitted += count;
        public EmissionModule emission => new EmissionModule(this);

        public struct EmissionModule
        {
            readonly ParticleSystem _system;
            internal EmissionModule(ParticleSystem system) { _system = system; }
            public bool enabled { get => _system.emissionEnabled; set => _system.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => _system.rate; set => _system.rate = value; }
        }

        internal bool emissionEnabled = true;
        internal MinMaxCurve rate = 10f;

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        public float speed = 1f;
        public void SetBool(string name, bool value) => _parameters[name] = value;
        public bool GetBool(string name) => _parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetFloat(string name, float value) => _parameters[name] = value;
        public float GetFloat(string name) => _parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => _parameters[name] = value;
        public int GetInteger(string name) => _parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
        public void SetTrigger(string name) => _parameters[name] = true;
        public void Play(string state) => _parameters["state"] = state;
    }

    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }
        public bool Play() => isPlaying = true;
        public bool Play(string name) => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class AudioClip : Object
    {
        public float length = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop, mute, playOnAwake = true;
        public float volume = 1f, pitch = 1f, time;
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }

        /// <summary>Every clip played with PlayOneShot, in order.</summary>
        public readonly List<AudioClip> OneShots = new List<AudioClip>();

        public void Play() { isPlaying = true; isPaused = false; }
        public void Stop() { isPlaying = false; isPaused = false; time = 0; }
        public void Pause() { if (isPlaying) { isPlaying = false; isPaused = true; } }
        public void UnPause() { if (isPaused) { isPlaying = true; isPaused = false; } }
        public void PlayOneShot(AudioClip c) => OneShots.Add(c);
        /// <summary>
        /// volumeScale is ignored and no sound plays. The clip is only recorded, and isPlaying
        /// stays as it was.
        /// </summary>
        public void PlayOneShot(AudioClip c, float volumeScale) => OneShots.Add(c);
    }

    public static class ScreenCapture
    {
        /// <summary>No renderer runs here: the capture is a blank PNG of the screen's size.</summary>
        public static void CaptureScreenshot(string path) =>
            System.IO.File.WriteAllBytes(System.IO.Path.IsPathRooted(path) ? path : System.IO.Path.Combine(Application.persistentDataPath, path),
                Png.Blank(Screen.width, Screen.height));

        public static Texture2D CaptureScreenshotAsTexture() => new Texture2D(Screen.width, Screen.height);
    }

    /// <summary>Writes a blank (white) PNG image of a given size.</summary>
    internal static class Png
    {
        public static byte[] Blank(int width, int height)
        {
            var raw = new System.IO.MemoryStream();
            var row = new byte[1 + width * 3];
            for (int i = 1; i < row.Length; i++) row[i] = 255;
            for (int y = 0; y < height; y++) raw.Write(row, 0, row.Length);
            var z = new System.IO.MemoryStream();
            using (var zs = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Fastest, true))
                raw.WriteTo(zs);
            var ms = new System.IO.MemoryStream();
            ms.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var ihdr = new byte[13];
            WriteBigEndian(ihdr, 0, width); WriteBigEndian(ihdr, 4, height); ihdr[8] = 8; ihdr[9] = 2;
            Chunk(ms, "IHDR", ihdr); Chunk(ms, "IDAT", z.ToArray()); Chunk(ms, "IEND", Array.Empty<byte>());
            return ms.ToArray();
        }

        static void WriteBigEndian(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

        static uint Crc(byte[] data)
        {
            uint c = 0xFFFFFFFF;
            foreach (var b in data)
            {
                c ^= b;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return c ^ 0xFFFFFFFF;
        }

        static void Chunk(System.IO.Stream s, string type, byte[] data)
        {
            var len = new byte[4]; WriteBigEndian(len, 0, data.Length); s.Write(len, 0, 4);
            var td = new byte[4 + data.Length];
            System.Text.Encoding.ASCII.GetBytes(type).CopyTo(td, 0); data.CopyTo(td, 4);
            s.Write(td, 0, td.Length);
            var crc = new byte[4]; WriteBigEndian(crc, 0, (int)Crc(td)); s.Write(crc, 0, 4);
        }
    }
}
