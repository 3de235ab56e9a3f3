/*
 * Drives one jousting dinosaur and knight. Each step raises run speed and jolts the lance upward,
 * and each physics step moves the body forward with a bobbing gait and animates the two feet. Init
 * picks a local, AI or remote controller, sets hit points and calls InitValues, and Restart
 * returns the rig to its start for a new round. Local players read touches or a key and, in online
 * mode, send their position on a timer, while remote players blend toward the latest received
 * position and speed.
 */
using UnityEngine;
using System.Collections;

public class Player : MonoBehaviour
{
	public enum ControlType
	{
		LocalPlayer,
		AIPlayer,
		RemotePlayer
	}

	[SerializeField] private bool _testAnimation = false;
	[SerializeField] private PlayerCharacter _startingCharacter;
	private ControlType _controlType;
	[SerializeField] private KeyCode _key = KeyCode.Z;
	[SerializeField] private Rigidbody _dinosaur;
	[SerializeField] private Rigidbody _frontFoot;
	[SerializeField] private Rigidbody _backFoot;
	[SerializeField] private Rigidbody _lance;
	[SerializeField] private Rigidbody _dinoHead;
	[SerializeField] private Rigidbody _dinoJaw;
	[SerializeField] private Rigidbody _knightBody;
	[SerializeField] private KnightHead _knightHead;
	[SerializeField] private Transform _lanceTip;
	[SerializeField] private float _raiseForce = 5f;
	[SerializeField] private float _slowDown = 1f;
	[SerializeField] private float _finalSlowDown = 2f;
	[SerializeField] private float _speedUp = 1f;
	[SerializeField] private float _stepFrequency = 5f;
	[SerializeField] private float _stepHeight = 0.2f;
	[SerializeField] private float _minSpeed = 1f;
	[SerializeField] private float _maxSpeed = 5f;
	[SerializeField] private int _startingHitPoints = 5;
	[SerializeField] private float _aiDifficulty = 0.5f;
	[HideInInspector]
	public bool allowInput = false;
	[SerializeField] private Transform _reversableBase;
	[SerializeField] private GameObject[] _reversableSprites;
	[SerializeField] private bool _isReversed = false;
	[SerializeField] private Soundbank _footsteps;
	[SerializeField] private Soundbank _dinoRoar;
	[SerializeField] private Soundbank _dinoGrowl;
	public string playerName;
	[HideInInspector]
	public bool hitGround = false;

	public bool isComputer
	{
		get { return _controlType == ControlType.AIPlayer; }
	}

	public int maxHitPoints
	{
		get { return _startingHitPoints; }
	}

	public int hitPoints
	{
		get;
		private set;
	}

	public bool isAlive
	{
		get { return hitPoints > 0; }
	}

	/// <summary>
	/// Forward speed in units per second. TakeStep adds _speedUp with no cap, and ControlMoveSpeed
	/// decays the speed and clamps it to 0.._maxSpeed.
	/// </summary>
	public float _runSpeed = 0.0f;
	/// <summary>
	/// Gait phase in radians. Each physics step it advances by speed times frequency, so a faster
	/// run swings the feet faster.
	/// </summary>
	public float _stepping = 0.0f;
	private bool _stopping = false;
	
	private float _startingHeight;
	
	/// <summary>
	/// World y of the front foot at rest. It is the ground line for both feet and the reference for
	/// footstep sounds.
	/// </summary>
	private float _footBasePosition;
	/// <summary>
	/// Local x offset of the front foot from the body. It also sets the stride length of both feet.
	/// </summary>
	private float _footBodyPosition;
	
	private float _aiTimeOfLastStep = 0f;
	private bool _aiGoodThisRound = false;
	private Vector3 _startPosition;
	private int _stepsTakenThisRound = 0;

	private bool _bonusDamagedThisRound = false;
	private float _lastNetSendTime = 0f;
	/// <summary>
	/// Step counter of the last accepted remote update; older or repeated counters are ignored.
	/// </summary>
	private int _lastNetReceivedTime = 0;
	private float _lastNetReceivedPosition = 0f;
	private float _lastNetReceivedSpeed = 0f;
	

