// The host's part, done here as the engine would do it (UnityEngine is a stand-in, see README.md):
// it frames an object in front of the camera, then sends it back to where it started.
using System;
using UnityEngine;

Application.isPlaying = true;
PositionInFOV fov = Host.Scene();
EndCallback end = (EndCallback)fov.Event_End_ScriptTarget;
fov.Invoke("Start", 0);

int frames = Host.Run(fov, () => end.count == 1);
Console.WriteLine($"framed after {frames} frames: position {fov.transform.position}, rotation {fov.transform.rotation}, scale {fov.transform.localScale}");
fov.GoBackward();
frames = Host.Run(fov, () => !fov.isGoingBack);
Console.WriteLine($"back after {frames} frames: position {fov.transform.position}, rotation {fov.transform.rotation}, scale {fov.transform.localScale}");

public static class Host {
	// A camera at the origin looking along z, set as Camera.main, and 10 units ahead an object whose two
	// MeshFilter children have meshes of different bounds, 2 units at their largest, with PositionInFOV
	// on it, average_bounds on and an EndCallback as its end callback.
	public static PositionInFOV Scene(){
		Camera.main = new GameObject("Camera").AddComponent<Camera>();
		GameObject gameObject = new GameObject("Object");
		gameObject.transform.position = new Vector3(0, 0, 10);
		Child(gameObject, Vector3.zero, new Vector3(2, 1, 1));
		Child(gameObject, new Vector3(0, 1, 0), new Vector3(1, 1, 1));
		PositionInFOV fov = gameObject.AddComponent<PositionInFOV>();
		fov.average_bounds = true;
		fov.Event_End_ScriptTarget = gameObject.AddComponent<EndCallback>();
		fov.Event_End_MethodName = "Moved";
		return fov;
	}

	// A child at local point `at` of the parent, with a mesh of the given size centred on it.
	public static void Child(GameObject parent, Vector3 at, Vector3 size){
		GameObject child = new GameObject("Child");
		child.transform.parent = parent.transform;
		child.transform.position = parent.transform.TransformPoint(at);
		child.transform.rotation = parent.transform.rotation;
		child.transform.localScale = parent.transform.localScale;
		child.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, size) };
	}

	// Sends Update and LateUpdate once a frame until done() holds, `most` frames at most; returns the
	// frames sent.
	public static int Run(PositionInFOV fov, Func<bool> done, int most = 1000){
		int frame = 0;
		while(!done() && frame < most){
			fov.Invoke("Update", 0);
			fov.Invoke("LateUpdate", 0);
			frame++;
		}
		return frame;
	}
}

// The end callback: counts the moves that settled.
public class EndCallback : MonoBehaviour {
	public int count;

	void Moved(){
		count++;
		Console.WriteLine("end callback: the move settled");
	}
}
