using UnityEngine;
using UnityEngine.UI;

public class TestMouseScroll : MonoBehaviour {

	public Text text;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Shows both scroll wheel axis readings and the scroll delta, each on its own line, for
		// comparing them.
		text.text = ""+Input.GetAxis("Mouse ScrollWheel")+"\n"+Input.mouseScrollDelta+"\n"+Input.GetAxisRaw("Mouse ScrollWheel");
	}
}
