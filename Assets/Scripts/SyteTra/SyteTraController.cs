/*
 * A component whose Start and Update do nothing.
 */
using UnityEngine;

public class SyteTraController : MonoBehaviour {

	void Start () {
	  
	}
	
	void Update () {
	  
	}
}
