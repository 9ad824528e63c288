// The host's part: one input line held for its frames, then one line of the player's state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

// Stands in the scene for an enemy's health script: it shows the damage a shot hands on.
public class DamageLog : MonoBehaviour
{
	public float Received;

	void ReceiveDamage(TPSA_Damage damage)
	{
		Received += damage.Damage;
		Debug.Log(name + " received " + damage.Damage + " damage");
	}
}

public partial class Scene
{
	// Holds the names on the line for its frames: "[count] name name=value ...", '#' a comment.
	public string Play(string line)
	{
		string[] words = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
		int frames = 1;
		if (words.Length > 0 && int.TryParse(words[0], out frames))
		{
			words = words.Skip(1).ToArray();
		}
		Engine.Spawned.Clear();
		Engine.Destroyed.Clear();
		Engine.Played.Clear();
		Input.Held.Clear();
		Input.Axes.Clear();
		foreach (string axis in new[] { "Vertical", "Horizontal", "Mouse X", "Mouse Y" })
		{
			CrossPlatformInputManager.SetAxis(axis, 0);
		}
		HashSet<string> virtualButtons = new HashSet<string>();
		foreach (string word in words)
		{
			string[] pair = word.Split('=');
			KeyCode key;
			if (pair.Length == 2)
			{
				Value(pair[0].Replace('_', ' '), float.Parse(pair[1], CultureInfo.InvariantCulture));
			}
			else if (Enum.TryParse(word, out key) || word == "Fire1" || word == "Fire2" || word.StartsWith("Mouse"))
			{
				Input.Held.Add(word);
			}
			else
			{
				virtualButtons.Add(word);
			}
		}
		foreach (string b in virtualButtons.Except(buttons))
		{
			CrossPlatformInputManager.SetButtonDown(b);
		}
		foreach (string b in buttons.Except(virtualButtons))
		{
			CrossPlatformInputManager.SetButtonUp(b);
		}
		buttons = virtualButtons;
		List<string> drawn = new List<string>();
		for (int i = 0; i < Math.Max(frames, 1); i++)
		{
			Engine.Frame();
			Swing();
			drawn.AddRange(GUI.Drawn.Select(t => t.name));
		}
		return Report(drawn);
	}

	// Slider=N moves the zoom slider; Shot=N is an enemy's shot of N damage from the target at the
	// player; any other name is an axis.
	void Value(string name, float value)
	{
		if (name == "Slider")
		{
			ZoomSlider.value = value;
		}
		else if (name == "Shot")
		{
			TPSA_Damage shot = new TPSA_Damage();
			shot.Damage = value;
			shot.ray = new Ray(Target.transform.position, Player.transform.position - Target.transform.position);
			shot.collider = Player.PCollider;
			Player.PCollider.SendMessageUpwards("ReceiveDamage", shot, SendMessageOptions.DontRequireReceiver);
		}
		else if (Mobile)
		{
			CrossPlatformInputManager.SetAxis(name, value);
		}
		else
		{
			Input.Axes[name] = value;
		}
	}

	// Plays the axe's blade: once a swing while the axe is held, what it meets within reach in front of the player.
	void Swing()
	{
		bool attacking = Player.gameObject.activeSelf && Tag(0) == "Attack" && Weapons.CurrentSelectedWeapon?.BulletType == TPSA_BulletType.Type.NoBullet;
		RaycastHit hit;
		Transform body = Player.transform;
		if (attacking && !swung && Physics.Raycast(body.position + Vector3.up * 1.2f, body.forward, out hit, 1.5f))
		{
			Player.HitEnemyWithMelee(hit.collider.gameObject, hit);
		}
		swung = attacking;
	}

	public string Tag(int layer)
	{
		int hash = PAnimator.GetCurrentAnimatorStateInfo(layer).tagHash;
		return hash == 0 ? "-" : States.First(s => Animator.StringToHash(s.Item3) == hash).Item3;
	}

	string Report(List<string> drawn)
	{
		TPSA_WeaponConfig w = Weapons.CurrentSelectedWeapon;
		Camera cam = PlayerCamera.CameraObject;
		string text = string.Format(CultureInfo.InvariantCulture,
			"t={0:0.00} pos={1} yaw={2:0} hp={3} bandages={4} weapon={5} bullets={6} boxes={7} aimed={8} crouch={9} cover={10} grenade={11} dead={12} pickup={13} L0={14} L2={15} timescale={16:0.###} fixed={17:0.###} fov={18:0.#} cull={19} cantaim={20}",
			Time.time, Player.transform.position, Player.transform.eulerAngles.y, Player.Health, Player.Bandages,
			w == null ? "none" : Weapons.GetCurrentWeaponIndex() + "(" + w.WeaponGM.name + ")", w == null ? 0 : w.BulletsLeft, w == null ? 0 : w.BulletBoxCount,
			B(Player.IsAimed), B(Player.IsCrouched), B(Player.IsInCover), B(Player.IsHoldingGrenade), B(Player.IsDead), B(Player.CanPickup),
			Tag(0), Tag(2), Time.timeScale, Time.fixedDeltaTime, cam.fieldOfView, cam.cullingMask, B(Weapons.ReachMinimumDistance));
		if (Player.PredictionLine.enabled)
		{
			text += " line=" + Player.PredictionLine.positionCount;
		}
		if (Mobile)
		{
			text += string.Format(" zoomBtn={0} zoomBtn1={1} fireBtn={2} zoomCanvas={3}", Player.primaryZoomButton.alpha, Player.secondaryZoomBtn.alpha, Player.fireBtn.alpha, B(MobileZoom.activeSelf));
		}
		text += List("spawned", Engine.Spawned) + List("destroyed", Engine.Destroyed) + List("played", Engine.Played) + List("drawn", drawn);
		return text;
	}

	static string B(bool value) { return value ? "1" : "0"; }

	static string List(string title, List<string> items)
	{
		return items.Count == 0 ? "" : " " + title + "=" + string.Join(",", items.GroupBy(s => s).Select(g => g.Count() > 1 ? g.Key + "x" + g.Count() : g.Key));
	}
}