	/// <summary>
	/// Setting the position moves the body and puts both feet at the same x offset from it, keeping
	/// the feet's y and z.
	/// </summary>
	public Vector3 position
	{
		get { return _dinosaur.position; }
		set { 
			_dinosaur.position = value;
			Vector3 frontPosition = _frontFoot.position;
			Vector3 backPosition = _backFoot.position;
			frontPosition.x = value.x + _footBodyPosition;
			backPosition.x = value.x + _footBodyPosition;
			_frontFoot.position = frontPosition;
			_backFoot.position = backPosition;
		}
	}

	public Rigidbody dinosaur
	{
		get { return _dinosaur; }
	}

	public Rigidbody knightHead
	{
		get { return _knightHead.headRigidbody; }
	}

	public Vector3 velocity
	{
		get { return transform.right * _runSpeed; }
	}

	public float timeLastStepTaken { get; private set; }

	public bool isSynced
	{
		get; private set;
	}

	[SerializeField] private StateCapture _stateCapture;
	
	private void Awake()
	{
		hitGround = false;
		timeLastStepTaken = -1f;
		// Mirrors each sprite across the base's z plane: new z = 2*base - z. For example, base 1
		// and sprite 3 give -1, which reverses the depth order.
		if (_isReversed)
		{
			foreach (GameObject obj in _reversableSprites)
			{
				Vector3 pos = obj.transform.position;
				pos.z += 2f * (_reversableBase.position.z - pos.z);
				obj.transform.position = pos;
			}
		}
		
		_lance.centerOfMass = Vector3.zero;
		// Without a front foot these values stay 0, and the front-foot code in FixedUpdate is
		// skipped.
		if (_frontFoot != null)
		{
			_footBasePosition = _frontFoot.position.y;
			_footBodyPosition = _frontFoot.transform.localPosition.x - _dinosaur.transform.localPosition.x;
		}
		// The starting height is the base of the bob in FixedUpdate, and the start position is
		// where Restart returns the body.
		_startingHeight = _dinosaur.position.y;
		_startPosition = _dinosaur.position;
	}

	private void Start()
	{
		if (_startingCharacter != null)
			Reskin(_startingCharacter);
	}

	private void InitValues()
	{
		_stopping = false;
		_runSpeed = 0.0f;
		_stepping = 0.0f;
		isSynced = false;
		if (isComputer)
		{
			// Each time values reset, the AI decides whether to play well this round with
			// probability _aiDifficulty; for example, 0.5 gives even odds.
			_aiGoodThisRound = Random.Range(0f, 1f) < _aiDifficulty;
			DebugUtils.Log(gameObject.name + " trying to win? " + _aiGoodThisRound);
		}
		// Seeding the last received position with the current x keeps a remote player from being
		// pulled elsewhere before its first update.
		_lastNetReceivedPosition = position.x;
		_lastNetReceivedTime = 0;
		_lastNetReceivedSpeed = 0f;
	}

	public void Growl(float delay = 0f)
	{
		StartCoroutine(GrowlRoutine(_dinoGrowl, 0.5f, delay, 0f));
	}

	public void Roar(float delay = 0f)
	{
		StartCoroutine(GrowlRoutine(_dinoRoar, 2f, delay, 25f));
	}

	/// <summary>
	/// Waits delay seconds and plays the sound. Then, each frame, it kicks the head up and the jaw
	/// down and tilts the body by sin(pi*t/duration)*bodyTilt, which rises from 0 to the full tilt
	/// at mid-time and falls back. A growl uses tilt 0, and a roar uses 25 degrees over 2 seconds.
	/// The z angle is zeroed at the end because the last frame's tilt is not exactly 0.
	/// </summary>
	private IEnumerator GrowlRoutine(Soundbank bank, float duration, float delay, float bodyTilt)
	{
		yield return new WaitForSeconds(delay);
		bank.Play();
		float t = 0f;
		Vector3 bodyAngle;
		while (t < duration)
		{
			_dinoHead.AddForce(Vector3.up * 1f, ForceMode.VelocityChange);
			_dinoJaw.AddForce(Vector3.down * 1f, ForceMode.VelocityChange);
			bodyAngle = _dinosaur.transform.localRotation.eulerAngles;
			bodyAngle.z = Mathf.Sin(Mathf.PI * (t / duration)) * bodyTilt;
			_dinosaur.transform.localRotation = Quaternion.Euler(bodyAngle);
			yield return null;
			t += Time.deltaTime;
		}
		bodyAngle = _dinosaur.transform.localRotation.eulerAngles;
		bodyAngle.z = 0f;
		_dinosaur.transform.localRotation = Quaternion.Euler(bodyAngle);
	}

