/*
 * Runs one play session from menu to game over. Start restores the saved sound settings and
 * records and signs in to Google Play Games. Play switches the UI to the playing layout and starts
 * the Generator, the score timer and the speed timer. Finish stops them, freezes time and compares
 * the run with the saved records, then reports new ones to leaderboards and achievements. Records,
 * audio counters and the ad flag are kept through Util.SaveInfo/GetInfo keys. A restart reloads
 * the Game scene with the Where text set, and that makes Start call Play at once.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using GooglePlayGames;
using GooglePlayGames.BasicApi;


public class Game : MonoBehaviour {

	/// <summary>
	/// Set to Playing, Paused or Ended here and read by other components through the GameState
	/// property.
	/// </summary>
	GameState gameState;
	public GameState GameState {get{return gameState;}}

	public GameObject uiMenu;
	public GameObject uiDead;
	public GameObject uiPlaying;
	public GameObject uiPause;
	public GameObject uiShop;
	public GameObject uiCredits;

	/// <summary>
	/// Label found in Awake. Its text carries a restart across the scene reload: when it is
	/// non-empty, Start begins a run immediately.
	/// </summary>
	Text where;

	bool paused;
	/// <summary>
	/// Time scale in effect when Pause froze time, so resuming brings back the ramped speed and not
	/// 1.
	/// </summary>
	float timeScaledBeforePause;

	/// <summary>
	/// Direction of the speed ramp in GameTimeScale: false while climbing toward SCALE_MAX_LIMIT,
	/// true while falling back toward 1.
	/// </summary>
	bool scaleLimit = false;
	const float SCALE_MAX_LIMIT = 2f;
	float scaleIncr = 0.1f;

	public Button Meters;
	public Button Coins;
	public Text Score;
	public Text Coin;

	int scoreKey;
	int _score;
	/// <summary>
	/// Held XORed with a key drawn anew on every assignment, and the getter XORs it back. Example:
	/// setting 5 with key 3 stores 6, and 6 ^ 3 gives 5. The raw field equals the score only when
	/// the key drawn is 0.
	/// </summary>
	public int score
	{
		get{
			return _score ^ scoreKey;
		}
		set{
			scoreKey = UnityEngine.Random.Range(0, int.MaxValue);
			_score = value ^ scoreKey;
		}
	}
	int coinKey;
	int _coin;
	/// <summary>
	/// Same XOR-with-fresh-key storage as score.
	/// </summary>
	public int coin
	{
		get{
			return _coin ^ coinKey;
		}
		set{
			coinKey = UnityEngine.Random.Range(0, int.MaxValue);
			_coin = value ^ coinKey;
		}
	}

	/// <summary>
	/// All AudioSources on this object. Index 0 plays music and index 1 plays effects, matching the
	/// index that Change receives.
	/// </summary>
	AudioSource[] audiosource;
	public AudioSource[] AudioSource{get{return audiosource;}}

	public AudioClip musicGame;
	public AudioClip click;
	public AudioClip dieAudio;

	public Button sound;
	public Sprite soundEnabled;
	public Sprite soundDisabled;

	/// <summary>
	/// Saved sound counter. Util.CheckPar on it decides whether music is on, so ChangeSound toggles
	/// it by incrementing rather than flipping a bool.
	/// </summary>
	int counter;
	public int Counter{get{return counter;}}
	public Button effects;
	public Sprite effectsEnabled;
	public Sprite effectsDisabled;

	int counterEffects;
	public int CounterEffects{get{return counterEffects;}}

	public Text finalPointsScore;
	public Text finalCoinsScore;

	public GameObject profile;
	public Button Credits;
	public Button SingIn;
	public Button Shop;
	public Button PlayButton;
	public GameObject Trophies;
	public GameObject shop;
	public GameObject LeaderBoard;
	public Button NoAds;

	/// <summary>
	/// Activates Play Games before Start runs, so the Social.localUser calls in Start go through
	/// that platform.
	/// </summary>
	void Awake(){
		where = GameObject.Find ("Where").GetComponent<Text> ();
		PlayGamesPlatform.DebugLogEnabled = false;
		PlayGamesPlatform.Activate ();
	}

	// Use this for initialization
	void Start () {
		// Day of the month from the local clock. Records are refetched from the leaderboards only
		// when it is greater than the saved Day.
		int day = int.Parse(System.DateTime.Now.ToString ("dd"));
		bool newDay = day > Util.GetInfo ("Day");
		if (newDay) {
			Util.SaveInfo (day, "Day");
		}

		SetColors (Color.black);
		profile.SetActive (true);
		// Authentication is asynchronous. Its callback later sets the player name, the sign-in
		// text and the icon colours (white when signed in, black otherwise), overriding the black
		// set above.
		Social.localUser.Authenticate ((bool success) => {
			if (newDay && success) {
				LoadPersonalRecords (Score, "LEADERBOARD_POINTS_ID", "points");
				LoadPersonalRecords (Coin, "LEADERBOARD_COINS_ID", "coins");

				SetColors (Color.white);
			}
			if (success) {
				PlayerName (Social.localUser.userName);
				GetComponent<LanguageController> ().SendMessage ("SignInLogOut", false);
				SetColors (Color.white);
			} else {
				PlayerName ("...");
				GetComponent<LanguageController> ().SendMessage ("SignInLogOut", true);
				SetColors (Color.black);
			}
		});
		// On a day already seen, the locally saved records are shown without waiting for the
		// network.
		if (!newDay) {
			SetLocalsScore ();
		}
		audiosource = GetComponents<AudioSource> ();
		counter = Util.GetInfo ("Sound");
		counterEffects = Util.GetInfo ("Effects");

		// Restores the sound button sprite, and starts menu music only when the saved counter
		// reads as on.
		bool isOn = Util.CheckPar (counter);
			sound.image.overrideSprite = isOn ? soundEnabled : soundDisabled;
			if (isOn) {
				audiosource [0].Play ();
		}
		isOn = Util.CheckPar (counterEffects);
			effects.image.overrideSprite = isOn ? effectsEnabled : effectsDisabled;
		// The text is non-empty only after RestartGame, so a restart skips the menu.
		if (where.text != string.Empty) {
			Play ();
		}
	}

	void SetLocalsScore(){
		Score.text = Util.GetInfo ("points") + " m";
		Coin.text = "" + Util.GetInfo ("coins");
	}

	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Starts a run only when signed in to Play Games, so otherwise the button does nothing. The
	/// publicity object is shown unless the saved value is negative, which IAPManager stores after
	/// the no-ads purchase.
	/// </summary>
	public void Play(){
		if (auth()) {
			SetSettingsPlay ();
			if (Util.GetInfo ("publicity") >= 0) {
				publicity.SetActive (true);
			}
		}
	}
	/// <summary>
	/// Source 0 is stopped before its clip is swapped from menu music to game music.
	/// </summary>
	void SetSettingsPlay(){
		StartScore ();
		setTimeScale ();
		uiMenu.SetActive (false);
		uiPlaying.SetActive (true);
		GameObject.Find ("Generator").GetComponent<Generator>().SendMessage("StartGenerator");
		GameObject.FindWithTag ("Player").GetComponent<Player> ().SendMessage ("SetAudioSource");
		gameState = GameState.Playing;
		audiosource [0].Stop ();
		audiosource [0].clip = musicGame;
		Util.ExecuteMusic (audiosource [0], audiosource [0].clip, counter, 0.7f);
	}

	/// <summary>
	/// Shows the starting value and then adds a point every second. InvokeRepeating runs on scaled
	/// time, so the speed ramp also speeds up scoring and a pause stops it.
	/// </summary>
	void StartScore(){
		Score.text = score + " m";
		Coin.text = "" + score;
		InvokeRepeating ("UpdateScore", 1, 1);
	}
	void UpdateScore(){
		// Caps at 99999. Once that is reached it adds 0, but the value is still re-keyed on each
		// assignment.
		score += score >= 99999 ? 0 : 1;
		Score.text =  "" + score + " m";
	}

	/// <summary>
	/// Toggles pause. While paused, time scale is 0 and the Animator goes back to scaled time so
	/// the player animation freezes too. Resuming switches it to unscaled time and restores the
	/// saved scale.
	/// </summary>
	public void Pause(){
		ExecuteEffect ();
		gameState = paused ? GameState.Playing : GameState.Paused;
		paused = !paused;

		uiPause.SetActive (paused);
		uiPlaying.SetActive (!paused);
		HideButtons (!paused);

		if (paused) {
			GameObject.FindWithTag ("Player").GetComponent<Animator> ().updateMode = AnimatorUpdateMode.Normal;
			audiosource [0].Pause ();
			// Read before time scale is zeroed below, so resume can restore it.
			timeScaledBeforePause = Time.timeScale;
		} else {
			GameObject.FindWithTag ("Player").GetComponent<Animator> ().updateMode = AnimatorUpdateMode.UnscaledTime;
			audiosource [0].Play ();
		}
		Time.timeScale = paused ? 0 : timeScaledBeforePause;
	}

	public void Finish(){
		EndGame ();
	}

	/// <summary>
	/// Stops the score and speed timers, clears the field through the Generator, swaps to the dead
	/// UI and freezes time one second later. ManagePoints runs before the final labels are written
	/// because it either saves a new record or appends the old one to the best-score labels.
	/// </summary>
	void EndGame(){
		GetComponent<LanguageController> ().ChangeShareMessage (score);
		audiosource [0].Stop ();
		Util.ExecuteMusic (audiosource [1], dieAudio, counterEffects, 0.5f);
		CancelInvoke ("GameTimeScale");
		CancelInvoke ("UpdateScore");
		Invoke ("StopGame", 1);
		GameObject.Find ("Generator").GetComponent<Generator>().SendMessage("CancelGenerator", true);
		uiPlaying.SetActive (false);
		uiDead.SetActive (true);
		HideButtons (false);
		gameState = GameState.Ended;
		ManagePoints ();
		finalPointsScore.text = score.ToString () + " m";
		finalCoinsScore.text = coin.ToString ();
		Invoke ("ShowIntersticial",1);
	}


	/// <summary>
	/// Shows an interstitial only when Util.Random0to1(0) returns more than 0 and the publicity
	/// value has not gone negative.
	/// </summary>
	void ShowIntersticial(){
		if (Util.Random0to1 (0) > 0 && Util.GetInfo ("publicity") >= 0) {
			EasyGoogleMobileAds.GetInterstitialManager().ShowInterstitial();
		}
	}

	/// <summary>
	/// Pause and game over hide these four in-game buttons together.
	/// </summary>
	void HideButtons(bool state){
		sound.gameObject.SetActive (state);
		effects.gameObject.SetActive (state);
		Meters.gameObject.SetActive (state);
		Coins.gameObject.SetActive (state);
	}
	public void StopGame(){
		Time.timeScale = 0f;
	}

	/// <summary>
	/// BackMenu clears Where and requests the reload. LoadScene completes on the next frame, so the
	/// text set afterwards still counts, and DontDestroyOnLoad carries it into the new scene, where
	/// Start sees it and calls Play.
	/// </summary>
	public void RestartGame(){
		BackMenu ();
		where.text = "restart";
		GameObject.DontDestroyOnLoad (where);
	}

	public void BackMenu(){
		ExecuteEffect (); 
		where.text = string.Empty;
		// Time.timeScale is global and outlasts a scene load, so the 0 left by StopGame or Pause
		// must be reset here.
		Time.timeScale = 1f;
		SceneManager.LoadScene ("Game");
	}

	void setTimeScale(){
		InvokeRepeating ("GameTimeScale", 5, 5);
	}
	/// <summary>
	/// Called every 5 seconds of play. The scale climbs by 0.1 until it reaches about 2, then falls
	/// by 0.1 per call. When a step brings it to 1 or below, the step is added back and climbing
	/// resumes. From 1.0 it reaches about 2 after ten calls.
	/// </summary>
	void GameTimeScale(){
		if (!scaleLimit && Time.timeScale >= SCALE_MAX_LIMIT) {
			Time.timeScale -= scaleIncr;
			scaleLimit = true;
		} else if(scaleLimit && Time.timeScale < SCALE_MAX_LIMIT) {
			Time.timeScale -= scaleIncr;
			if (Time.timeScale <= 1) {
				scaleLimit = !scaleLimit;
				Time.timeScale += scaleIncr;
			}
		} else{
			Time.timeScale += scaleIncr;
		}
	}

	public void ChangeSound(){
		counter++;
		Change (counter, sound, 0, "Sound");
	}

	public void ChangeEffects(){
		ExecuteEffect ();
		counterEffects++;
		Change (counterEffects, effects, 1, "Effects");
	}

	/// <summary>
	/// Serves both toggles. index picks the AudioSource and, through Util.CheckPar(index), the
	/// sound or effects sprite pair. The new counter is saved under nameSave so that Start restores
	/// it.
	/// </summary>
	void Change(int c, Button b, int index, string nameSave){
		bool isOn = Util.CheckPar (c);
		bool isSound = Util.CheckPar (index);
		b.image.overrideSprite = isOn ? isSound ? soundEnabled : effectsEnabled : isSound ? soundDisabled : effectsDisabled;
		if (isOn) {
			audiosource [index].Play ();
		} else {
			audiosource [index].Stop ();
		}
		Util.SaveInfo (c, nameSave);
	}

	public void ExecuteEffect(){
		// The click plays on source 1 with the effects counter, the same pair the death sound
		// uses.
		Util.ExecuteMusic (audiosource [1], click, counterEffects, 0.3f);
	}

	public void Quit(){
		Application.Quit ();
	}

	public void OpenWeb(string url){
		Application.OpenURL (url);
	}

	/// <summary>
	/// isCoin chooses the achievement set and drops the " m" suffix that points carry.
	/// </summary>
	void ManagePoints(){
		ManageIndividual ("points", score, "NewPointsRecord", "LEADERBOARD_POINTS_ID", GetComponent<LanguageController> ().BestPointsScore, false);
		ManageIndividual ("coins", coin, "NewCoinsRecord", "LEADERBOARD_COINS_ID", GetComponent<LanguageController> ().BestCoinsScore, true);
	}

	/// <summary>
	/// A value strictly above the saved record triggers the new-record message, a leaderboard
	/// report, achievement checks and a local save. A tie or lower value instead appends the saved
	/// record to t. Example: saved 120 and run 80 appends "120 m" to the best-points label.
	/// </summary>
	void ManageIndividual(string whatLocal, int what, string mess, string idWhatRanking, Text t, bool isCoin){
		int record =  Util.GetInfo (whatLocal);
		if (what > record) {
			GetComponent<LanguageController> ().SendMessage (mess);
			PointsRankingGooglePlay (what, idWhatRanking);
			if (isCoin) {
				TrophiesCoinsRankingGooglePlay (what);
			} else {
				TrophiesMetersRankingGooglePlay (what);
			}
			Util.SaveInfo (what, whatLocal);
		} else {
			t.text += record + (isCoin ? string.Empty : " m");
		}
	}

	public bool auth(){
		return Social.localUser.authenticated;
	}

	/// <summary>
	/// Toggles the Play Games session. Signing out resets the name to "..." and the icons to black.
	/// A successful sign-in pulls both leaderboard records.
	/// </summary>
	public void Sign(){
		if (auth()) {
			PlayGamesPlatform.Instance.SignOut ();
			PlayerName ();
			GetComponent<LanguageController> ().SendMessage ("SignInLogOut", true);
			SetColors (Color.black);
		} else {
			Social.localUser.Authenticate ((bool success) => {
				if (success) {
					PlayerName (Social.localUser.userName);
					GetComponent<LanguageController> ().SendMessage ("SignInLogOut", false);
					LoadPersonalRecords (Score, "LEADERBOARD_POINTS_ID", "points");
					LoadPersonalRecords (Coin, "LEADERBOARD_COINS_ID", "coins");
					SetColors (Color.white);
				} else {
					SetColors (Color.black);
				}
			});
		}
	}

	void PlayerName(string name = "..."){
		GameObject.Find ("PlayerName").GetComponent<Text> ().text = name;
	}

	void SetColors(Color c){
		shop.GetComponent<SpriteRenderer> ().color = c;
		LeaderBoard.GetComponent<SpriteRenderer> ().color = c;
		Trophies.GetComponent<SpriteRenderer> ().color = c;
		GetComponent<LanguageController> ().Play.color = c;
	}

	/// <summary>
	/// Fetches the player's own all-time public leaderboard entry, saves the higher of it and the
	/// local record, and then shows the saved value. Example: leaderboard 300 and local 450 keeps
	/// 450 and shows "450 m" in points mode.
	/// </summary>
	void LoadPersonalRecords(Text t, string id, string mode){
		PlayGamesPlatform.Instance.LoadScores(id,
			LeaderboardStart.PlayerCentered,
			1,
			LeaderboardCollection.Public,
			LeaderboardTimeSpan.AllTime, (LeaderboardScoreData data) => {
				t.text = "" + data.PlayerScore.formattedValue;
				Util.SaveInfo(Math.Max(Util.StringToInt(t.text), Util.GetInfo(mode)),mode);
				t.text = Util.GetInfo (mode) + (mode == "points" ? " m" : string.Empty);
			});
	}

	void PointsRankingGooglePlay(int what, string id){
		Social.ReportScore (what, id, (bool success) => {
		});
	}

	/// <summary>
	/// Each threshold is a separate strict greater-than, so 301 meters unlocks the 75, 150 and 300
	/// achievements in one call. It runs only on a new personal record.
	/// </summary>
	void TrophiesMetersRankingGooglePlay(int what){
		if (what > 75) {
			Social.ReportProgress ("ACHIEVEMENT_METERS_75_ID", 100.0, (bool success) => {
			});
		}
		if (what > 150) {
			Social.ReportProgress ("ACHIEVEMENT_METERS_150_ID", 100.0, (bool success) => {
			});
		}
		if (what > 300) {
			Social.ReportProgress ("ACHIEVEMENT_METERS_300_ID", 100.0, (bool success) => {
			});
		}
		if (what > 600) {
			Social.ReportProgress ("ACHIEVEMENT_METERS_600_ID", 100.0, (bool success) => {
			});
		}
		if (what > 1200) {
			Social.ReportProgress ("ACHIEVEMENT_METERS_1200_ID", 100.0, (bool success) => {
			});
		}
	}
	/// <summary>
	/// Same scheme for coins: 60 unlocks the 25 and 50 achievements.
	/// </summary>
	void TrophiesCoinsRankingGooglePlay(int what){
		if (what > 25) {
			Social.ReportProgress ("ACHIEVEMENT_COINS_25_ID", 100.0, (bool success) => {
			});
		}
		if (what > 50) {
			Social.ReportProgress ("ACHIEVEMENT_COINS_50_ID", 100.0, (bool success) => {
			});
		}
		if (what > 100) {
			Social.ReportProgress ("ACHIEVEMENT_COINS_100_ID", 100.0, (bool success) => {
			});
		}
		if (what > 200) {
			Social.ReportProgress ("ACHIEVEMENT_COINS_200_ID", 100.0, (bool success) => {
			});
		}
		if (what > 500) {
			Social.ReportProgress ("ACHIEVEMENT_COINS_500_ID", 100.0, (bool success) => {
			});
		}
	}

	/// <summary>
	/// Ad object that Play shows unless the saved publicity value is negative.
	/// </summary>
	public GameObject publicity;
	public void CreditsClicked(bool show){
		SingIn.gameObject.SetActive (!show);
		Credits.gameObject.SetActive (!show);
		PlayButton.gameObject.SetActive (!show);
		uiCredits.SetActive (show);
		ExecuteEffect ();
	}

	/// <summary>
	/// The NoAds button shows only while publicity is not negative, so a completed purchase hides
	/// it.
	/// </summary>
	public void ShopSClicked(bool show){
		SingIn.gameObject.SetActive (!show);
		Credits.gameObject.SetActive (!show);
		PlayButton.gameObject.SetActive (!show);
		Shop.gameObject.SetActive (!show);
		uiShop.SetActive (show);
		if (show) {
			NoAds.gameObject.SetActive (Util.GetInfo ("publicity") >= 0);
		}
		ExecuteEffect ();
	}
	/// <summary>
	/// The leaderboard and achievement screens open only when signed in.
	/// </summary>
	public void RankingClicked(){
		if (auth()) {
			Social.Active.ShowLeaderboardUI ();
		}
	}

	public void TrophiesClicked(){
		if (auth()) {
			Social.Active.ShowAchievementsUI ();
		}
	}
}
