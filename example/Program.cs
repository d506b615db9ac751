// The host's part: builds the Game scene that the Unity editor would hold, runs it, and turns
// typed lines into the calls that the scene's buttons and the engine's trigger make.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public static class Program {

	/// <summary>
	/// Builds and starts the scene with Load, then reads typed commands from the console until
	/// input ends or the application quits.
	/// </summary>
	public static void Main(){
		Load ();
		Run (Console.In);
	}

	public static void Load(){
		// The scene exists only as the BuildGame method registered under the name "Game", so
		// loading it by that name creates every object from code.
		SceneManager.RegisterScene ("Game", BuildGame);
		SceneManager.LoadScene ("Game");
		// Passes zero seconds, as Command does after every line, so game time has not moved when
		// the first command arrives.
		SceneManager.Pass (0);
	}

	// reads commands until their end or Quit
	public static void Run(TextReader input){
		// The quitting handler only sets a flag; the loop tests it before reading the next line,
		// so any lines after Quit are never read.
		bool quit = false;
		Action onQuit = () => quit = true;
		Application.quitting += onQuit;
		for (string line; !quit && (line = input.ReadLine ()) != null;) {
			Command (line);
		}
		// Unsubscribing keeps this closure from outliving the call, so a later Run starts with its
		// own flag.
		Application.quitting -= onQuit;
	}

	public static void Command(string line){
		// Splits into at most two parts: the first word and the rest of the line, so
		// "CreditsClicked true" gives the word "CreditsClicked" and the argument "true".
		string[] words = line.Trim ().Split (' ', 2, StringSplitOptions.RemoveEmptyEntries);
		string word = words.FirstOrDefault () ?? "";
		// A missing argument stays null, which Press reads as a call to a method with no
		// parameters.
		string arg = words.Length > 1 ? words [1] : null;
		// TryParse fails on a null or non-numeric argument, so such a "wait" line falls through to
		// the branches below.
		if (word == "wait" && double.TryParse (arg, out double seconds)) {
			SceneManager.Pass (seconds);
		} else if (word == "touch" && GameObject.FindGameObjectsWithTag (arg ?? "").FirstOrDefault () is GameObject thing) {
			GameObject.FindWithTag ("Player").SendMessage ("OnTriggerEnter", thing.GetComponent<Collider> ());
		} else if (word == "show") {
			Show ();
		} else if (!Press (word, arg)) {
			Console.WriteLine (word == "touch" ? "Nothing to touch: " + arg : "Unknown command: " + line);
		}
		// Runs even after an unknown command.
		SceneManager.Pass (0);
	}

	// a button calls a public method of a script of the scene, with its one argument
	static bool Press(string method, string arg){
		// Scripts are tried in the order FindObjectsOfType returns them, and only the first whose
		// method matches is called.
		foreach (var script in UnityEngine.Object.FindObjectsOfType<MonoBehaviour> ()) {
			// DeclaredOnly limits the search to methods of the script's own class, so methods it
			// inherits from MonoBehaviour cannot be pressed.
			var m = script.GetType ().GetMethod (method, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly);
			var p = m?.GetParameters ();
			// The parameter count must match: zero with no argument, exactly one with one.
			if (m != null && p.Length == (arg == null ? 0 : 1)) {
				object[] args;
				try {
					// The text is converted to the parameter's type, so "true" becomes a bool and
					// "maybe" throws a FormatException.
					args = arg == null ? null : new[]{ Convert.ChangeType (arg, p [0].ParameterType) };
				} catch (Exception e) when (e is FormatException || e is OverflowException) {
					// A failed conversion ends the search without trying other scripts, and
					// Command prints it as an unknown command.
					return false;
				}
				m.Invoke (script, args);
				return true;
			}
		}
		return false;
	}

	// what each active object shows or plays
	static void Show(){
		// Prints one line per Transform: the name, then any quoted texts, the shown sprite in
		// brackets, the names of playing clips and a sprite colour, and finally the game speed.
		foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform> ()) {
			var g = t.gameObject;
			string line = g.name;
			foreach (var text in g.GetComponents<Text> ()) {
				line += " \"" + text.text + "\"";
			}
			if (g.GetComponent<Image> ()?.overrideSprite is Sprite sprite) {
				line += " [" + sprite.name + "]";
			}
			foreach (var audio in g.GetComponents<AudioSource> ().Where (a => a.isPlaying)) {
				line += " plays " + audio.clip?.name;
			}
			if (g.GetComponent<SpriteRenderer> () is SpriteRenderer renderer) {
				line += " " + renderer.color;
			}
			Console.WriteLine (line);
		}
		Console.WriteLine ("speed " + Time.timeScale);
	}

	static GameObject Make(string name, GameObject parent = null, bool active = true){
		var g = new GameObject (name);
		// With no parent the object stays at the root of the scene.
		g.transform.SetParent (parent?.transform);
		// Objects created inactive are hidden panels until the game activates them.
		g.SetActive (active);
		return g;
	}

	static T Add<T>(string name, GameObject parent = null) where T : Component, new(){
		return Make (name, parent).AddComponent<T> ();
	}

	static Button MakeButton(string name, GameObject parent = null){
		var b = Add<Button> (name, parent);
		// The Image holds the sprite that is swapped on sound and effects buttons, and the tests
		// read it back.
		b.gameObject.AddComponent<Image> ();
		return b;
	}

	static GameObject Prefab(string tag){
		// Each template starts inactive, tagged with its own name, and carries the Collider that a
		// touch passes to the player.
		var g = Make (tag, null, false);
		g.tag = tag;
		g.AddComponent<Collider> ();
		return g;
	}

	static void BuildGame(){
		// Created first; the test setup destroys it before each new Load.
		Add<Text> ("Where");
		var go = Make ("Game");
		var game = go.AddComponent<Game> ();
		var language = go.AddComponent<LanguageController> ();
		// The first source plays music and the second is empty for effects, which is why the tests
		// check AudioSource [0] for music and [1] for the coin and death sounds.
		go.AddComponent<AudioSource> ().clip = new AudioClip ("menuMusic");
		go.AddComponent<AudioSource> ();
		game.musicGame = new AudioClip ("gameMusic");
		game.click = new AudioClip ("click");
		game.dieAudio = new AudioClip ("die");
		game.soundEnabled = new Sprite ("soundOn");
		game.soundDisabled = new Sprite ("soundOff");
		game.effectsEnabled = new Sprite ("effectsOn");
		game.effectsDisabled = new Sprite ("effectsOff");

		var menu = game.uiMenu = Make ("uiMenu");
		// The profile panel starts hidden under the menu and holds the player's name.
		game.profile = Make ("profile", menu, false);
		Add<Text> ("PlayerName", game.profile);
		game.PlayButton = MakeButton ("PlayButton", menu);
		language.Play = Add<Text> ("PlayLabel", game.PlayButton.gameObject);
		game.SingIn = MakeButton ("SignIn", menu);
		language.SignLabel = Add<Text> ("SignLabel", game.SingIn.gameObject);
		game.Credits = MakeButton ("Credits", menu);
		game.Shop = MakeButton ("Shop", menu);
		// These three renderers have colours that the tests read: white while signed in, black
		// while signed out.
		game.shop = Add<SpriteRenderer> ("shop", menu).gameObject;
		game.LeaderBoard = Add<SpriteRenderer> ("LeaderBoard", menu).gameObject;
		game.Trophies = Add<SpriteRenderer> ("Trophies", menu).gameObject;

		// These buttons sit at the root, outside the menu, so they stay findable while the menu is
		// hidden.
		game.sound = MakeButton ("sound");
		game.effects = MakeButton ("effects");
		game.Meters = MakeButton ("Meters");
		game.Score = Add<Text> ("Score", game.Meters.gameObject);
		game.Coins = MakeButton ("Coins");
		game.Coin = Add<Text> ("Coin", game.Coins.gameObject);

		// Every panel except the menu starts inactive.
		game.uiPlaying = Make ("uiPlaying", null, false);
		game.uiPause = Make ("uiPause", null, false);
		game.publicity = Make ("publicity", null, false);
		var dead = game.uiDead = Make ("uiDead", null, false);
		game.finalPointsScore = Add<Text> ("finalPointsScore", dead);
		game.finalCoinsScore = Add<Text> ("finalCoinsScore", dead);
		language.BestPointsScore = Add<Text> ("BestPointsScore", dead);
		language.BestCoinsScore = Add<Text> ("BestCoinsScore", dead);
		language.ShareMessage = Add<Text> ("ShareMessage", dead);
		game.uiCredits = Make ("uiCredits", null, false);
		game.uiShop = Make ("uiShop", null, false);
		game.NoAds = MakeButton ("NoAds", game.uiShop);
		game.NoAds.gameObject.AddComponent<IAPModal> ();

		var generator = Add<Generator> ("Generator");
		generator.cube = Prefab ("Cube");
		generator.coin = Prefab ("Coin");
		generator.magnet = Prefab ("Magnet");
		generator.thunder = Prefab ("Thunder");
		var player = Add<Player> ("Player");
		// The tag lets Command's touch find the player with FindWithTag.
		player.gameObject.tag = "Player";
		player.gameObject.AddComponent<Animator> ();
		player.coin = new AudioClip ("coin");

		Add<IAPManager> ("IAPManager");
		Add<Intersticial> ("Intersticial");
	}
}