	/// <summary>
	/// Below half of max speed this returns 0, at or above it the given points, and above 97% of
	/// max points+1 once per round. With max 5, under 2.5 gives 0 and over 4.85 gives the bonus if
	/// unused. The bonus counts toward the achievement only for a local player outside two-player
	/// mode.
	/// </summary>
	public int GetChargeImpact(int points)
	{
		if (_runSpeed < _maxSpeed * 0.5f)
			return 0;

		if (_runSpeed > _maxSpeed * 0.97f && !_bonusDamagedThisRound)
		{
			if (_controlType == ControlType.LocalPlayer && SingletonBehaviour<GameSession>.instance.mode != GameSession.Mode.TwoPlayer)
			{
				SingletonBehaviour<AchievementManager>.instance.Report("BONUS_DAMAGE_50", 1);
			}
			DebugUtils.Log("Bonus damage from " + gameObject.name);
			_bonusDamagedThisRound = true;
			return points + 1;
		}

		return points;
	}

	public void Init(ControlType controlType)
	{
		_controlType = controlType;
		
		DebugUtils.Log(gameObject.name + " is computer? " + isComputer);
		
		hitPoints = _startingHitPoints;
		
		// The session's AI difficulty replaces the serialized value, except in AI test mode, which
		// keeps the inspector value.
		if (isComputer && SingletonBehaviour<GameSession>.instance.mode != GameSession.Mode.AITest)
		{
			_aiDifficulty = SingletonBehaviour<GameSession>.instance.aiDifficulty;
		}
		
		InitValues();
	}

	/// <summary>
	/// The head is swapped only when the character supplies one, and a Skinable component is
	/// required on this object.
	/// </summary>
	public void Reskin(PlayerCharacter character)
	{
		playerName = character.displayName;
		if (character.replacementHead != null)
		{
			_knightHead.ReplaceHeadSprite(character.replacementHead);
		}
		GetComponent<Skinable>().Reskin(character);
	}

	public void Damage(int points, Vector3 worldPosition)
	{
		// Damage is reported only while alive, and it is flagged as lethal when points meet or
		// exceed the remaining hit points; for example, 2 points at 2 hit points is lethal.
		if (isAlive) 
		{
			Singleton<DamageController>.instance.ReportDamage(this, worldPosition, points, points >= hitPoints);
		}

		// Hit points floor at 0, and once they reach 0 the lance is released from its joint.
		hitPoints = Mathf.Max(0, hitPoints - points);
		DebugUtils.Log(gameObject.name + " took damage: now has " + hitPoints + " hit points");

		if (!isAlive)
		{
			_lance.GetComponent<Lance>().Detach();
		}
	}

	public void Restart()
	{
		// Shifts the whole rig by the body's drift from its start, so every child keeps its
		// offset.
		transform.position += _startPosition - _dinosaur.position;
		InitValues();
		foreach (Bodypart b in GetComponentsInChildren<Bodypart>())
		{
			b.Restart();
		}
		_stepsTakenThisRound = 0;
		_bonusDamagedThisRound = false;
	}

