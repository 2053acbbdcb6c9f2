/*
 * Tests cover small pieces one at a time. They exercise the MessageDispatcher with Receiver
 * components as observers, the Utility helpers, the two IK solvers and IKController on a built
 * arm, the elevator and LevelConfigManager, the cheat detector's clock comparison, and a few
 * single-purpose components. Most build objects under Host.Build, step frames with Host.Frame or
 * Host.Run, and then check positions, states or which objects still exist.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Receiver counts OnPing calls. With leaveOnPing set, it removes itself from the dispatcher inside
/// the call, while the message is still going round.
/// </summary>
public class Receiver : MonoBehaviour
{
	public int received;
	public bool leaveOnPing;

	void OnPing(Message message)
	{
		received++;
		if (leaveOnPing)
			MessageDispatcher.Instance.RemoveObserver(gameObject, "OnPing");
	}
}

/// <summary>Messages, helpers, IK, elevators, level configurations and the cheat detector.</summary>
public class HelperTests : EngineTest
{
	[Fact]
	public void PostedMessagesReachObserversButNotRemovedOrDestroyedOnes()
	{
		Receiver leaving = null, kept = null, removed = null, destroyed = null;
		Host.Build(() => {
			leaving = new GameObject("Leaving").AddComponent<Receiver>();
			leaving.leaveOnPing = true;
			kept = new GameObject("Kept").AddComponent<Receiver>();
			removed = new GameObject("Removed").AddComponent<Receiver>();
			destroyed = new GameObject("Destroyed").AddComponent<Receiver>();
		});
		// The first observer leaves while the message goes round; the others still get it.
		foreach (Receiver r in new[] { leaving, kept, removed, destroyed })
			MessageDispatcher.Instance.AddObserver(r.gameObject, "OnPing");
		// One observer is removed before the post and another destroyed, with a frame run after,
		// so these two must get nothing.
		MessageDispatcher.Instance.RemoveObserver(removed.gameObject, "OnPing");
		Object.Destroy(destroyed.gameObject);
		Host.Frame(0.02f);

		// The message goes out with kept as its first argument, and kept still receives it once.
		MessageDispatcher.Instance.PostMessage(kept.gameObject, "OnPing");
		Assert.Equal(1, leaving.received);
		Assert.Equal(1, kept.received);
		Assert.Equal(0, removed.received);
		Assert.Equal(0, destroyed.received);
		MessageDispatcher.Instance.RemoveObserver(kept.gameObject, "OnPing");
	}

	[Fact]
	public void UtilityHashesParsesDatesAndJudgesTheConeOfVision()
	{
		// This is the standard MD5 test vector for abc, written in lowercase hex.
		Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utility.Md5Sum("abc"));
		System.DateTime parsed = Utility.ParseTime("24-12-2010 13:45:00");
		// The text is read as day-month-year in UTC and returned as local time, so it is compared
		// after ToUniversalTime. Text that does not parse gives default(DateTime).
		Assert.Equal(new System.DateTime(2010, 12, 24, 13, 45, 0), parsed.ToUniversalTime());
		Assert.Equal(default(System.DateTime), Utility.ParseTime("not a date"));

		Transform observer = null, ahead = null, aside = null;
		Host.Build(() => {
			observer = new GameObject("Observer").transform;
			ahead = Child(observer.gameObject, "Ahead").transform;
			ahead.localPosition = new Vector3(0.1f, 0, 5);
			aside = Child(ahead.gameObject, "Aside").transform;
			aside.position = new Vector3(5, 0, 0);
		});
		// Worked: ahead is 0.1 to the side at 5 forward, about 1.1 degrees off forward and so
		// inside 10. Aside is set at world (5, 0, 0), 90 degrees off and outside 45.
		Assert.True(Utility.InConeOfVision(observer, ahead, 10));
		Assert.False(Utility.InConeOfVision(observer, aside, 45));
		// With 4 added, the same target fails; it lies about 5.001 away, which is farther than 4.
		Assert.False(Utility.InConeOfVision(observer, ahead, 10, 4));
		// Descendants come depth first, and the observer itself is not included.
		Assert.Equal(new[] { ahead, aside }, Utility.GetAllTransformsRecursive(observer).ToArray());
	}

	[Fact]
	public void MaterialQueriesFindEachMatchingMaterialOnce()
	{
		Material lit = new Material { shader = new Shader { name = "Lit" }, properties = { "_Color" } };
		Material plain = new Material { shader = new Shader { name = "Plain" } };
		GameObject root = null;
		Host.Build(() => {
			root = new GameObject("Root");
			GameObject mesh = Child(Child(root, "Group"), "Mesh");
			mesh.AddComponent<MeshFilter>();
			// lit is listed twice and plain has no _Color, yet each query yields lit once, found
			// two levels below the root through the group.
			mesh.AddComponent<Renderer>().sharedMaterials = new[] { lit, plain, lit };
		});
		Assert.Equal(new[] { lit }, Utility.GetAllMaterialsWithShader(new[] { root.transform }, new[] { "Lit" }).ToArray());
		Assert.Equal(new[] { lit }, Utility.GetAllMaterialsWithProperty(new[] { root.transform }, "_Color").ToArray());
	}

	/// <summary>A two-bone arm along z: root, joint, end, each bone 1 long and slightly bent.</summary>
	static Transform[] Arm()
	{
		Transform[] bones = new Transform[3];
		Host.Build(() => {
			bones[0] = new GameObject("Root").transform;
			bones[1] = Child(bones[0].gameObject, "Joint").transform;
			// The 0.05 offsets bend the arm at the joint. Each bone is then about 1.00125 long, so
			// the arm reaches about 2.0025.
			bones[1].localPosition = new Vector3(0, 0.05f, 1);
			bones[2] = Child(bones[1].gameObject, "End").transform;
			bones[2].localPosition = new Vector3(0, -0.05f, 1);
		});
		return bones;
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void BothSolversPutTheEndOnAReachableTargetAndStretchTowardAFarOne(bool analytic)
	{
		IKSolver solver = analytic ? (IKSolver)new IK1JointAnalytic() : new IKSimple();
		Transform[] arm = Arm();
		Vector3 near = new Vector3(0.6f, 0.3f, 1.2f);
		// Worked: near lies sqrt(1.89), about 1.37, from the root, which is inside reach, so the
		// end must land within 0.02 of it.
		solver.Solve(arm, near);
		Assert.True(Vector3.Distance(arm[2].position, near) < 0.02f);

		arm = Arm();
		Vector3 far = new Vector3(0, 5, 0);
		// far is 5 away, beyond reach, so the arm straightens toward it: the end must be within 1
		// degree of its direction and at nearly full length.
		solver.Solve(arm, far);
		Assert.True(Vector3.Angle(arm[2].position, far) < 1f);
		Assert.InRange(arm[2].position.magnitude, 1.95f, 2.01f);
	}

	[Fact]
	public void IKControllerSolvesTheChainEveryFrame()
	{
		Transform[] arm = Arm();
		Transform target = null;
		Host.Build(() => {
			target = new GameObject("Target").transform;
			IKController controller = new GameObject("IK").AddComponent<IKController>();
			controller.from = arm[0];
			controller.to = arm[2];
			controller.target = target;
		});
		target.position = new Vector3(1, 0, 1);
		// One frame is enough for the controller to bring the end to (1, 0, 1), about 1.41 from
		// the root.
		Host.Frame(0.02f);
		Assert.True(Vector3.Distance(arm[2].position, target.position) < 0.02f);
	}

	[Fact]
	public void ElevatorsRefuseMovesWhileMovingToTheSameFloorOrOutOfRange()
	{
		LevelConfig_Elevator elevator = null;
		Host.Build(() => {
			elevator = new GameObject("Elevator").AddComponent<LevelConfig_Elevator>();
		});
		AnimationClip[] clips = { new AnimationClip(), new AnimationClip(), new AnimationClip() };
		elevator.AddAnimations(clips, clips);
		Assert.NotNull(elevator.animation["Floor2Down"]);
		Assert.False(elevator.MoveToFloor(0));
		// Floors 0 and 4 are refused and floor 3 is accepted. A move asked for while the elevator
		// still travels is refused.
		Assert.False(elevator.MoveToFloor(4));
		Assert.True(elevator.MoveToFloor(3));
		Assert.False(elevator.MoveToFloor(1));
		Assert.True(RunUntil(() => !elevator.IsMoving, 5));
		Assert.Equal(1.5f, elevator.transform.position.y);
	}

	[Fact]
	public void TheConfigurationIsActivatedAfterItsSetPiecesAndElevatorsAndDeactivatedAfter()
	{
		StartBackend(0);
		LoadMainGame();
		// The challenge level is loaded beside MainGame so its ChallengeSequence and stages exist,
		// and a frame lets them appear.
		Application.LoadLevelAdditive("Challenge_Intro");
		Host.Frame(0.02f);
		LevelConfigManager manager = LevelConfigManager.instance;
		LevelConfiguration config = Find<ChallengeSequence>().GetComponentsInChildren<AO_Stage>(true)[0].levelConfiguration;
		Assert.Equal(LevelConfigManager.State.Deactivated, manager.CurrentState);

		manager.Activate(config);
		Host.Frame(0.02f);
		// One frame in, the set piece is already on while the state is still Activating; Activated
		// only follows once the elevator has moved.
		Assert.Equal(LevelConfigManager.State.Activating, manager.CurrentState);
		Assert.True(GameObject.Find("SetPiece").active);
		Assert.True(RunUntil(() => manager.CurrentState == LevelConfigManager.State.Activated, 5));
		Assert.Equal(1f, GameObject.Find("Elevator1").transform.position.y);

		manager.Deactivate();
		Host.Frame(0.02f);
		Assert.Equal(LevelConfigManager.State.Deactivating, manager.CurrentState);
		Assert.True(RunUntil(() => manager.CurrentState == LevelConfigManager.State.Deactivated, 2));
		Assert.False(config.gameObject.active);
	}

	[Fact]
	public void TheCheatDetectorComparesTheGameClockWithTheSystemClock()
	{
		CheatDetector detector = null;
		Host.Build(() => detector = new GameObject("Detector").AddComponent<CheatDetector>());
		// 100 ms of real time passes so both clocks have run; their rate stays near 1 and the
		// assessment is 0.
		System.Threading.Thread.Sleep(100);
		Assert.InRange(detector.getPlayRate(), 0.8f, 1.2f);
		Assert.Equal(0, detector.getCheatAssessment());

		// A game clock that ran twice as fast as the system's.
		Set(detector, "gameClockStart", Time.realtimeSinceStartup - 2);
		// Worked: 2 s on the game clock over 1 s on the system clock gives a rate of about 2,
		// which is assessed as 1.
		Set(detector, "systemClockStart", System.DateTime.UtcNow.AddSeconds(-1));
		Assert.InRange(detector.getPlayRate(), 1.9f, 2.1f);
		Assert.Equal(1, detector.getCheatAssessment());
	}

	[Fact]
	public void SmallHelpersDoTheirOneThing()
	{
		GameObject prefab = null, delayed = null, onAwake = null;
		Animation helmet = null;
		Host.Build(() => {
			prefab = Host.Prefab("Spawned");
			SpawnPrefabOnKeyPresses spawner = new GameObject("Spawner").AddComponent<SpawnPrefabOnKeyPresses>();
			spawner.originalPrefab = prefab;
			delayed = new GameObject("Delayed");
			delayed.AddComponent<DelayedDestroy>().timeoutSeconds = 0.5f;
			onAwake = new GameObject("OnAwake");
			onAwake.AddComponent<OnAwakeDestroy>();
			GameObject breath = new GameObject("Breath");
			breath.AddComponent<Animation>().AddClip(new AnimationClip { name = "breath" }, "breath");
			breath.AddComponent<Breath>();
			helmet = new GameObject("Helmet").AddComponent<Animation>();
			helmet.clip = new AnimationClip { name = "helmet_on", length = 0.5f };
			helmet.gameObject.AddComponent<HelmetControl>();
		});
		Host.Frame(0.02f);
		// A destroyed object tests false as a bool, so OnAwakeDestroy must already have removed
		// its object after one frame.
		Assert.False(onAwake);
		Assert.False(HelmetControl.instance.Ready());

		foreach (string key in new[] { "q", "x", "q", "w", "e" })
			Press(key);
		Assert.Single(Object.FindObjectsOfType(typeof(Transform)), t => t.name == "Spawned(Clone)");
		Assert.True(delayed);
		Host.Run(0.4f);
		// The object was still there after the presses and is gone 0.4 s later, once its 0.5 s
		// timeout has run out.
		Assert.False(delayed);
		Assert.InRange(GameObject.Find("Breath").GetComponent<Animation>()["breath"].normalizedTime, 0.0001f, 0.3f);
		// The helmet's 0.5 s clip had not finished after one frame, but has by now.
		Assert.True(HelmetControl.instance.Ready());
	}
}
