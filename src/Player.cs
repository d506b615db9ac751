/*
 * Handles trigger hits. A Coin-tagged object raises the Game's coin count and label, plays a sound
 * and is destroyed, while a Cube-tagged one calls Finish. SetAudioSource must run first, because
 * game stays null until it does.
 */
using UnityEngine;

public class Player : MonoBehaviour {

	public AudioClip coin;

	Game game;
	AudioSource[] audiosource;

	void SetAudioSource(){
		game = GameObject.Find ("Game").GetComponent<Game> ();
		audiosource = game.AudioSource;
	}

	void OnTriggerEnter(Collider other){
		if (other.gameObject.tag == "Coin") {
			game.coin++;
			game.Coin.text = "" + game.coin;
			Util.ExecuteMusic (audiosource [1], coin, game.CounterEffects, 0.5f);
			Destroy (other.gameObject);
		} else if (other.gameObject.tag == "Cube") {
			game.Finish ();
		}
	}
}