	private void TakeStep()
	{
		// move player
		_runSpeed += _speedUp;
		
		// apply force
		float raiseMult = 1.2f;
		// Each step pushes the lance tip up by a random 85% to 100% of _raiseForce, times 1.2.
		// With force 5, the velocity change is between 5.1 and 6.
		_lance.AddForceAtPosition(Vector3.up * Random.Range(_raiseForce * 0.85f, _raiseForce) * raiseMult, _lanceTip.position, ForceMode.VelocityChange);
		
		// The AI step clock is updated for every player, while the public step time is set only
		// for non-AI players.
		_aiTimeOfLastStep = Time.timeSinceLevelLoad;
		if (!isComputer)
		{
			timeLastStepTaken = Time.timeSinceLevelLoad;
		}
		_stepsTakenThisRound ++;
	}

	public void Stop()
	{
		allowInput = false;
		// Makes ControlMoveSpeed use the final slowdown with a floor of 0.
		_stopping = true;
	}

	private void Update()
	{
		// pause network players
		if (SingletonBehaviour<OnlineFlowController>.instance.isFrozen)
			return;
		
		if (_testAnimation)
		{
			// Lerp(min, max, 0) equals _minSpeed, so test mode eases speed 10% of the way toward
			// the minimum each frame.
			_runSpeed = Mathf.Lerp(_runSpeed, Mathf.Lerp(_minSpeed, _maxSpeed, 0f), 0.1f);
		}
		if (allowInput)
		{
			if (_controlType == ControlType.LocalPlayer)
			{

				// cheat code
				if (Debug.isDebugBuild && Input.GetKey(KeyCode.C))
				{
					// Pushes the lance toward level. Angles above 180 get an upward push scaled by
					// how far they are below 360, and smaller angles get a downward push; for
					// example, 350 gives 0.1 up and 20 gives 0.2 down.
					float angle = _lance.transform.localRotation.eulerAngles.z;
					
					if (angle > 180f && angle < 360f)
					{
						_lance.AddForceAtPosition(Vector3.up * 0.01f * (360f - angle), _lanceTip.position, ForceMode.VelocityChange);
					}
					else if (angle > 0f)
					{
						_lance.AddForceAtPosition(Vector3.down * 0.01f * angle, _lanceTip.position, ForceMode.VelocityChange);
					}
					_runSpeed = _maxSpeed * 0.75f;
				}

				// The hint shows during the first five steps of round one while the game is
				// running, and is hidden otherwise.
				if (_stepsTakenThisRound < 5 && 
				    SingletonBehaviour<GameController>.instance.state == GameController.State.Running &&
				    SingletonBehaviour<GameController>.instance.roundNumber == 1)
				{
					SingletonBehaviour<UIController>.instance.ShowHint(_isReversed, true);
				}
				else
				{
					SingletonBehaviour<UIController>.instance.ShowHint(_isReversed, false);
				}

				if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.R))
				{
					Roar();
				}

				foreach (Touch touch in Input.touches)
				{
					if (touch.phase == TouchPhase.Began)
					{
						// In two-player mode a new touch counts only on this player's half of the
						// screen: the left half when not reversed, the right half when reversed. A
						// touch exactly on the midline counts for neither. In other modes any new
						// touch counts.
						if ((touch.position.x < Screen.width/2 && !_isReversed) || (touch.position.x > Screen.width/2 && _isReversed) || (SingletonBehaviour<GameSession>.instance.mode != GameSession.Mode.TwoPlayer))
						{
							TakeStep();
						}
					}
				}

				// The keyboard key is read only when not running on iPhone or Android.
				if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android && Input.GetKeyDown(_key)) 
				{
					TakeStep();
				}
				
