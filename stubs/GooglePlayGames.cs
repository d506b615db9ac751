// Stand-in for Google Play Games, a sign-in service that is not rebuilt: it signs in as this
// machine's user and keeps, in memory, each leaderboard's best score and the unlocked achievements.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames {

	public class PlayGamesPlatform : ISocialPlatform, ILocalUser {
		public static bool DebugLogEnabled;
		public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform ();
		Dictionary<string, long> scores = new Dictionary<string, long> ();
		SortedSet<string> unlocked = new SortedSet<string> ();

		public static PlayGamesPlatform Activate(){
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser { get{ return this; } }
		public bool authenticated { get; private set; }
		public string userName { get{ return authenticated ? Environment.UserName : ""; } }

		/// <summary>
		/// Sign-in succeeds at once here, with no prompt, and always reports true, whereas the real
		/// plugin signs in through Google Play and can report failure.
		/// </summary>
		public void Authenticate(Action<bool> callback){
			authenticated = true;
			callback (true);
		}

		public void SignOut(){
			authenticated = false;
		}

		// for the tests: a new player
		public void Reset(){
			scores.Clear ();
			unlocked.Clear ();
		}

		public void ReportScore(long score, string board, Action<bool> callback){
			if (authenticated && score > scores.GetValueOrDefault (board)) {
				scores [board] = score;
			}
			callback (authenticated);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback){
			if (authenticated && progress >= 100) {
				unlocked.Add (achievementID);
			}
			callback (authenticated);
		}

		/// <summary>
		/// Start, row count, collection and time span are ignored here: only the stored best for
		/// this board comes back, formatted as "1,234" for 1234.
		/// </summary>
		public void LoadScores(string board, LeaderboardStart start, int rowCount, LeaderboardCollection collection, LeaderboardTimeSpan timeSpan, Action<LeaderboardScoreData> callback){
			callback (new LeaderboardScoreData (scores.GetValueOrDefault (board).ToString ("N0", CultureInfo.InvariantCulture)));
		}

		public void ShowLeaderboardUI(){
			foreach (var s in scores) {
				Console.WriteLine ("Leaderboard " + s.Key + ": " + s.Value);
			}
		}

		public void ShowAchievementsUI(){
			Console.WriteLine ("Achievements: " + string.Join (", ", unlocked));
		}
	}
}

namespace GooglePlayGames.BasicApi {

	public enum LeaderboardStart { PlayerCentered }
	public enum LeaderboardCollection { Public }
	public enum LeaderboardTimeSpan { AllTime }

	public class LeaderboardScoreData : IScore {
		public string formattedValue { get; }
		public IScore PlayerScore { get{ return this; } }

		public LeaderboardScoreData(string formattedValue){
			this.formattedValue = formattedValue;
		}
	}
}
