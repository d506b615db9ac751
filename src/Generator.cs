/*
 * Builds the course. Once per second after StartGenerator, CreateObject puts a cube in one of
 * three lanes at the generator's position, and CreateObjects adds a second cube, a full row, or a
 * resized cube, then fills a free lane with a coin, magnet or thunder. The magnet and thunder
 * timers only raise flags, which the next GenerateOthers call consumes before it falls back to a
 * coin. desiredPosition and lastObjectPrefab are shared scratch state between these steps.
 * CancelGenerator stops every timer and can destroy everything tagged as spawned.
 */
using UnityEngine;

public class Generator : MonoBehaviour {

	public GameObject cube;
	public GameObject coin;
	public GameObject magnet;
	public GameObject thunder;

	bool canMagnet;
	bool canThunder;
	bool canDetonator;
	/// <summary>
	/// Lane x coordinates. FindNumber and the spawn offsets assume these three values.
	/// </summary>
	float[] positions = new float[]{ -2, 0, 2 };

	/// <summary>
	/// Most recently spawned object. Later steps read its position and resize it.
	/// </summary>
	GameObject lastObjectPrefab;
	Vector3 desiredPosition;

	void Start(){
	}
	// Update is called once per frame
	void Update () {
	}

	public void StartGenerator(){
		Generators ();
	}

	void Generators(){
		// The random delay and period are drawn once, so the magnet interval stays fixed for the
		// session.
		InvokeRepeating ("CreateMagnet", Random.Range (10f, 20f), Random.Range (25f, 30f));
		CanNewThunder (true);
		InvokeRepeating ("CreateObject", 1, 1);
	}

	void CreateObject (){
		// Each tick restarts from the generator's own position, so offsets never build up across
		// ticks.
		desiredPosition = transform.position;
		// The result is used as an index and must stay within 0 to 2.
		desiredPosition.x = positions [Util.Random0to1(1)];
		InstantiateGameObject (cube);
		CreateObjects ((int)desiredPosition.x);
	}

	void CreateMagnet(){
		canMagnet = true;
	}

	void CreateThunder(){
		canThunder = true;
	}

	void CanNewThunder(bool canGenerate = true){
		if (canGenerate) {
			InvokeRepeating ("CreateThunder", Random.Range (35f, 55f), Random.Range (35f, 60f));
		} else {
			CancelInvoke("CreateThunder");
		}
	}

	void GenerateOthers(bool special = false){
		if (canMagnet) {
			desiredPosition.y = 19.5f;
			// When special is set, the magnet drops by the last cube's y minus 0.5. A cube at 3.75
			// gives 19.5 - 3.25 = 16.25.
			desiredPosition.y -= special ? lastObjectPrefab.transform.position.y - 0.5f : 0;
			InstantiateGameObject (magnet, false);
			canMagnet = !canMagnet;
		} else if (canThunder) {
			desiredPosition.y = 5;
			InstantiateGameObject (thunder, false);
			canThunder = !canThunder;
		}else {
			InstantiateGameObject (coin, false);
		}
	}

	void InstantiateGameObject(GameObject g, bool isCube = true){
		// The rotation reads canThunder before GenerateOthers clears it. A thunder gets a 75° yaw,
		// coins and magnets get a 90° pitch, and cubes stay unrotated.
		lastObjectPrefab = Instantiate (g, desiredPosition, isCube ? Quaternion.identity : canThunder ? Quaternion.Euler(new Vector3(0,75,0)) : Quaternion.Euler(new Vector3(90,0,0)));
		lastObjectPrefab.transform.SetParent (transform);
	}

	void CreateObjects(int x){
		int random = ModeR();
		if (random == 1) {
			float[] nums = new float[2];
			ModifyNoScaleXNoHeightY ();
			int num = x;
			// With x at 0, the second cube lands at -2 or 2. FindNumber then returns the lane
			// neither cube uses: cubes at 0 and -2 leave 2 for the pickup.
			desiredPosition.x = lastObjectPrefab.transform.position.x + (Util.Random0to1(0) > 0 ? -2 : 2) + (x == 0 ? 0 : (x > 0 ? -2:2))
				;
			InstantiateGameObject (cube);
			ModifyNoScaleXNoHeightY ();
			nums[0] = num;
			nums[1] = (int)desiredPosition.x;
			desiredPosition.x = FindNumber (nums);
			desiredPosition.y = ModifyCoinHeightY ();
			GenerateOthers ();
		} else if (random == 2) {
			// Puts a cube in all three lanes with a pickup over each, restoring y before each
			// cube. From x 0 the cubes go 0, -2, 2. From 2 they go 2, 0, -2. From -2 they go -2,
			// 0, 2.
			float holder = desiredPosition.y;
			desiredPosition.y = ModifyCoinHeightY ();
			GenerateOthers ();
			desiredPosition.y = holder;
			desiredPosition.x = lastObjectPrefab.transform.position.x +(x == 0 ? -2 : (x > 0 ? -2:2));
			InstantiateGameObject (cube);
			desiredPosition.y = ModifyCoinHeightY ();
			GenerateOthers ();
			desiredPosition.y = holder;
			desiredPosition.x = lastObjectPrefab.transform.position.x +(x == 0 ? 4 : (x > 0 ? -2:2));
			InstantiateGameObject (cube);
			desiredPosition.y = ModifyCoinHeightY ();
			GenerateOthers ();
		} else {
			ModifyScaleXHeightY (x);
		}
	}

