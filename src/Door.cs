/*
 * Empty component that has no behaviour of its own.
 */
using UnityEngine;

public class Door : MonoBehaviour {
	void Start () {
	}
	
	void Update () {
	}
}
