// Stand-in for the Unity engine: not the engine, only the members that the game's scripts,
// example/ and the tests call. It keeps the objects of the loaded scene and runs their scripts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	public class Object {
		public string name;

		/// <summary>
		/// The copy gets fresh components of the same types, with default field values and no
		/// children, unlike Unity, which clones field values and the whole hierarchy.
		/// </summary>
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			var o = original as GameObject;
			var g = new GameObject (o.name){ tag = o.tag };
			foreach (var c in o.GetComponents<Component> ().Where (c => !(c is Transform))) {
				g.AddComponent (c.GetType ());
			}
			g.transform.position = position;
			g.transform.rotation = rotation;
			return g as T;
		}

		/// <summary>
		/// Takes effect at once and works on GameObjects only, since a component fails the cast;
		/// Unity also accepts components and destroys at the end of the frame.
		/// </summary>
		public static void Destroy(Object o){
			var g = (GameObject)o;
			g.destroyed = true;
			GameObject.scene.Remove (g);
		}

		public static void DontDestroyOnLoad(Object o){
			((o as Component)?.gameObject ?? (GameObject)o).kept = true;
		}

		// the scripts or components of this type on the active objects, oldest first
		public static T[] FindObjectsOfType<T>() where T : Component {
			return GameObject.scene.Where (g => g.activeInHierarchy).SelectMany (g => g.GetComponents<T> ()).ToArray ();
		}
	}

	public sealed class GameObject : Object {
		internal static List<GameObject> scene = new List<GameObject> ();
		internal bool kept, destroyed;
		List<Component> components = new List<Component> ();
		public string tag = "Untagged";
		public Transform transform;
		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy { get{ return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public GameObject(string name){
			this.name = name;
			scene.Add (this);
			transform = AddComponent<Transform> ();
		}

		public T AddComponent<T>() where T : Component, new(){
			return (T)AddComponent (typeof(T));
		}

		public Component AddComponent(Type type){
			var c = (Component)Activator.CreateInstance (type);
			c.gameObject = this;
			components.Add (c);
			if (c is MonoBehaviour b) {
				// Awake and Start wait for the next Wake here, whereas Unity calls Awake inside
				// AddComponent on an active object.
				MonoBehaviour.born.Add (b);
			}
			return c;
		}

		public T GetComponent<T>(){
			return components.OfType<T> ().FirstOrDefault ();
		}

		public T[] GetComponents<T>(){
			return components.OfType<T> ().ToArray ();
		}

		public void SetActive(bool value){
			activeSelf = value;
		}

		/// <summary>
		/// A method that no script has is skipped silently here, where Unity by default logs an
		/// error for a missing receiver.
		/// </summary>
		public void SendMessage(string methodName, object value = null){
			if (destroyed) {
				return;
			}
			foreach (var b in GetComponents<MonoBehaviour> ()) {
				b.Call (methodName, value);
			}
		}

		public static GameObject Find(string name){
			return scene.FirstOrDefault (g => g.activeInHierarchy && g.name == name);
		}

		public static GameObject FindWithTag(string tag){
			return FindGameObjectsWithTag (tag).FirstOrDefault ();
		}

		public static GameObject[] FindGameObjectsWithTag(string tag){
			return scene.Where (g => g.activeInHierarchy && g.tag == tag).ToArray ();
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform { get{ return gameObject.transform; } }

		public T GetComponent<T>(){
			return gameObject.GetComponent<T> ();
		}

		public T[] GetComponents<T>(){
			return gameObject.GetComponents<T> ();
		}

		public void SendMessage(string methodName, object value = null){
			gameObject.SendMessage (methodName, value);
		}
	}

	public class MonoBehaviour : Component {
		class Invocation { public MonoBehaviour target; public string method; public double due, rate; }
		static List<Invocation> calls = new List<Invocation> ();
		static double clock;
		internal static List<MonoBehaviour> born = new List<MonoBehaviour> ();

		public void Invoke(string methodName, float time){
			InvokeRepeating (methodName, time, 0);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate){
			calls.Add (new Invocation { target = this, method = methodName, due = clock + time, rate = repeatRate });
		}

		public void CancelInvoke(string methodName){
			calls.RemoveAll (c => c.target == this && c.method == methodName);
		}

		// game time passes: the invokes due run in their order, and those of destroyed objects are dropped
		internal static void Tick(double gameSeconds){
			clock += gameSeconds;
			Invocation next;
			while ((next = calls.Where (c => c.due <= clock + 1e-9).OrderBy (c => c.due).FirstOrDefault ()) != null) {
				if (next.rate > 0 && !next.target.gameObject.destroyed) {
					next.due += next.rate;
				} else {
					calls.Remove (next);
				}
				if (!next.target.gameObject.destroyed) {
					next.target.Call (next.method);
				}
			}
		}

		// Awake on each new script, then Start
		internal static void Wake(){
			var scripts = born.ToArray ();
			born.Clear ();
			foreach (var b in scripts) {
				b.Call ("Awake");
			}
			foreach (var b in scripts) {
				b.Call ("Start");
			}
		}

		internal void Call(string methodName, object value = null){
			var m = GetType ().GetMethod (methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m != null) {
				var p = m.GetParameters ();
				m.Invoke (this, BindingFlags.DoNotWrapExceptions, null, p.Length == 0 ? null : new[]{ value ?? p [0].DefaultValue }, null);
			}
		}
	}

	public class Transform : Component {
		public Vector3 position;
		public Vector3 localScale = Vector3.one;
		public Quaternion rotation = Quaternion.identity;
		public Transform parent;

		/// <summary>
		/// Only the parent link changes here; Unity by default also adjusts the local position so
		/// the world position stays the same.
		/// </summary>
		public void SetParent(Transform p){
			parent = p;
		}
	}

	public struct Vector3 {
		public float x, y, z;
		public static Vector3 one { get{ return new Vector3 (1, 1, 1); } }

		public Vector3(float x, float y, float z){
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	public struct Quaternion {
		Vector3 euler;
		public static Quaternion identity { get{ return new Quaternion (); } }

		public static Quaternion Euler(Vector3 euler){
			return new Quaternion { euler = euler };
		}
	}

	public static class Random {
		static System.Random random = new System.Random ();

		public static void InitState(int seed){
			random = new System.Random (seed);
		}

		public static int Range(int min, int max){
			return random.Next (min, max);
		}

		/// <summary>
		/// NextDouble stays below 1, so max is never returned here, unlike Unity, whose float Range
		/// can return max.
		/// </summary>
		public static float Range(float min, float max){
			return min + (float)random.NextDouble () * (max - min);
		}
	}

	public static class Time {
		public static float timeScale = 1f;
	}

	public record struct Color(float r, float g, float b, float a) {
		public static Color black { get{ return new Color (0, 0, 0, 1); } }
		public static Color white { get{ return new Color (1, 1, 1, 1); } }

		public override string ToString(){
			// Black and white print as names here, unlike Unity, which prints every colour as RGBA
			// with fixed decimals.
			return this == black ? "black" : this == white ? "white" : $"RGBA({r}, {g}, {b}, {a})";
		}
	}

	public static class Debug {
		public static void Log(object message){
			Console.WriteLine (message);
		}
	}

	// kept in memory, as on a new device
	public static class PlayerPrefs {
		static Dictionary<string, int> values = new Dictionary<string, int> ();

		public static int GetInt(string key){
			return values.GetValueOrDefault (key);
		}

		public static void SetInt(string key, int value){
			values [key] = value;
		}

		public static void DeleteAll(){
			values.Clear ();
		}
	}

	public enum SystemLanguage { English, Spanish, Unknown }

	public static class Application {
		public static event Action quitting;

		public static SystemLanguage systemLanguage { get{
			string l = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
			return l == "es" ? SystemLanguage.Spanish : l == "en" ? SystemLanguage.English : SystemLanguage.Unknown;
		} }

		/// <summary>
		/// Only the quitting event is raised here; nothing closes, unlike a Unity player, which
		/// shuts down.
		/// </summary>
		public static void Quit(){
			quitting?.Invoke ();
		}

		// stands in for the browser
		public static void OpenURL(string url){
			Console.WriteLine ("Opening " + url);
		}
	}

	// blank placeholders for the art and sounds
	public class AudioClip : Object {
		public AudioClip(string name){
			this.name = name;
		}
	}

	public class Sprite : Object {
		public Sprite(string name){
			this.name = name;
		}
	}

	public class AudioSource : Component {
		public AudioClip clip;
		public float volume = 1f;
		public bool isPlaying { get; private set; }

		public void Play(){
			isPlaying = true;
		}

		public void Stop(){
			isPlaying = false;
		}

		public void Pause(){
			isPlaying = false;
		}
	}

	public class SpriteRenderer : Component {
		public Color color = Color.white;
	}

	public enum AnimatorUpdateMode { Normal, UnscaledTime }

	public class Animator : Component {
		public AnimatorUpdateMode updateMode;
	}

	public class Collider : Component {
	}

	public static class Social {
		public static SocialPlatforms.ISocialPlatform Active { get; set; }
		public static SocialPlatforms.ILocalUser localUser { get{ return Active.localUser; } }

		public static void ReportScore(long score, string board, Action<bool> callback){
			Active.ReportScore (score, board, callback);
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback){
			Active.ReportProgress (achievementID, progress, callback);
		}
	}
}

namespace UnityEngine.SocialPlatforms {

	public interface ILocalUser {
		string userName { get; }
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface IScore {
		string formattedValue { get; }
	}

	public interface ISocialPlatform {
		ILocalUser localUser { get; }
		void ReportScore(long score, string board, Action<bool> callback);
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ShowLeaderboardUI();
		void ShowAchievementsUI();
	}
}

namespace UnityEngine.UI {

	public class Text : Component {
		public string text = "";
		public Color color = Color.black;
	}

	public class Image : Component {
		public Sprite overrideSprite;
	}

	public class Button : Component {
		public Image image { get{ return GetComponent<Image> (); } }
	}
}

namespace UnityEngine.SceneManagement {

	public static class SceneManager {
		static Dictionary<string, Action> scenes = new Dictionary<string, Action> ();
		static string pending;
		const double FRAME = 0.02;

		// loads at the end of the current frame
		public static void LoadScene(string name){
			pending = name;
		}

		// what Unity lacks: a scene built in code, registered by name
		public static void RegisterScene(string name, Action build){
			scenes [name] = build;
		}

		// what Unity lacks: seconds pass in small frames, each running the invokes due and a pending load
		public static void Pass(double seconds){
			do {
				double frame = Math.Min (seconds, FRAME);
				seconds -= frame;
				MonoBehaviour.Tick (frame * Time.timeScale);
				if (pending != null) {
					Load ();
				}
			} while (seconds > 1e-9);
		}

		static void Load(){
			string name = pending;
			pending = null;
			foreach (var g in GameObject.scene.Where (g => !g.kept).ToArray ()) {
				Object.Destroy (g);
			}
			scenes [name] ();
			MonoBehaviour.Wake ();
		}
	}
}
