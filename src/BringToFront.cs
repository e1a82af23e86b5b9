/*
 * Each time it is enabled, moves itself last among its siblings, drawing it on top.
 */
using UnityEngine;

public class BringToFront : MonoBehaviour{

	void OnEnable(){
		transform.SetAsLastSibling ();
	}

}
