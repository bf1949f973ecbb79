// One test a job of ../shared/jobs.md, then the rules they rest on, each driving the component through
// the example's host as the engine would. One class, so that the engine's statics are not shared by
// tests running at once.
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds a fresh scene through Host.Scene, which resets Camera.main and, through the
/// local Scene helper, Application.isPlaying. It then sends Start and runs frames through Host.Run
/// until the EndCallback count or isGoingBack shows that a move settled. Finally it checks the
/// moved transform against fixed poses or against calculatePosition and calculateRotation. Framed
/// works out to about 2.058 units, so an object 10 units ahead of the origin camera is expected at
/// z ≈ 2.058.
/// </summary>
public class JobTests {
	// The framing distance of the example's 2-unit object: fieldOfView 60, depth_adjustment 10.
	const float Framed = 2 * .54f * 1.1f / .57735027f;

	/// <summary>
	/// Application.isPlaying is static and some tests flip it, so it is set before the scene is
	/// built; target_to_position is set after, overriding what Host.Scene leaves.
	/// </summary>
	static PositionInFOV Scene(PositionInFOV.targets target = PositionInFOV.targets.gameObject, bool playing = true){
		Application.isPlaying = playing;
		PositionInFOV fov = Host.Scene();
		fov.target_to_position = target;
		return fov;
	}

	/// <summary>
	/// Only valid while Event_End_ScriptTarget is the EndCallback that Host.Scene adds.
	/// </summary>
	static int Ends(PositionInFOV fov) => ((EndCallback)fov.Event_End_ScriptTarget).count;

	/// <summary>
	/// The transform that the chosen mode moves: the main camera in camera mode, otherwise the
	/// object.
	/// </summary>
	static Transform Moved(PositionInFOV fov) => fov.target_to_position == PositionInFOV.targets.camera ? Camera.main.transform : fov.transform;

	[Fact]
	public void Job1_frames_the_object_in_front_of_the_turned_camera_and_calls_back_once(){
		PositionInFOV fov = Scene();
		Camera.main.transform.rotation = Quaternion.Euler(new Vector3(0, 90, 0));
		fov.position_offset = new Vector3(1, 0, 0);
		fov.Invoke("Start", 0);
		Host.Run(fov, () => Ends(fov) == 1);
		// Twenty more frames after settling check that the callback does not fire again and that
		// the pose holds.
		Host.Run(fov, () => false, 20);

		Assert.Equal(1, Ends(fov));
		// A 90° yaw maps forward (0,0,1) to (1,0,0) and right (1,0,0) to (0,0,-1), so the framing
		// distance lands on x and the offset lands on -z.
		Assert.True(fov.transform.position == new Vector3(Framed, 0, -1));
		Assert.True(fov.transform.position == fov.calculatePosition() && fov.transform.rotation == fov.calculateRotation());
	}

	[Fact]
	public void Damping_ratio_0_stays_put_and_1_jumps(){
		PositionInFOV fov = Scene();
		fov.damping_ratio = 0;
		fov.Invoke("Start", 0);
		Host.Run(fov, () => false, 5);
		// At ratio 0 five frames leave the start pose at z 10 unchanged.
		Assert.True(fov.transform.position == new Vector3(0, 0, 10));

		fov.damping_ratio = 1;
		Host.Run(fov, () => false, 1);
		Assert.True(fov.transform.position == new Vector3(0, 0, Framed));
	}

	[Fact]
	public void A_scaled_object_settles_as_soon_as_an_unscaled_one(){
		PositionInFOV fov = Scene();
		fov.Invoke("Start", 0);
		int frames = Host.Run(fov, () => Ends(fov) == 1);
		fov = Scene();
		fov.scaleFactor = 2;
		fov.Invoke("Start", 0);
		// frames + 5 gives the scaled move a small margin over the unscaled one's count; a count
		// of exactly 1 means it settled in that time.
		Host.Run(fov, () => false, frames + 5);

		Assert.Equal(1, Ends(fov));
		Assert.True(fov.transform.localScale.x == 2 && fov.transform.localScale.y == 2 && fov.transform.localScale.z == 2);
	}

