/*
 * Implements a dash switch solid that, when hit from its open side, sets session flags and slides
 * into its pressed position, also pressing each other unpressed switch with the same non-empty
 * group ID and side. The constructor turns the side into a collider shape, sprite placement,
 * pressed target and the one direction that presses it. OnDashed is the single press entry point,
 * reached by player dashes and, through the hooks Load installs, by gliders, seekers and Theo
 * crystals. SyncPress does only the visual press, so grouped partners move without repeating
 * sound, rumble or flags.
 */
using System;
using System.Collections.Generic;
using Celeste.Mod.Entities;
using Celeste.Mod.ReflectingPool.Utils;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.ReflectingPool.Entities;

/// <summary>
/// Tracked with inheritance so the Tracker lookup in OnDashed finds every switch in the level,
/// subclasses included.
/// </summary>
[Tracked(true)]
[CustomEntity("ReflectingPool/GroupedDashSwitch")]
public class GroupedDashSwitch : Solid
{
	public enum Sides
	{
		Up,
		Down,
		Left,
		Right
	}

	private Sides side;

	private Vector2 pressedTarget;

	private bool pressed;

	private Vector2 pressDirection;

	private Sprite sprite;

	private string spriteName;
	
	public string flag;

	public bool flagState;

	public string groupId;
	
	public string particleColor1, particleColor2;

	public ParticleType P_PressA;

	public ParticleType P_PressB;

	public GroupedDashSwitch(EntityData data, Vector2 offset)
		: base(data.Position + offset, data.Width, data.Height, safe: true)
	{
		// Lets the switch keep updating during room transitions, so a running press tween keeps
		// advancing.
		base.Tag = Tags.TransitionUpdate;
		side = data.Enum("side", Sides.Up);
		spriteName = data.Attr("sprite", "default");

		flag = data.Attr("flag", "");
		flagState = data.Bool("flagState", true);
		
		groupId = data.Attr("group", "");
		
		particleColor1 = data.Attr("particleColor1", "99e550");
		particleColor2 = data.Attr("particleColor2", "d9ffb5");
		
		P_PressA = new ParticleType
		{
			Color = Calc.HexToColor(particleColor1),
			Color2 = Calc.HexToColor(particleColor2),
			ColorMode = ParticleType.ColorModes.Blink,
			Size = 1f,
			SizeRange = 0f,
			SpeedMin = 60f,
			SpeedMax = 80f,
			LifeMin = 0.8f,
			LifeMax = 1.2f,
			DirectionRange = (float)Math.PI * 2f / 9f,
			SpeedMultiplier = 0.2f
		};
		// Copies A, then makes faster particles (100–110 instead of 60–80) in half the arc (π/9
		// instead of 2π/9).
		P_PressB = new ParticleType(P_PressA)
		{
			SpeedMin = 100f,
			SpeedMax = 110f,
			DirectionRange = (float)Math.PI / 9f
		};
		Add(sprite = GFX.SpriteBank.Create("dashSwitch_" + spriteName));
		sprite.Play("idle");
		// The collider ignores the placed width and height: 16×8 for Up/Down, 8×16 for Left/Right.
		if (side == Sides.Up || side == Sides.Down)
		{
			base.Collider.Width = 16f;
			base.Collider.Height = 8f;
		}
		else
		{
			base.Collider.Width = 8f;
			base.Collider.Height = 16f;
		}

		// Each side fixes the end position (8 px along pressDirection) and the pressing direction;
		// e.g. Up at (100, 50) is pressed by a downward hit (UnitY, y grows downward) and moves to
		// (100, 58).
		switch (side)
		{
			case Sides.Up:
				sprite.Position = new Vector2(8f, 8f);
				sprite.Rotation = -(float)Math.PI / 2f;
				pressedTarget = Position + Vector2.UnitY * 8f;
				pressDirection = Vector2.UnitY;
				break;
			case Sides.Down:
				sprite.Position = new Vector2(8f, 0f);
				sprite.Rotation = (float)Math.PI / 2f;
				pressedTarget = Position + -Vector2.UnitY * 8f;
				pressDirection = -Vector2.UnitY;
				break;
			case Sides.Right:
				sprite.Position = new Vector2(8f, 8f);
				sprite.Rotation = 0f;
				pressedTarget = Position + Vector2.UnitX * 8f;
				pressDirection = Vector2.UnitX;
				break;
			case Sides.Left:
				sprite.Position = new Vector2(0f, 8f);
				sprite.Rotation = (float)Math.PI;
				pressedTarget = Position + -Vector2.UnitX * 8f;
				pressDirection = -Vector2.UnitX;
				break;
		}

		OnDashCollide = OnDashed;
	}

	/// <summary>
	/// Must be paired with Unload; the hooks let non-player objects press switches by calling
	/// OnDashCollide with a null player.
	/// </summary>
	public static void Load()
	{
		On.Celeste.Glider.OnCollideH += onGliderCollideH;
		On.Celeste.Seeker.SlammedIntoWall += onSeekerSlammedIntoWall;
		On.Celeste.TheoCrystal.OnCollideH += onTheoCrystalCollideH;
		On.Celeste.TheoCrystal.OnCollideV += onTheoCrystalCollideV;
	}

