/*
 * Adds one public Transform field, RideOnPin, to everything CarController provides.
 */
using UnityEngine;

public class BumperCarController : CarController {

	public Transform RideOnPin;
}
