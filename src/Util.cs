using UnityEngine;

public static class Util {

	public static int GetInfo(string key){
		return PlayerPrefs.GetInt (key);
	}

	public static void SaveInfo(int value, string key){
		PlayerPrefs.SetInt (key, value);
	}

	// the switches count their presses: an even count is on
	public static bool CheckPar(int n){
		return n % 2 == 0;
	}

	// a whole number from 0 to n + 1: a coin toss for 0, a lane or a mode for 1
	public static int Random0to1(int n){
		return Random.Range (0, n + 2);
	}

	// the digits of a formatted score: "1,234" is 1234
	public static int StringToInt(string s){
		int n = 0;
		foreach (char c in s) {
			if (char.IsDigit (c)) {
				n = n * 10 + (c - '0');
			}
		}
		return n;
	}

	public static void ExecuteMusic(AudioSource source, AudioClip clip, int counter, float volume){
		if (CheckPar (counter)) {
			source.clip = clip;
			source.volume = volume;
			source.Play ();
		}
	}
}
