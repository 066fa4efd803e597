/*
 * Each frame, moves candleLight under this object's x and z while keeping the light's own height.
 */
using UnityEngine;

public class HatCandle : MonoBehaviour {

  public Transform candleLight;
  private Vector3 tv;

  void Start() {

  }

  void Update() {
    tv = transform.position;
    tv.y = candleLight.position.y;
    candleLight.position = tv;
  }
}