				if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.L))
				{
					_lance.GetComponent<Lance>().Detach();
				}

				// In online mode, the position is sent at most once per the manager's update
				// interval, measured in real time so the time scale has no effect.
				if (SingletonBehaviour<GameSession>.instance.mode == GameSession.Mode.Online && Time.realtimeSinceStartup > (_lastNetSendTime + SingletonBehaviour<OnlineManager>.instance.updateFrequency))
				{
					SendPositionToRemote();
					_lastNetSendTime = Time.realtimeSinceStartup;
				}
			}
			else if (_controlType == ControlType.AIPlayer)
			{
				if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.K))
				{
					hitPoints = 1;
				}

				// The AI can step at most once per 0.1 seconds of level time.
				if (Time.timeSinceLevelLoad - _aiTimeOfLastStep > 0.1f)
				{
					// A well-playing AI steps while the lance angle is strictly between 180 and
					// 355 degrees. Otherwise, on even rounds it steps when the angle is under 15
					// or over 180. On odd rounds it steps when the angle is strictly between 180
					// and 330, or when speed is below half of max.
					float threshold = 180f;
					float max = 355f;
					
					if (!_aiGoodThisRound)
					{
						threshold = 190f;
						max = 360f;

						bool roundSlowPerson = SingletonBehaviour<GameController>.instance.roundNumber % 2 == 0;
						if (roundSlowPerson)
						{
							if (_lance.transform.localRotation.eulerAngles.z < 15f ||
							    _lance.transform.localRotation.eulerAngles.z > 180f)
							{
								TakeStep();
							}
						}
						else
						{
							if ((_lance.transform.localRotation.eulerAngles.z > 180f && _lance.transform.localRotation.eulerAngles.z < 330f) ||
							    _runSpeed < _maxSpeed * 0.5f)
							{
								TakeStep();
							}
						}
					}
					else if (_lance.transform.localRotation.eulerAngles.z > threshold && _lance.transform.localRotation.eulerAngles.z < max)
					{
						TakeStep();
					}
				}
			}
		}
	}

	private void ControlMoveSpeed()
	{		
		// Speed normally decays by _slowDown per second toward a floor of _minSpeed, and after
		// Stop by _finalSlowDown toward 0. Outside the Colliding state the floor is 0.
		float floor = _stopping ? 0f : _minSpeed;
		float slow = _stopping ? _finalSlowDown : _slowDown;
		
		if (SingletonBehaviour<GameController>.instance.state != GameController.State.Colliding)
		{
			floor = 0f;
		}
		
		// Decay applies only while speed is at or above the floor, so the last decay may land
		// under it. With floor 1, speed 1.01, slowdown 1 and a 0.02 step, the result is 0.99.
		// Speed is also capped at max here.
		if (_runSpeed >= floor)
		{
			_runSpeed = Mathf.Clamp(_runSpeed - slow * Time.deltaTime, 0f, _maxSpeed);
		}
	}

	private void FixedUpdate()
	{
		Vector3 newPosition = _dinosaur.position;

		if (_controlType == ControlType.RemotePlayer && allowInput)
		{
			// A remote player's speed moves halfway to the received speed. Its x moves halfway to
			// the received position plus received speed times the time since that update's step.
			// For example, 10 + 2*0.5 = 11, so from x 9 the result is 10.
			_runSpeed = Mathf.Lerp(_runSpeed, _lastNetReceivedSpeed, 0.5f);
			float timePassed = SingletonBehaviour<OnlineFlowController>.instance.EstimateTimePassed(_lastNetReceivedTime);
			float estimatedXPosition = _lastNetReceivedPosition + (_lastNetReceivedSpeed * timePassed);
			newPosition.x = Mathf.Lerp(newPosition.x, estimatedXPosition, 0.5f);
		}
		
		newPosition += transform.right * _runSpeed * Time.fixedDeltaTime;
		// Height bobs between the start height and the start height plus _stepHeight, following
		// |sin(phase)|, so each full phase cycle gives two bobs.
		newPosition.y = _startingHeight + _stepHeight * 1 * Mathf.Abs(Mathf.Sin(_stepping * 1));
		
		_stepping += Time.fixedDeltaTime * _stepFrequency * _runSpeed;

		_dinosaur.position = newPosition;
	
		if (_frontFoot != null)
		{
			Vector3 newFrontPosition = _frontFoot.position;
			
			// Each foot swings along the body's right axis by six times the foot offset times
			// sin(phase). It lifts by four step heights on the positive half of cos(phase). The
			// back foot runs half a cycle (pi) behind, and at speed 1 or less both feet stay on
			// the ground.
			newFrontPosition = newPosition - _footBodyPosition * 6f * transform.right * Mathf.Sin(_stepping);
			newFrontPosition.y = _footBasePosition + _stepHeight * 4f * Mathf.Max(0f, Mathf.Cos(_stepping));
			newFrontPosition.z = _frontFoot.position.z;
			
			if (_runSpeed <= 1)
			{
				newFrontPosition.y = _footBasePosition;
			}

			Vector3 oldPosition = _frontFoot.position;
			// The foot eases toward its target by 50 times the fixed step per call; a 0.02 step
			// gives 1.0, a full snap.
			_frontFoot.position = Vector3.Lerp(_frontFoot.position, newFrontPosition, 50f * Time.fixedDeltaTime);
			
			// A footstep plays when the foot crosses down through 0.1 above the ground line during
			// this step.
			if (oldPosition.y > _footBasePosition + 0.1f)
			{
				if (_frontFoot.position.y < _footBasePosition + 0.1f)
				{
					_footsteps.Play();
				}
			}
		}
		
		if (_backFoot != null)
		{
			Vector3 newBackPosition = _backFoot.position;
			
			newBackPosition = newPosition - _footBodyPosition * 6f * transform.right * Mathf.Sin(_stepping + Mathf.PI);
			newBackPosition.y = _footBasePosition + _stepHeight * 4f * Mathf.Max(0f, Mathf.Cos(_stepping + Mathf.PI));
			newBackPosition.z = _backFoot.position.z;
			
			if (_runSpeed <= 1)
			{
				newBackPosition.y = _footBasePosition;
			}

			Vector3 oldPosition = _backFoot.position;
			_backFoot.position = Vector3.Lerp(_backFoot.position, newBackPosition, 50f * Time.fixedDeltaTime);
			
			if (oldPosition.y > _footBasePosition + 0.1f)
			{
				if (_backFoot.position.y < _footBasePosition + 0.1f)
				{
					_footsteps.Play();
				}
			}
		}
		
		ControlMoveSpeed();
	}

	public StateCapture.PlayerState CaptureState()
	{
		// Captures only hit points, speed, gait phase and step count, and RestoreState writes the
		// same four back.
		StateCapture.PlayerState state = new StateCapture.PlayerState();
		state.hitPoints = hitPoints;
		state.runSpeed = _runSpeed;
		state.stepping = _stepping;
		state.stepsTakenThisRound = _stepsTakenThisRound;
		return state;
	}

	public void RestoreState(StateCapture.PlayerState state)
	{
		hitPoints = state.hitPoints;
		_runSpeed = state.runSpeed;
		_stepping = state.stepping;
		_stepsTakenThisRound = state.stepsTakenThisRound;
	}

	private void SendPositionToRemote()
	{
		networkView.RPC("OnRemotePositionUpdate", RPCMode.Others,
		                SingletonBehaviour<OnlineFlowController>.instance.currentStep,
		                position.x,
		                _runSpeed);
	}

	public void SyncFullState()
	{
		// Only a local player sends its state. The other side restores it through OnFullStateSync,
		// and both sides mark themselves synced.
		if (_controlType == ControlType.LocalPlayer)
		{
			_stateCapture.Capture(gameObject);
			networkView.RPC("OnFullStateSync", RPCMode.Others, _stateCapture.serializedData);
			isSynced = true;
			DebugUtils.Log(gameObject.name + " - Sent my state to remote");
		}
	}

	[RPC]
	private void OnRemoteTookStep()
	{
		// Remote steps are ignored while input is off.
		if (allowInput)
		{
			TakeStep();
		}
	}

	[RPC]
	private void OnRemotePositionUpdate(int time, float position, float speed)
	{
		// Updates whose step counter is not newer than the last one are dropped, so a late packet
		// cannot move the player back.
		if (time > _lastNetReceivedTime)
		{

			_lastNetReceivedPosition = position;
			_lastNetReceivedTime = time;
			_lastNetReceivedSpeed = speed;
		}
	}

	[RPC]
	private void OnFullStateSync(string data)
	{
		_stateCapture.serializedData = data;
		_stateCapture.Restore(gameObject);
		isSynced = true;
		DebugUtils.Log(gameObject.name + " - Received my state from remote");
	}
}
