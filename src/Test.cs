using	UnityEngine;

/// <summary>
/// An empty component that has no effect on play.
/// </summary>
public class Test : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
