/*
 * Plays the scene through the same text lines a user types, via Program.Command, and checks its
 * objects, PlayerPrefs, leaderboard and console output. The constructor clears what the last test
 * left: the previous scene's first object, the saved values, the sign-in and store state, the
 * speed and the random seed. It then sends the console to a fresh writer and loads the scene
 * again. The helpers look everything up by name or tag at the moment they are called, so they
 * always see the scene of the current test.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

// Each test plays the Game scene that example/ builds, from a clean start: a new device, player and store.
public class JobTests {
	StringWriter output = new StringWriter ();

	public JobTests(){
		// Find returns one object at a time, so the loop repeats until no object named "Where" is
		// left.
		for (GameObject w; (w = GameObject.Find ("Where")) != null;) {
			UnityEngine.Object.Destroy (w);
		}
		PlayerPrefs.DeleteAll ();
		PlayGamesPlatform.Instance.Reset ();
		UnityPurchasing.Reset ();
		Time.timeScale = 1;
		// The fixed seed makes the random lanes and coin tosses the same in every test.
		UnityEngine.Random.InitState (1);
		Console.SetOut (output);
		Program.Load ();
	}

	static void Do(params string[] lines){
		foreach (var line in lines) {
			Program.Command (line);
		}
	}

	/// <summary>
	/// Looked up afresh on each use, because each Load builds a new Game.
	/// </summary>
	static Game game { get{ return GameObject.Find ("Game").GetComponent<Game> (); } }
	static string Text(string name){ return GameObject.Find (name).GetComponent<Text> ().text; }
	/// <summary>
	/// GameObject.Find skips inactive objects, so a panel that was built inactive counts as not
	/// shown.
	/// </summary>
	static bool Shown(string name){ return GameObject.Find (name) != null; }
	static string Sprite(Button b){ return b.image.overrideSprite.name; }
	static int Count(string tag){ return GameObject.FindGameObjectsWithTag (tag).Length; }

	static string Kept(string board){
		string kept = null;
		// Kept gets a value only if the callback runs before LoadScores returns; otherwise it
		// returns null.
		PlayGamesPlatform.Instance.LoadScores (board, LeaderboardStart.PlayerCentered, 1, LeaderboardCollection.Public, LeaderboardTimeSpan.AllTime, data => kept = data.PlayerScore.formattedValue);
		return kept;
	}

	[Fact]
	public void StartUpSignsInAndShowsRecords(){
		Assert.Equal (Environment.UserName, Text ("PlayerName"));
		Assert.Equal (Color.white, game.shop.GetComponent<SpriteRenderer> ().color);
		Assert.True (game.AudioSource [0].isPlaying);
		// The leaderboard holds 1234 while the local record is empty; Day 0 and an odd Sound count
		// of 1 are set before the menu is shown again.
		Social.ReportScore (1234, "LEADERBOARD_POINTS_ID", ok => { });
		PlayerPrefs.SetInt ("Day", 0);
		PlayerPrefs.SetInt ("Sound", 1);
		Do ("BackMenu");
		// The record comes back formatted as "1,234", and its digits give the 1234 that is saved
		// as points and shown as "1234 m".
		Assert.Equal ("1,234", Kept ("LEADERBOARD_POINTS_ID"));
		Assert.Equal ("1234 m", Text ("Score"));
		Assert.Equal (1234, PlayerPrefs.GetInt ("points"));
		// A press count of 1 is odd, so the sound switch shows as off and the menu music stops.
		Assert.Equal ("soundOff", Sprite (game.sound));
		Assert.False (game.AudioSource [0].isPlaying);
		PlayerPrefs.SetInt ("points", 5000);
		Do ("BackMenu");
		Assert.Equal ("5000 m", Text ("Score"));
		// a lower record on the leaderboard leaves the better one kept here
		PlayerPrefs.SetInt ("Day", 0);
		Do ("BackMenu");
		Assert.Equal ("5000 m", Text ("Score"));
	}

	[Fact]
	public void PlayCountsTheScore(){
		Do ("Play", "wait 10");
		// After ten seconds of play the score reads 10 m.
		Assert.Equal ("10 m", Text ("Score"));
		Assert.False (Shown ("uiMenu"));
		Assert.True (Shown ("uiPlaying") && Shown ("publicity"));
		Assert.Equal ("gameMusic", game.AudioSource [0].clip.name);
		Assert.Equal (GameState.Playing, game.GameState);
	}

	[Fact]
	public void SpeedRisesToTwoFallsToOneAndRisesAgain(){
		Do ("Play");
		// Takes 300 samples half a second apart, which covers 150 seconds of play.
		var speeds = Enumerable.Range (0, 300).Select (i => { Do ("wait 0.5"); return Time.timeScale; }).ToList ();
		int top = speeds.IndexOf (speeds.Max ());
		Assert.InRange (speeds.Max (), 1.99f, 2.01f);
		Assert.InRange (speeds.Skip (top).Min (), 0.99f, 1.11f);
		// SkipWhile drops the samples from the peak down to the low point; the rise after it must
		// pass 1.9 again.
		Assert.True (speeds.Skip (top).SkipWhile (s => s > 1.11f).Max () > 1.9f);
		// Neighbouring samples differ by at most about 0.1, so the speed changes in steps and
		// never jumps.
		Assert.All (speeds.Zip (speeds.Skip (1)), p => Assert.InRange (Math.Abs (p.First - p.Second), 0, 0.101f));
	}

	[Fact]
	public void GeneratorFillsTheLanes(){
		Do ("Play", "wait 60");
		var things = new[]{ "Cube", "Coin", "Magnet", "Thunder" }.SelectMany (GameObject.FindGameObjectsWithTag);
		// Every spawned object stands in one of three lanes, at x = -2, 0 or 2.
		Assert.All (things, g => Assert.Contains (g.transform.position.x, new[]{ -2f, 0f, 2f }));
		Assert.True (Count ("Cube") >= 60 && Count ("Coin") > 0);
		Assert.True (Count ("Magnet") >= 2 && Count ("Thunder") >= 1);
	}

	[Fact]
	public void FastRowsLeaveTheFirstFreeLaneToTheCoin(){
		Do ("Play");
		Time.timeScale = 1.8f;
		Do ("wait 0.6");
		float cube = GameObject.FindWithTag ("Cube").transform.position.x;
		// If the cube took lane -2, the coin goes to lane 0; if the cube took 0 or 2, the coin
		// goes to -2.
		Assert.Equal (cube == -2 ? 0 : -2, GameObject.FindWithTag ("Coin").transform.position.x);
	}

	[Fact]
	public void CoinIsCountedAndRemoved(){
		Do ("Play", "wait 5");
		int coins = Count ("Coin");
		// The touch reaches the player as a trigger: the counter shows 1, one coin is gone, and
		// the effects source plays the coin clip.
		Do ("touch Coin");
		Assert.Equal ("1", Text ("Coin"));
		Assert.Equal (coins - 1, Count ("Coin"));
		Assert.Equal ("coin", game.AudioSource [1].clip.name);
	}

	[Fact]
	public void PauseFreezesTheRun(){
		Do ("Play", "wait 6");
		// The speed is saved here, and the second Pause must bring back exactly this value.
		float speed = Time.timeScale;
		Do ("Pause", "wait 10");
		// With the speed at 0, ten more seconds add nothing, so the score stays at 6 m.
		Assert.Equal ("6 m", game.Score.text);
		Assert.Equal (0, Time.timeScale);
		Assert.True (Shown ("uiPause"));
		Assert.False (Shown ("sound") || game.AudioSource [0].isPlaying);
		Do ("Pause", "wait 1");
		Assert.Equal (speed, Time.timeScale);
		Assert.Equal ("7 m", game.Score.text);
		Assert.True (game.AudioSource [0].isPlaying);
	}

	[Fact]
	public void CubeEndsTheRun(){
		// One coin and three seconds of play, then a cube ends the run.
		Do ("Play", "wait 3", "touch Coin", "touch Cube");
		Assert.True (Shown ("uiDead"));
		Assert.Equal ("3 m", Text ("finalPointsScore"));
		Assert.Equal ("1", Text ("finalCoinsScore"));
		Assert.Equal ("New record!", Text ("BestPointsScore"));
		Assert.Equal ("I ran 3 m. Can you beat me?", Text ("ShareMessage"));
		Assert.Equal ("die", game.AudioSource [1].clip.name);
		Assert.Equal (0, Count ("Cube") + Count ("Coin"));
		Do ("wait 2");
		// Two seconds after death the speed is still 0 and the final score is unchanged.
		Assert.Equal (0, Time.timeScale);
		Assert.Equal ("3 m", Text ("finalPointsScore"));
	}

	[Fact]
	public void RecordsUnlockTheirAchievements(){
		Do ("Play", "wait 1.5");
		// Sets the results directly: 26 coins and 150 m are enough to unlock the achievements for
		// 25 coins and 75 m.
		game.score = 150;
		game.coin = 26;
		Do ("touch Cube", "TrophiesClicked");
		Assert.Contains ("Achievements: ACHIEVEMENT_COINS_25_ID, ACHIEVEMENT_METERS_75_ID" + Environment.NewLine, output.ToString ());
		Assert.Equal ("150", Kept ("LEADERBOARD_POINTS_ID"));
		// A second, shorter run of 2 m leaves both bests and the leaderboard at 150.
		Do ("BackMenu", "Play", "wait 2", "touch Cube");
		Assert.Equal ("Best: 150 m", Text ("BestPointsScore"));
		Assert.Equal ("Best: 26", Text ("BestCoinsScore"));
		Assert.Equal (150, PlayerPrefs.GetInt ("points"));
		Assert.Equal ("150", Kept ("LEADERBOARD_POINTS_ID"));
	}

	[Fact]
	public void RestartStartsARunByItself(){
		// RestartGame starts a new run without Play, and its score counts from zero to 2 m.
		Do ("Play", "wait 3", "touch Cube", "wait 1", "RestartGame", "wait 2");
		Assert.True (Shown ("uiPlaying"));
		Assert.Equal ("2 m", Text ("Score"));
	}

	[Fact]
	public void BackMenuShowsTheMenu(){
		Do ("Play", "wait 3", "touch Cube", "wait 1", "BackMenu", "wait 2");
		Assert.True (Shown ("uiMenu"));
		// Leaving the death panel brings the speed back to 1, and the menu shows the last run's 3
		// m.
		Assert.Equal (1, Time.timeScale);
		Assert.Equal ("3 m", Text ("Score"));
	}

	[Fact]
	public void SwitchesCountTheirPressesAndAreSaved(){
		// Switches count their presses: sound goes 0 on, 1 off, 2 on; effects go to 1, which is
		// off.
		Do ("ChangeSound");
		Assert.Equal ("soundOff", Sprite (game.sound));
		Assert.False (game.AudioSource [0].isPlaying);
		Do ("ChangeSound", "ChangeEffects");
		Assert.Equal ("soundOn", Sprite (game.sound));
		Assert.True (game.AudioSource [0].isPlaying);
		Assert.Equal ("effectsOff", Sprite (game.effects));
		Assert.Equal (2, PlayerPrefs.GetInt ("Sound"));
		Do ("BackMenu", "Play", "wait 2", "touch Coin");
		Assert.Equal ("effectsOff", Sprite (game.effects));
		// With effects off, touching a coin does not start the effects source.
		Assert.False (game.AudioSource [1].isPlaying);
	}

	[Fact]
	public void SignOutAndIn(){
		// Reports 40 coins before signing out; the Coin text shows 40 again after signing back in.
		Social.ReportScore (40, "LEADERBOARD_COINS_ID", ok => { });
		// Play while signed out leaves the menu on screen.
		Do ("Sign", "Play");
		Assert.Equal ("...", Text ("PlayerName"));
		Assert.Equal ("Sign in", Text ("SignLabel"));
		Assert.Equal (Color.black, game.Trophies.GetComponent<SpriteRenderer> ().color);
		Assert.True (Shown ("uiMenu"));
		Do ("Sign");
		Assert.Equal (Environment.UserName, Text ("PlayerName"));
		Assert.Equal ("Log out", Text ("SignLabel"));
		Assert.Equal ("40", Text ("Coin"));
		Assert.Equal (Color.white, game.Trophies.GetComponent<SpriteRenderer> ().color);
	}

	[Fact]
	public void LeaderboardsAndAchievementsOnlyWhileSignedIn(){
		Do ("Play", "wait 2", "touch Cube", "RankingClicked", "TrophiesClicked");
		Assert.Contains ("Leaderboard LEADERBOARD_POINTS_ID: 2", output.ToString ());
		Assert.Contains ("Achievements:", output.ToString ());
		Do ("BackMenu", "Sign");
		var before = output.ToString ();
		Do ("RankingClicked", "TrophiesClicked");
		// Once signed out, ranking and trophies print nothing more.
		Assert.Equal (before, output.ToString ());
	}

	[Fact]
	public void CreditsAndShopPanels(){
		// Press turns the text "true" or "false" into the method's bool parameter.
		Do ("CreditsClicked true");
		Assert.True (Shown ("uiCredits"));
		Assert.False (Shown ("PlayButton"));
		Do ("CreditsClicked false", "ShopSClicked true");
		Assert.True (Shown ("uiShop") && Shown ("NoAds"));
		Assert.False (Shown ("uiCredits") || Shown ("Shop"));
		Do ("ShopSClicked false");
		Assert.True (Shown ("PlayButton") && Shown ("Shop"));
		Do ("CreditsClicked maybe");
		Assert.Contains ("Unknown command: CreditsClicked maybe", output.ToString ());
	}

	[Fact]
	public void NoAdsIsRefusedUnlessTheStoreApproves(){
		Do ("ShopSClicked true", "NoAds");
		// Without approval the store refuses the purchase and the publicity value stays 0.
		Assert.Contains ("OnPurchaseFailed", output.ToString ());
		Assert.Equal (0, PlayerPrefs.GetInt ("publicity"));
		UnityPurchasing.ApproveNextPurchase ();
		Do ("NoAds", "ShopSClicked false", "ShopSClicked true");
		// An approved purchase saves -1, and reopening the shop hides the NoAds button.
		Assert.Equal (-1, PlayerPrefs.GetInt ("publicity"));
		Assert.False (Shown ("NoAds"));
		Do ("Play", "wait 2", "touch Cube", "wait 2");
		Assert.False (Shown ("publicity"));
		// the same run as InterstitialAfterARun, which shows an ad
		Assert.DoesNotContain ("Interstitial", output.ToString ());
		PlayerPrefs.SetInt ("publicity", 0);
		Do ("BackMenu");
		// Going back to the menu writes -1 again after the saved value was cleared.
		Assert.Equal (-1, PlayerPrefs.GetInt ("publicity"));
	}

	[Fact]
	public void InterstitialAfterARun(){
		Do ("Play", "wait 2", "touch Cube", "wait 2");
		// After a run and two more seconds, the prepared interstitial is printed with its ad unit
		// and test devices.
		Assert.Contains ("Interstitial ad YOUR_INTERSTITIAL_AD_UNIT_ID (test devices: TEST_DEVICE_ID_1, TEST_DEVICE_ID_2)", output.ToString ());
	}

	[Fact]
	public void QuitEndsTheProgramAndLinksOpen(){
		// Quit stops the reading, so the Play on the next line never runs and the menu stays
		// shown.
		Program.Run (new StringReader ("OpenWeb https://example.org\nQuit\nPlay\n"));
		Assert.Contains ("Opening https://example.org", output.ToString ());
		Assert.True (Shown ("uiMenu"));
	}

	[Fact]
	public void SpanishTexts(){
		var culture = CultureInfo.CurrentCulture;
		// The current culture selects the Spanish texts; the finally block restores the old
		// culture so later tests see English.
		CultureInfo.CurrentCulture = new CultureInfo ("es-ES");
		try {
			Do ("BackMenu", "Play", "wait 2", "touch Cube");
			Assert.Equal ("¡Nuevo récord!", Text ("BestPointsScore"));
			Assert.Equal ("He corrido 2 m. ¿Puedes superarme?", Text ("ShareMessage"));
			Do ("BackMenu");
			Assert.Equal ("Jugar", Text ("PlayLabel"));
			Assert.Equal ("Cerrar sesión", Text ("SignLabel"));
		} finally {
			CultureInfo.CurrentCulture = culture;
		}
	}
}