	[Fact]
	public void An_end_callback_target_without_a_method_name_is_skipped(){
		// The second PositionInFOV shares the EndCallback but has no method name; the first
		// component from Host.Scene is never started or run.
		PositionInFOV fov = Scene().gameObject.AddComponent<PositionInFOV>();
		fov.average_bounds = true;
		fov.Event_End_ScriptTarget = fov.gameObject.GetComponent<EndCallback>();
		fov.Invoke("Start", 0);
		Host.Run(fov, () => false, 200);
		Assert.True(fov.transform.position == new Vector3(0, 0, Framed));
		fov.GoBackward();
		Host.Run(fov, () => !fov.isGoingBack);

		Assert.False(fov.isGoingBack || fov.positioning);
		Assert.True(fov.transform.position == new Vector3(0, 0, 10));
	}

	[Fact]
	public void Job2_frames_with_the_camera_looking_at_the_object(){
		PositionInFOV fov = Scene(PositionInFOV.targets.camera);
		fov.Invoke("Start", 0);
		Host.Run(fov, () => Ends(fov) == 1);
		Host.Run(fov, () => false, 20);

		Assert.Equal(1, Ends(fov));
		// The camera ends Framed units past the object along +z and turns to look back along -z at
		// it.
		Assert.True(Camera.main.transform.position == new Vector3(0, 0, 10 + Framed));
		Assert.True(Camera.main.transform.rotation == Quaternion.LookRotation(new Vector3(0, 0, -1), Vector3.up));
	}

