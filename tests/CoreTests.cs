/*
 * Checks single engine pieces of the game in the one shared World: JSON message parsing, the
 * lightning mesh, delayed delegates, reparenting, tweens and trigger callbacks. The constructor
 * calls World.Ensure before every test, but the scene is built only the first time, so all tests
 * share one running game and its static state. Time moves only through World.Run, which steps
 * fixed 1/60 s frames. Each timing assertion therefore sits between two Run calls that bracket the
 * expected moment.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CoreTests
{
	public CoreTests() { World.Ensure(); }

	[Fact]
	public void JsonMessagesRoundTripWithWholeNumbersAsInt()
	{
		// The message mixes an int, a double and a nested list, so the round trip shows which
		// numeric type each one comes back as.
		var msg = new Dictionary<string, object> { { "type", "TokenRequest" }, { "id", 7 }, { "t", 1.5 }, { "l", new List<object> { "a", 2 } } };
		Dictionary<string, object> back = MasterConnect.JsonToDict(MiniJSON.Json.Serialize(msg));
		Assert.Equal("TokenRequest", back["type"]);
		// IsType is exact, so this fails if JsonToDict returns a whole number as long or double
		// instead of int.
		Assert.IsType<int>(back["id"]);
		Assert.Equal(1.5, back["t"]);
		Assert.Equal(2, ((List<object>)back["l"])[1]);
		// Malformed text must give an empty dictionary, not null or an exception.
		Assert.Empty(MasterConnect.JsonToDict("not json"));
		// A number with no digit before the point, such as -.02, must still parse to the double
		// -0.02.
		Assert.Equal(-0.02, MasterConnect.JsonToDict("{\"SlotTrigFreqRand\":-.02}")["SlotTrigFreqRand"]);
	}

	[Fact]
	public void LightningBuildsItsBoltBetweenItsEnds()
	{
		GameObject ob = new GameObject("bolt");
		MeshGenLightning bolt = ob.AddComponent<MeshGenLightning>();
		bolt.destPos = new Vector3(0, 0, 8);
		// A few 1/60 s frames are enough for the component to start and build its mesh and node
		// tree.
		World.Run(0.05f);
		Assert.NotEmpty(bolt.thisMesh.vertices);
		Assert.NotNull(bolt.origNode);
		Assert.NotEmpty(bolt.origNode.children);
		// Destroyed so the bolt does not linger in the shared World for later tests.
		Object.Destroy(ob);
	}

	[Fact]
	public void DelegateDelayRunsAfterTheDelayAndNotBefore()
	{
		GameObject handed = new GameObject("handed");
		GameObject got = null;
		ObjectDelegator.DelegateDelay(delegate (GameObject g) { got = g; }, 0.5f, handed);
		// 0.4 s is short of the 0.5 s delay, so the delegate must not have run yet.
		World.Run(0.4f);
		Assert.Null(got);
		// The total is now about 0.6 s, past the delay, so the delegate has run with the object it
		// was given.
		World.Run(0.2f);
		Assert.Same(handed, got);
	}

	[Fact]
	public void LocalizeParentsAndZeroesTheLocalPose()
	{
		GameObject parent = new GameObject("parent"), child = new GameObject("child");
		parent.transform.position = new Vector3(5, 0, 0);
		child.transform.position = new Vector3(1, 2, 3);
		child.transform.rotation = Quaternion.Euler(0, 45, 0);
		// After parenting, the child's world position equals the parent's (5,0,0) and its local
		// rotation is identity. Its own (1,2,3) and 45° yaw are dropped.
		Trans.Localize(child, parent);
		Assert.Same(parent.transform, child.transform.parent);
		Assert.Equal(new Vector3(5, 0, 0), child.transform.position);
		Assert.Equal(Quaternion.identity, child.transform.localRotation);
	}

	[Fact]
	public void TweenMovesItsObjectThroughItsPositionsOverItsDuration()
	{
		GameObject ob = new GameObject("tweened");
		TransTween tween = ob.AddComponent<TransTween>();
		tween.autoplay = 0;
		tween.tweenStartAfter = 0;
		tween.tweenDuration = 1;
		tween.tweenFrameOnFinish = 1;
		tween.screenOnly = 0;
		// The tween runs from x 0 to x 10 over 1 s. At 0.5 s, a linear tween gives about x 5; the
		// 3 to 7 range leaves room for easing.
		tween.positions = new[] { Vector3.zero, new Vector3(10, 0, 0) };
		World.Run(0.5f);
		Assert.InRange(ob.transform.position.x, 3f, 7f);
		World.Run(0.7f);
		// After 1.2 s in all, the 1 s tween has finished on its last position, x 10, to two
		// decimal places.
		Assert.Equal(10f, ob.transform.position.x, 2);
	}

	[Fact]
	public void ATriggerEnteringAColliderReachesTheGamesHandler()
	{
		GameObject wall = new GameObject("wallbox");
		wall.AddComponent<BoxCollider>().size = Vector3.one * 2;
		CollisionDelegator del = wall.AddComponent<CollisionDelegator>();
		// Without this flag set to 1, the callback is not expected to fire.
		del.invokeOnCollision = 1;
		GameObject hit = null;
		del.callback = delegate (GameObject g) { hit = g; };
		GameObject body = new GameObject("body");
		body.transform.position = new Vector3(-5, 0, 0);
		// The sphere keeps Unity's default radius 0.5 and starts at x -5. The box faces sit at x
		// ±1, so contact begins after 3.5 units: 0.35 s at 10 units/s. That falls between the two
		// checks below, at 0.3 s and 0.7 s.
		body.AddComponent<SphereCollider>().isTrigger = true;
		Rigidbody rb = body.AddComponent<Rigidbody>();
		// Gravity is off so the body travels only along x and stays level with the box.
		rb.useGravity = false;
		rb.AddForce(new Vector3(10, 0, 0), ForceMode.VelocityChange);
		World.Run(0.3f);
		Assert.Null(hit);
		World.Run(0.4f);
		Assert.Same(body, hit);
		Object.Destroy(wall); Object.Destroy(body);
	}
}
