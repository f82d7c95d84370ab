/*
 * Contract for objects that take mouse-style down, move and up input as a screen point plus a
 * camera.
 */
using UnityEngine;

internal interface MouseLikeObject {
	void MouseLikeDown( Vector2 screenLocation , Camera mouseCamera );
	void MouseLikeMove( Vector2 screenLocation , Camera mouseCamera , float moveTime );
	void MouseLikeUp( Vector2 screenLocation , Camera mouseCamera );
}