	public static void Unload()
	{
		On.Celeste.Glider.OnCollideH -= onGliderCollideH;
		On.Celeste.Seeker.SlammedIntoWall -= onSeekerSlammedIntoWall;
		On.Celeste.TheoCrystal.OnCollideH -= onTheoCrystalCollideH;
		On.Celeste.TheoCrystal.OnCollideV -= onTheoCrystalCollideV;
	}

	private static void onGliderCollideH(On.Celeste.Glider.orig_OnCollideH orig, Glider self, CollisionData data)
	{
		// Direction is the sign of horizontal speed; zero speed gives Vector2.Zero, which matches
		// no pressDirection. The original handler still runs afterwards.
		if (data.Hit is GroupedDashSwitch dashSwitch) dashSwitch.OnDashCollide(null, Vector2.UnitX * Math.Sign(self.Speed.X));
		orig(self, data);
	}

	private static void onSeekerSlammedIntoWall(On.Celeste.Seeker.orig_SlammedIntoWall orig, Seeker self, CollisionData data)
	{
		if (data.Hit is GroupedDashSwitch dashSwitch) dashSwitch.OnDashCollide(null, Vector2.UnitX * Math.Sign(self.Speed.X));
		orig(self, data);
	}

	private static void onTheoCrystalCollideH(On.Celeste.TheoCrystal.orig_OnCollideH orig, TheoCrystal self, CollisionData data)
	{
		if (data.Hit is GroupedDashSwitch dashSwitch) dashSwitch.OnDashCollide(null, Vector2.UnitX * Math.Sign(self.Speed.X));
		orig(self, data);
	}
	
	private static void onTheoCrystalCollideV(On.Celeste.TheoCrystal.orig_OnCollideV orig, TheoCrystal self, CollisionData data)
	{
		if (data.Hit is GroupedDashSwitch dashSwitch) dashSwitch.OnDashCollide(null, Vector2.UnitY * Math.Sign(self.Speed.Y));
		orig(self, data);
	}

	public override void Added(Scene scene)
	{
		base.Added(scene);
		// Check if switch is triggered on spawning in room
		if (FlagHelper.FlagCheck(SceneAs<Level>(), flag) == flagState)
		{
			// Snaps straight to the pressed state without tween, sound or particles, and sets no
			// flags and syncs no group.
			sprite.Play("pushed");
			Position = pressedTarget;
			pressed = true;
			Collidable = false;
		}
	}
	
	public DashCollisionResults OnDashed(Player player, Vector2 direction)
	{
		// Exact vector equality: only a hit along pressDirection counts, and a pressed switch
		// ignores later hits.
		if (!pressed && direction == pressDirection)
		{
			Input.Rumble(RumbleStrength.Light, RumbleLength.Medium);
			Audio.Play("event:/game/05_mirror_temple/button_activate", Position);
			// Set flag within the level
			foreach (KeyValuePair<string, bool> keyValuePair in FlagHelper.GetFlagsToSet(flag, flagState))
			{
				SceneAs<Level>().Session.SetFlag(keyValuePair.Key, keyValuePair.Value);
			}
			SyncPress(direction);
			// Syncing with grouped switches
			if (!string.IsNullOrEmpty(groupId))
			{
				// Partners must share both groupId and side; they get only the visual press.
				foreach (GroupedDashSwitch groupedDashSwitch in SceneAs<Level>().Tracker.GetEntities<GroupedDashSwitch>())
				{
					if (groupedDashSwitch != this && groupedDashSwitch.groupId == groupId && groupedDashSwitch.side == side && !groupedDashSwitch.pressed)
					{
						groupedDashSwitch.SyncPress(direction);
					}
				}
			}
		}
		// Rebound is returned even when nothing was pressed.
		return DashCollisionResults.Rebound;
	}
	public void SyncPress(Vector2 direction)
	{
		pressed = true;
		sprite.Play("push");
		Collidable = false;
		// Lerping from the current Position each frame still lands exactly on pressedTarget once
		// Eased reaches 1 after 0.2 s.
		Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 0.2f, start: true);
		tween.OnUpdate = delegate(Tween t)
		{
			MoveTo(Vector2.Lerp(Position, pressedTarget, t.Eased));
		};
		Add(tween);
		// Runs before the tween's first update, so the switch first jumps 2 px back and then
		// slides 10 px forward into place.
		Position -= pressDirection * 2f;
		// Aimed at sprite.Rotation − π; for Up that is −3π/2, straight down, the press direction,
		// spread 6 px across the hit axis.
		SceneAs<Level>().ParticlesFG.Emit(P_PressA, 10, Position + sprite.Position, Calc.Perpendicular(direction) * 6f, sprite.Rotation - (float)Math.PI);
		SceneAs<Level>().ParticlesFG.Emit(P_PressB, 4, Position + sprite.Position, Calc.Perpendicular(direction) * 6f, sprite.Rotation - (float)Math.PI);
	}
}
