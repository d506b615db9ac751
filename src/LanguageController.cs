/*
 * Picks the Spanish string table in Awake when the system language is Spanish, and the English one
 * for any other language, then sets the Play and both best labels. The other methods rewrite
 * single labels from that table, so they need Awake to have run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageController : MonoBehaviour {

	public Text Play;
	public Text BestPointsScore;
	public Text BestCoinsScore;
	public Text SignLabel;
	public Text ShareMessage;

	// play, best score, new record, sign in, log out, share message
	static readonly string[] english = { "Play", "Best: ", "New record!", "Sign in", "Log out", "I ran {0} m. Can you beat me?" };
	/// <summary>
	/// Same order as english, because the labels read both tables by index.
	/// </summary>
	static readonly string[] spanish = { "Jugar", "Mejor: ", "¡Nuevo récord!", "Iniciar sesión", "Cerrar sesión", "He corrido {0} m. ¿Puedes superarme?" };
	string[] texts;

	void Awake(){
		texts = Application.systemLanguage == SystemLanguage.Spanish ? spanish : english;
		Play.text = texts [0];
		BestPointsScore.text = texts [1];
		BestCoinsScore.text = texts [1];
	}

	void SignInLogOut(bool signIn){
		SignLabel.text = signIn ? texts [3] : texts [4];
	}

	void NewPointsRecord(){
		BestPointsScore.text = texts [2];
	}

	void NewCoinsRecord(){
		BestCoinsScore.text = texts [2];
	}

	public void ChangeShareMessage(int score){
		ShareMessage.text = string.Format (texts [5], score);
	}
}