	int ModeR(){
		// Above time scale 1.7 it returns 0, so every row becomes a single resized cube. Otherwise
		// Util.Random0to1 picks, with argument 0 above 1.4 and 1 at or below it. Only 1 and 2
		// select the other layouts.
		return Time.timeScale > 1.4f ? (Time.timeScale > 1.7f ? 0 : Util.Random0to1 (0)) : Util.Random0to1 (1);
	}

	float FindNumber(float[] taken){
		for (int i = 0; i < positions.Length; i++) {
			int j = 0;
			bool break2 = false;
			for (; (!break2) && j < taken.Length; j++) {
				if (positions [i] == taken [j]) {
					break2 = true;
				}
			}
			if (!break2) {
				return positions[i];
			}
		}
		// Returned only when every lane appears in taken.
		return -1;
	}

	float ModifyCoinHeightY(){
		return Random.Range (1f, 6f);
	}

	void ModifyNoScaleXNoHeightY(){
		// Sometimes turns the last cube into a tall pillar: y scale 5 centred at y 3. Otherwise
		// its position is written back unchanged.
		Vector3 holderP = lastObjectPrefab.transform.position;
		if (Util.Random0to1 (0) > 0) {
			Vector3 holderS = Vector3.one;
			holderP.y = 3;
			holderS.y = 5;
			lastObjectPrefab.transform.localScale = holderS;
		}
		lastObjectPrefab.transform.position = holderP;
	}

	void ModifyScaleXHeightY(int x){
		Vector3 holderP = lastObjectPrefab.transform.position;
		holderP.y = 3;
		int valYHeight = 0;
		bool clog = false;
		if (Util.Random0to1 (0) > 0) {
			Vector3 holderS = Vector3.one;
			// Width 10 from the middle lane; 5 from the right lane, mirrored as -5 from the left.
			holderS.x = (x == 0 ? 10 : (x > 0 ? 5 : -5));
			bool invertido = false;
			bool isUp = Util.Random0to1(0) > 0;
			if (Util.Random0to1 (0) > 0) {
				// Low variant at y 1. valYHeight 1 sends the pickup high, between 4 and 5.
				holderP.y = 1;
				valYHeight = 1;
				invertido = true;
			} else if (Util.Random0to1 (0) > 0) {
				// Half-height variant. It sits at y 1.75 when isUp, or else at 3.75 with clog set,
				// which makes GenerateOthers lower a magnet.
				holderP.y -= isUp ?  1.25f : -0.75f;
				holderS.y = 2.5f;
				valYHeight = isUp ? 1 : -1;
				clog = !isUp;
				invertido = true;
			}
			lastObjectPrefab.transform.localScale = holderS;
			if (!invertido) {
				valYHeight = isUp ? 1 : -1;
			}
		} else {
			// Unscaled cube raised by an integer from 0 to 3 (the int Random.Range excludes 4),
			// giving y 3 to 6.
			holderP.y += Random.Range(0, 4);
		}
		lastObjectPrefab.transform.position = holderP;

			float holderX = lastObjectPrefab.transform.position.x;
			desiredPosition.x = FindNumber(new float[]{ holderX });
			// Pickup height follows the obstacle: 4 to 5 above a low one, 2 under a raised one,
			// and otherwise 1 below the cube's y.
			desiredPosition.y = valYHeight > 0 ? Random.Range(4f,5f) : (valYHeight < 0 ? 2 : holderP.y - 1 );
			GenerateOthers (clog);
	}

	/// <summary>
	/// With clean false, objects already spawned stay in the scene.
	/// </summary>
	public void CancelGenerator(bool clean = false){
		CancelInvoke ("CreateObject");
		CancelInvoke ("CreateMagnet");
		CancelInvoke ("CreateThunder");
		if (clean) {
			DestroyAll ("Cube");
			DestroyAll ("Coin");
			DestroyAll ("Magnet");
			DestroyAll ("Thunder");
		}
	}

	void DestroyAll(string tag){
		Object[] tagged = GameObject.FindGameObjectsWithTag (tag);
		foreach (GameObject found in tagged) {
			Object.Destroy (found);
		}
	}
}
