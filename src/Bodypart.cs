/*
 * Handles collisions for one jointed body part of a Player. Ground hits set the player's hitGround
 * flag and play a sound. The first Joust-layer hit since the last Restart spawns effects and
 * damages the player by the attacking player's charge impact. If that kills the player, it removes
 * the HingeJoint so the part flies loose, and FixedUpdate brakes it from then on. OnJointBreak
 * treats a physics break of the joint as a kill.
 */
using UnityEngine;

public class Bodypart : MonoBehaviour {
	[SerializeField]
	private Player _player;
	
	[SerializeField]
	private GameObject _particleEffectPrefab;
	
	[SerializeField]
	private GameObject _impactEffectPrefab;
	
	[SerializeField]
	private ParticleSystem[] _choppedParticles;
	
	[SerializeField]
	private GameObject _hitComment;
	
	[SerializeField]
	private Soundbank _groundHitSound;
	
	[SerializeField]
	private Soundbank _lanceImpactSound;
	
	[SerializeField]
	private Soundbank _detachmentSound;
	
	[SerializeField]
	private int _hitPoints = 1;
	
	/// <summary>
	/// Latches after the first Joust hit so later contacts deal no damage; only Restart clears it.
	/// </summary>
	private bool _collided;
	
	private bool _flyingFree;
	
	private void Start() {
		_flyingFree = false;
		_collided = false;
	}
	
	public void SetPlayer(Player player) {
		_player = player;
	}
	
	public void Restart() {
		_collided = false;
	}
	
	private string GetRootName(GameObject obj) {
		while(obj.transform.parent != null) {
			obj = obj.transform.parent.gameObject;
		}
		
		return obj.name;
	}
	
	private void OnCollisionEnter(Collision collision) {		
		
		// Checked before the latch so ground hits still register after a lance hit.
		if(collision.gameObject.layer == LayerMask.NameToLayer("Ground")) {
			_player.hitGround = true;
			if(_groundHitSound != null) {
				_groundHitSound.Play();
			}
		}
		
		DebugUtils.Log(GetRootName(gameObject) + "'s " + gameObject.name + " collided with " + GetRootName(collision.gameObject) + "'s " + collision.gameObject.name);
		
		if(_collided) {
			return;
		}
		
		if(collision.gameObject.layer == LayerMask.NameToLayer("Joust")) {
			DebugUtils.Log(GetRootName(collision.gameObject) + "'s " + collision.gameObject.name + " hit " + GetRootName(gameObject) + "'s " + gameObject.name + " with force of " + collision.impactForceSum.magnitude);
			
			if(_particleEffectPrefab != null) {
				GameObject particles = Instantiate(_particleEffectPrefab, 
					collision.contacts[0].point, 
					Quaternion.LookRotation(collision.contacts[0].normal)) as GameObject;
				particles.transform.parent = transform;
			}
			
			if(_impactEffectPrefab != null) {
				Instantiate(_impactEffectPrefab, 
					collision.contacts[0].point + Vector3.back * 4.0f, 
					Quaternion.LookRotation(collision.contacts[0].normal));
			}
			
			// The Lance is looked up on the hitting collider's parent; without one the damage is
			// 0, but Damage is still called.
			Lance lance = collision.gameObject.transform.parent.gameObject.GetComponent<Lance>();
			int damage = 0;
			if(lance != null) {
				damage = lance.player.GetChargeImpact(_hitPoints);
			}
			
			_player.Damage(damage, collision.contacts[0].point);
			
			//chop it!!
			if(!_player.isAlive) {
				HingeJoint joint = GetComponent<HingeJoint>();
				
				if(joint != null) {
					foreach(ParticleSystem particle in _choppedParticles) {
						particle.Play();
					}
					
					Destroy(joint);
					
					if(_detachmentSound != null) {
						_detachmentSound.Play();
					}
					
					// Fires only for a part set to 2 hit points whose owner is
					// computer-controlled.
					if(_player.isComputer && _hitPoints == 2) {
						AchievementManager.instance.Report("DECAPITATE_30");
					}
					
					_flyingFree = true;
				}
			} else {
				if(_lanceImpactSound != null) {
					_lanceImpactSound.Play();
				}
			}
			
			_collided = true;
		}
	}
	
	private void FixedUpdate() {
		if(_flyingFree) {
			// Removes a share of velocity each physics step, and the share grows with speed: 0.5 ×
			// clamp(speed / 130). Example: at 65 units/s a quarter is removed, and at 130 or more,
			// half.
			rigidbody.AddForce(-rigidbody.velocity * 0.5f * Mathf.Clamp01(rigidbody.velocity.magnitude / 130.0f), ForceMode.VelocityChange);
		}
	}
	
	private void OnJointBreak() {
		DebugUtils.Log("Joint broken for " + gameObject.name);
		_player.Damage(999, transform.position);
	}
}