	[Fact]
	public void Camera_lock_tilt_ratio_blends_the_cameras_up_from_the_objects_to_the_worlds(){
		PositionInFOV fov = Scene(PositionInFOV.targets.camera);
		fov.damping_ratio = 1;
		// A 90° roll about z puts the object's up off the world's up, so the two ratios give
		// different results.
		fov.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 90));
		fov.Invoke("Start", 0);
		Host.Run(fov, () => false, 1);
		Assert.True(Camera.main.transform.up == fov.transform.up);

		fov.camera_lock_tilt_ratio = 1;
		Host.Run(fov, () => false, 1);
		Assert.True(Camera.main.transform.up == Vector3.up);
	}

	[Theory]
	[InlineData(PositionInFOV.targets.gameObject)]
	[InlineData(PositionInFOV.targets.camera)]
	public void Job3_goes_back_to_the_start_pose(PositionInFOV.targets target){
		PositionInFOV fov = Scene(target);
		Transform moved = Moved(fov);
		moved.rotation = Quaternion.Euler(new Vector3(0, 30, 0));
		Vector3 startPosition = moved.position;
		fov.Invoke("Start", 0);
		Host.Run(fov, () => Ends(fov) == 1);
		fov.GoBackward();
		Host.Run(fov, () => Ends(fov) == 2);

		// Both Equals and == allow a small tolerance, so restored poses are compared with ==
		// rather than exact floats.
		Assert.True(moved.position == startPosition && moved.rotation == Quaternion.Euler(new Vector3(0, 30, 0)));
		Assert.False(fov.positioning);
		Assert.False(fov.isGoingBack);

		// A second move to the same pose settles with its own callback.
		fov.positioning = true;
		fov.GoForward();
		Host.Run(fov, () => Ends(fov) == 3);
		Assert.Equal(3, Ends(fov));
	}

	[Fact]
	public void An_object_or_mode_switched_to_during_play_goes_back_to_its_own_start_pose(){
		PositionInFOV fov = Scene();
		fov.Invoke("Start", 0);
		Host.Run(fov, () => false, 5);
		GameObject second = new GameObject("Second");
		second.transform.position = new Vector3(5, 0, 10);
		Host.Child(second, Vector3.zero, new Vector3(1, 1, 1));
		// Swapping gObject mid-move must still restore the second object's own start at (5,0,10),
		// not the first object's.
		fov.gObject = second;
		Host.Run(fov, () => false, 5);
		fov.GoBackward();
		Host.Run(fov, () => !fov.isGoingBack);

		Assert.True(second.transform.position == new Vector3(5, 0, 10));

		fov.positioning = true;
		// Switching mode to camera mid-play must send the camera back to its start at the origin.
		fov.target_to_position = PositionInFOV.targets.camera;
		Host.Run(fov, () => false, 5);
		fov.GoBackward();
		Host.Run(fov, () => !fov.isGoingBack);
		Assert.True(Camera.main.transform.position == Vector3.zero);
	}

	[Theory]
	[InlineData(PositionInFOV.targets.gameObject)]
	[InlineData(PositionInFOV.targets.camera)]
	public void Job4_previews_the_framed_pose_in_the_editor_at_once(PositionInFOV.targets target){
		PositionInFOV fov = Scene(target, playing: false);
		fov.transform.localScale = new Vector3(2, 2, 2);
		fov.scaleFactor = 3;
		fov.Invoke("Start", 0);
		// The first frame sets the scale that the second frames with.
		Host.Run(fov, () => false, 2);

		Assert.True(Moved(fov).position == fov.calculatePosition() && Moved(fov).rotation == fov.calculateRotation());
		Assert.True(fov.transform.localScale == new Vector3(3, 3, 3));
	}

	[Fact]
	public void Job5_resets_to_the_start_pose_outside_play_mode_only(){
		PositionInFOV fov = Scene(playing: false);
		fov.transform.rotation = Quaternion.Euler(new Vector3(0, 30, 0));
		fov.Invoke("Start", 0);
		Host.Run(fov, () => false, 1);
		Application.isPlaying = true;
		// With isPlaying true, BackToPosition leaves the previewed framed pose and positioning as
		// they are.
		fov.BackToPosition();
		Assert.True(fov.positioning);
		Assert.True(fov.transform.position == new Vector3(0, 0, Framed));

		Application.isPlaying = false;
		// Only with isPlaying false does it restore the start pose and clear positioning.
		fov.BackToPosition();
		Assert.False(fov.positioning);
		Assert.True(fov.transform.position == new Vector3(0, 0, 10) && fov.transform.rotation == Quaternion.Euler(new Vector3(0, 30, 0)));
	}

	[Fact]
	public void Job6_measures_every_mesh_in_the_object_and_its_children(){
		PositionInFOV fov = Scene();
		// From y -0.5 to 2.5 with the example's meshes: 3 units.
		Host.Child(fov.gameObject, new Vector3(0, 2, 0), new Vector3(1, 1, 1));
		fov.Invoke("Start", 0);
		// No frame is run, so this checks calculatePosition straight after Start: 3 units over 2
		// gives 1.5 × Framed, to 3 decimals.
		Assert.Equal(1.5f * Framed, fov.calculatePosition().z, 3);
	}

	[Fact]
	public void An_object_assigned_later_is_framed_by_its_own_bounds(){
		PositionInFOV fov = Scene();
		fov.Invoke("Start", 0);
		Host.Run(fov, () => Ends(fov) == 1);
		GameObject twice = new GameObject("Twice");
		Host.Child(twice, Vector3.zero, new Vector3(4, 4, 4));
		fov.gObject = twice;
		Host.Run(fov, () => Ends(fov) == 2);

		// A 4-unit mesh is twice the 2-unit one, so the framing distance doubles.
		Assert.True(twice.transform.position == new Vector3(0, 0, 2 * Framed));
	}

	[Fact]
	public void Job7_finds_its_own_camera_else_the_main_one_else_logs_an_error(){
		PositionInFOV fov = Scene();
		Camera own = fov.gameObject.AddComponent<Camera>();
		fov.Invoke("Start", 0);
		// A Camera on the component's own GameObject wins over Camera.main, and gObject defaults
		// to that GameObject.
		Assert.Same(own, fov.camera_view);
		Assert.Same(fov.gameObject, fov.gObject);

		fov = Scene();
		fov.Invoke("Start", 0);
		Assert.Same(Camera.main, fov.camera_view);

		fov = Scene();
		Camera.main = null;
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		// Debug.LogError writes to Console, so the output is redirected to capture the message,
		// and restored in finally even if Start throws.
		Console.SetOut(log);
		try {
			fov.Invoke("Start", 0);
		} finally {
			Console.SetOut(console);
		}
		Assert.Contains("Error no camera in Position in FOV", log.ToString());
		Assert.Null(fov.camera_view);
	}
}
