/*
 * Reskins a character hierarchy: Awake records each renderer's shared material by GameObject name,
 * and Reskin restores those before applying the character's find and replace pairs.
 */
using UnityEngine;
using System.Collections.Generic;

public class Skinable : MonoBehaviour {
	private Dictionary<string, Material> _startingMaterials;
	
	private void Awake() {
		_startingMaterials = new Dictionary<string, Material>();
		SetStartingMaterials(gameObject);
	}
	
	private void SetStartingMaterials(GameObject obj) {
		if(obj.renderer != null) {
			// Keyed by name, so children with the same name share one entry and the last one
			// visited wins.
			_startingMaterials[obj.name] = obj.renderer.sharedMaterial;
		}
		
		for(int i = 0; i < obj.transform.GetChildCount(); ++i) {
			SetStartingMaterials(obj.transform.GetChild(i).gameObject);
		}
	}
	
	private void RestoreStartingMaterials(GameObject obj) {
		if(obj.renderer != null && _startingMaterials.ContainsKey(obj.name)) {
			obj.renderer.sharedMaterial = _startingMaterials[obj.name];
		}
		
		for(int i = 0; i < obj.transform.GetChildCount(); ++i) {
			RestoreStartingMaterials(obj.transform.GetChild(i).gameObject);
		}
	}
	
	public void Reskin(PlayerCharacter character) {
		// Restoring first undoes the previous skin, so the find materials match originals again.
		RestoreStartingMaterials(gameObject);
		
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		
		foreach(Renderer renderer in renderers) {
			foreach(PlayerCharacter.MaterialReplace replace in character.replacementMaterials) {
				// Pairs apply in order, so a later pair can replace an earlier pair's result;
				// SkipSkin-tagged renderers keep their material.
				if(renderer.gameObject.tag != "SkipSkin" && renderer.sharedMaterial == replace.find) {
					renderer.sharedMaterial = replace.replace;
				}
			}
		}
	}
}
