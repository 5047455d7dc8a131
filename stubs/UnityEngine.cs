// Stand-in for the Unity engine (namespace UnityEngine). Unity can't run here: this plain replacement holds
// only the members that Robo-Rail's scripts and the host call, each doing what the game needs of it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine {
	public class SerializeField : Attribute {
	}

	public class Object {
		public string name;
		protected bool destroyed;

		// a destroyed object tests false and equals null
		public static implicit operator bool(Object o) {
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		public static bool operator ==(Object a, Object b) {
			if (!a || !b) {
				return !a && !b;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}

		/// <summary>
		/// Only GameObjects can be copied here, and the copy is a root with the original's local
		/// values; Unity also takes a component and then returns the copied component.
		/// </summary>
		public static Object Instantiate(Object original) {
			return ((GameObject)original).copy(null);
		}

		/// <summary>
		/// Destroys at once, removing the object and its children from the scene, where Unity waits
		/// until the end of the frame; a component passed here fails the GameObject cast, where
		/// Unity removes just that component.
		/// </summary>
		public static void Destroy(Object obj) {
			((GameObject)obj).destroy();
		}
	}

	public class GameObject : Object {
		// the objects of the scene; prefabs stay outside it, their copies come in
		public static List<GameObject> scene = new List<GameObject>();

		public bool active = true;
		public Transform transform;
		public List<Component> components = new List<Component>();

		public GameObject(string name) {
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
		}

		public virtual Renderer renderer {
			get { return (Renderer)GetComponent(typeof(Renderer)); }
		}

		public virtual Component AddComponent(Type componentType) {
			Component component = (Component)Activator.CreateInstance(componentType);
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public virtual Component GetComponent(Type type) {
			foreach (Component component in components) {
				if (type.IsInstanceOfType(component)) {
					return component;
				}
			}
			return null;
		}

		public virtual void SetActiveRecursively(bool state) {
			active = state;
			foreach (Transform child in transform.children) {
				child.gameObject.SetActiveRecursively(state);
			}
		}

		internal GameObject copy(Transform parent) {
			GameObject result = new GameObject(name);
			result.active = active;
			foreach (Component component in components) {
				Component componentCopy = component.copy();
				componentCopy.gameObject = result;
				result.components.Add(componentCopy);
			}
			result.transform.localPosition = transform.localPosition;
			result.transform.localRotation = transform.localRotation;
			result.transform.localScale = transform.localScale;
			result.transform.parent = parent;
			scene.Add(result);
			foreach (Transform child in transform.children) {
				child.gameObject.copy(result.transform);
			}
			return result;
		}

		internal void destroy() {
			foreach (Transform child in new List<Transform>(transform.children)) {
				child.gameObject.destroy();
			}
			destroyed = true;
			scene.Remove(this);
			transform.parent = null;
		}
	}

	public class Transform {
		public GameObject gameObject;
		public Vector3 localPosition;
		public Quaternion localRotation;
		public Vector3 localScale = new Vector3(1, 1, 1);
		public List<Transform> children = new List<Transform>();
		private Transform parentTransform;

		// setting the parent keeps the local values
		public virtual Transform parent {
			get { return parentTransform; }
			// Unity instead keeps the world position and recomputes the local values.
			set {
				if (parentTransform != null) {
					parentTransform.children.Remove(this);
				}
				parentTransform = value;
				if (value != null) {
					value.children.Add(this);
				}
			}
		}

		public virtual Vector3 lossyScale {
			get {
				Vector3 result = localScale;
				for (Transform p = parentTransform; p != null; p = p.parentTransform) {
					result = new Vector3(result.x * p.localScale.x, result.y * p.localScale.y, result.z * p.localScale.z);
				}
				return result;
			}
		}

		// world position: the parents' positions and scales applied
		public virtual Vector3 position {
			// Parent rotation is ignored here, unlike Unity, which also rotates the child's offset
			// with its parents.
			get {
				if (parentTransform == null) {
					return localPosition;
				}
				Vector3 origin = parentTransform.position;
				Vector3 scale = parentTransform.lossyScale;
				return new Vector3(origin.x + localPosition.x * scale.x, origin.y + localPosition.y * scale.y, origin.z + localPosition.z * scale.z);
			}
			set {
				if (parentTransform == null) {
					localPosition = value;
					return;
				}
				Vector3 origin = parentTransform.position;
				Vector3 scale = parentTransform.lossyScale;
				localPosition = new Vector3((value.x - origin.x) / scale.x, (value.y - origin.y) / scale.y, (value.z - origin.z) / scale.z);
			}
		}

		public virtual void Rotate(float xAngle, float yAngle, float zAngle) {
			Vector3 angles = localRotation.eulerAngles;
			localRotation = Quaternion.Euler(angles.x + xAngle, angles.y + yAngle, angles.z + zAngle);
		}

		public virtual void Rotate(Vector3 eulerAngles) {
			Rotate(eulerAngles.x, eulerAngles.y, eulerAngles.z);
		}
	}

	public class Component : Object {
		public GameObject gameObject;

		public virtual Transform transform {
			get { return gameObject.transform; }
		}

		public virtual Renderer renderer {
			get { return gameObject.renderer; }
		}

		public virtual GUIText guiText {
			get { return (GUIText)gameObject.GetComponent(typeof(GUIText)); }
		}

		// a component is as active as its game object
		public virtual bool active {
			get { return gameObject.active; }
			set { gameObject.active = value; }
		}

		public virtual Component GetComponent(Type type) {
			return gameObject.GetComponent(type);
		}

		internal Component copy() {
			return (Component)MemberwiseClone();
		}
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		public static void print(object message) {
			Debug.Log(message);
		}

		/// <summary>
		/// Runs the routine to its end at once, so every yield returns immediately; Unity resumes
		/// it over later frames.
		/// </summary>
		public virtual void StartCoroutine_Auto(IEnumerator routine) {
			while (routine.MoveNext()) {
			}
		}
	}

	public struct Vector2 {
		public float x, y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3 {
		public float x, y, z;

		public static Vector3 left = new Vector3(-1, 0, 0);

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) {
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b) {
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator *(Vector3 a, float d) {
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}

		public static Vector3 Lerp(Vector3 from, Vector3 to, float t) {
			return from + (to - from) * Mathf.Clamp01(t);
		}
	}

	// keeps the Euler angles it is made from, each in [0,360)
	public struct Quaternion {
		private float x, y, z;

		public static Quaternion Euler(float x, float y, float z) {
			Quaternion result = new Quaternion();
			result.eulerAngles = new Vector3(x, y, z);
			return result;
		}

		public Vector3 eulerAngles {
			get { return new Vector3(x, y, z); }
			set {
				x = wrap(value.x);
				y = wrap(value.y);
				z = wrap(value.z);
			}
		}

		private static float wrap(float angle) {
			angle = angle % 360;
			if (angle < 0) {
				angle = angle + 360;
			}
			if (angle >= 360) {
				angle = 0;
			}
			return angle;
		}

		// each angle the short way
		public static Quaternion Lerp(Quaternion from, Quaternion to, float t) {
			// Unity's Quaternion.Lerp blends the rotations as quaternions rather than each Euler
			// angle apart.
			t = Mathf.Clamp01(t);
			return Euler(lerpAngle(from.x, to.x, t), lerpAngle(from.y, to.y, t), lerpAngle(from.z, to.z, t));
		}

		private static float lerpAngle(float from, float to, float t) {
			float difference = wrap(to - from);
			if (difference > 180) {
				difference = difference - 360;
			}
			return from + difference * t;
		}
	}

	public struct Color {
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	public struct Rect {
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) {
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public override string ToString() {
			return Debug.number(x) + "," + Debug.number(y) + " " + Debug.number(width) + "x" + Debug.number(height);
		}
	}

	public class Mathf {
		public static float Infinity = float.PositiveInfinity;

		public static int RoundToInt(float f) {
			return (int)Math.Round(f);
		}

		public static float Floor(float f) {
			return (float)Math.Floor(f);
		}

		public static float Clamp01(float value) {
			return Math.Max(0, Math.Min(1, value));
		}
	}

	public class Random {
		private static System.Random generator = new System.Random();

		// in [0,1)
		public static float value {
			get { return generator.Next(1 << 24) / (float)(1 << 24); }
		}
	}

	public class Time {
		public static float time;
		/// <summary>
		/// deltaTime is fixed here and timeScale does not scale it, unlike Unity.
		/// </summary>
		public static float deltaTime = 0.02f;
		public static float timeScale = 1;
	}

	public class Screen {
		public static int width;
		public static int height;
	}

	public class Texture : Object {
	}

	public class Texture2D : Texture {
	}

	public class Material : Object {
		public Texture mainTexture;

		// colours are the renderer's, which is not rebuilt
		public virtual void SetColor(string propertyName, Color color) {
		}
	}

	public class Renderer : Component {
		public Material material;
	}

	public class TextMesh : Component {
		public string text;
	}

	public class Light : Component {
		public float intensity;
	}

	public class GUITexture : Component {
		public Rect pixelInset;
	}

	public class GUIText : Component {
		public string text;
	}

	public class Collider : Component {
	}

	public class BoxCollider : Collider {
	}

	public class AudioClip : Object {
		public float length;
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1;
		public float pitch = 1;
		public bool loop;
		private bool playing;
		private float playStartTime;

		/// <summary>
		/// Play only starts a clock: no sound is made, and isPlaying compares Time.time with the
		/// clip's length.
		/// </summary>
		public virtual void Play() {
			if (enabled && clip != null) {
				playing = true;
				playStartTime = Time.time;
			}
		}

		public virtual void Stop() {
			playing = false;
		}

		// from Play until the clip's length has passed, or Stop; always while looping
		public virtual bool isPlaying {
			get { return playing && (loop || Time.time - playStartTime < clip.length); }
		}
	}

	public enum TouchPhase {
		Began
	}

	public struct Touch {
		public TouchPhase phase;
		public Vector2 position;
	}

	public class Input {
		public static Touch[] touches = new Touch[0];

		public static int touchCount {
			get { return touches.Length; }
		}

		public static Touch GetTouch(int index) {
			return touches[index];
		}
	}

	public struct Ray {
		public Vector3 origin;
	}

	public struct RaycastHit {
		public Collider collider;
	}

	// orthographic, looking along +z; the screen centre is the camera's position
	public class Camera : Component {
		public static Camera main;
		public float orthographicSize;

		private float pixelsPerUnit {
			get { return Screen.height / (2 * orthographicSize); }
		}

		public virtual Ray ScreenPointToRay(Vector3 position) {
			Vector3 origin = transform.position;
			Ray ray = new Ray();
			ray.origin = new Vector3(origin.x + (position.x - Screen.width / 2f) / pixelsPerUnit, origin.y + (position.y - Screen.height / 2f) / pixelsPerUnit, origin.z);
			return ray;
		}

		public virtual Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 origin = transform.position;
			return new Vector3((position.x - origin.x) * pixelsPerUnit + Screen.width / 2f, (position.y - origin.y) * pixelsPerUnit + Screen.height / 2f, position.z - origin.z);
		}
	}

	public class Physics {
		// the nearest box collider of an active object in the scene that holds the ray's x and y
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) {
			hitInfo = new RaycastHit();
			float nearest = float.PositiveInfinity;
			foreach (GameObject gameObject in GameObject.scene) {
				Collider box = (Collider)gameObject.GetComponent(typeof(BoxCollider));
				if (!gameObject.active || box == null) {
					continue;
				}
				Vector3 center = gameObject.transform.position;
				Vector3 size = gameObject.transform.lossyScale;
				if (Math.Abs(ray.origin.x - center.x) <= size.x / 2 && Math.Abs(ray.origin.y - center.y) <= size.y / 2 && center.z - ray.origin.z <= distance && center.z < nearest) {
					nearest = center.z;
					hitInfo.collider = box;
				}
			}
			return hitInfo.collider != null;
		}
	}

	public class GUISkin : Object {
	}

	public class GUIStyle {
	}

	public enum ScaleMode {
		StretchToFill,
		ScaleToFit
	}

	// the controls answer this frame's click and record what they drew
	public class GUI {
		public static GUISkin skin;
		public static Vector2? click;
		public static List<string> drawn = new List<string>();

		private static bool clickedIn(Rect position) {
			return click.HasValue && click.Value.x >= position.x && click.Value.x <= position.x + position.width && click.Value.y >= position.y && click.Value.y <= position.y + position.height;
		}

		public static bool Button(Rect position, string text) {
			drawn.Add("button \"" + text + "\" " + position);
			return clickedIn(position);
		}

		public static void Label(Rect position, string text) {
			drawn.Add("label \"" + text.Replace("\n", "\\n") + "\" " + position);
		}

		public static void Label(Rect position, string text, GUIStyle style) {
			// The style is ignored, so this records the same line as the plain Label.
			Label(position, text);
		}

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) {
			drawn.Add("texture " + image.name + " " + position);
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) {
			if (clickedIn(position)) {
				value = leftValue + (click.Value.x - position.x) / position.width * (rightValue - leftValue);
			}
			drawn.Add("slider " + Debug.number(value) + " " + position);
			return value;
		}
	}

	public class TextAsset : Object {
		public string text;
	}

	public class Resources {
		// the text file Resources/path.txt of the build output
		public static Object Load(string path, Type systemTypeInstance) {
			// Only .txt files are read, and a TextAsset comes back whatever type is asked for;
			// Unity loads assets built into the game.
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
			if (!File.Exists(file)) {
				return null;
			}
			TextAsset asset = new TextAsset();
			asset.name = path;
			asset.text = File.ReadAllText(file);
			return asset;
		}
	}

	// kept in a file beside the build output, so that they outlast a run
	public class PlayerPrefs {
		private static string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
		private static Dictionary<string, string> values;

		private static string get(string key) {
			if (values == null) {
				values = new Dictionary<string, string>();
				if (File.Exists(file)) {
					foreach (string line in File.ReadAllLines(file)) {
						string[] pair = line.Split('\t');
						values[pair[0]] = pair[1];
					}
				}
			}
			string value;
			values.TryGetValue(key, out value);
			return value;
		}

		private static void set(string key, string value) {
			get(key);
			values[key] = value;
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> pair in values) {
				lines.Add(pair.Key + "\t" + pair.Value);
			}
			// Every set rewrites the whole file at once; Unity writes preferences on quit or on
			// PlayerPrefs.Save.
			File.WriteAllLines(file, lines);
		}

		public static int GetInt(string key, int defaultValue) {
			string value = get(key);
			return value == null ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
		}

		public static void SetInt(string key, int value) {
			set(key, value.ToString(CultureInfo.InvariantCulture));
		}

		public static float GetFloat(string key, float defaultValue) {
			string value = get(key);
			return value == null ? defaultValue : float.Parse(value, CultureInfo.InvariantCulture);
		}

		public static void SetFloat(string key, float value) {
			set(key, value.ToString(CultureInfo.InvariantCulture));
		}

		public static void DeleteAll() {
			values = new Dictionary<string, string>();
			File.Delete(file);
		}
	}

	public enum SystemLanguage {
		Arabic, Chinese, Czech, Danish, Dutch, English, Finnish, French, German, Greek, Hungarian,
		Italian, Japanese, Korean, Norwegian, Polish, Portuguese, Russian, Spanish, Swedish, Turkish
	}

	public class Application {
		// from the machine's culture; English where it names none of the enum
		public static SystemLanguage systemLanguage {
			get {
				SystemLanguage language;
				if (Enum.TryParse(CultureInfo.CurrentUICulture.EnglishName.Split(' ')[0], out language)) {
					return language;
				}
				return SystemLanguage.English;
			}
		}
	}

	public class Debug {
		public static void Log(object message) {
			Console.WriteLine(message);
		}

		internal static string number(float value) {
			return value.ToString("0.#", CultureInfo.InvariantCulture);
		}
	}
}
