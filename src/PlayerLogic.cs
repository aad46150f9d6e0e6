/*
 * Drives the runner character. Each frame, Update moves it along x by speed and integrates the
 * vertical motion of the current state. It then probes LevelLogic around the position for floor,
 * obstacles and items, switches state or raises events, hands the position to LevelRenderer and
 * finally reads input. Touches on the screen halves and the A and S keys call Jump, JumpRelease,
 * Slide and SlideRelease; a jump or slide pressed mid-air is buffered and replayed on landing.
 * Vertical y is negative upward, so y >= 0 means at or below floor level.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Needs LevelRenderer and LevelLogic on the same GameObject; Start fetches them, and Reset,
/// Startup and the state methods write to the renderer, so Start must run first.
/// </summary>
public class PlayerLogic : MonoBehaviour {
	public PlayerState state;
	/// <summary>
	/// Inspector running speed; Start copies it into endSpeed, and the intro ramp overwrites it
	/// until Run restores it.
	/// </summary>
	public float speed = 10f;
	public float startPositionX = 2f;
	public bool invincible = false;
	public float introSpeed = 5f;
	public AudioClip jumpLandSound;
	public AudioClip slideSound;
	public AudioClip fallSound;
	public AudioClip collideSound;
	public AudioClip[] jumpSounds;
	[HideInInspector]
	public Vector3 position;
	[HideInInspector]
	public AudioSource audioSource;
	
	/// <summary>
	/// Vertical accelerations in units per second squared with y pointing down. With the defaults,
	/// a jump launched at -20 against 100 reaches its peak after 0.2 s.
	/// </summary>
	public float pubJumpYRiseAcc = 100f;
	/// <summary>
	/// Hover acceleration is used for a jump's descent while the button is held and for falling off
	/// the floor; JumpRelease swaps in pubJumpYFallAcc.
	/// </summary>
	public float pubJumpYHoverAcc = 20f;
	public float pubJumpYFallAcc = 150f;
	public float pubJumpVel = -20f;
	/// <summary>
	/// A held slide lasts maxSlideSeconds. Releasing removes 1 - 0.3 = 0.7 s from the countdown, so
	/// a slide ends after the longer of the time held and minSlideSeconds.
	/// </summary>
	public float maxSlideSeconds = 1f;
	public float minSlideSeconds = 0.3f;
	/// <summary>
	/// A jump pressed in the air is replayed on landing only if pressed within this window; it is
	/// also the step of the item look-ahead loop.
	/// </summary>
	public const float JumpTimingToleranceSec = 0.1f;

	[HideInInspector]
	public float introDuration;
	[HideInInspector]
	public float introPositionX;
	
	/// <summary>
	/// Set by Startup; anchors the intro speed ramp in Update.
	/// </summary>
	private float startTime = -1f;

	/// <summary>
	/// Full running speed, restored by Reset and Run.
	/// </summary>
	private float endSpeed;

	/// <summary>
	/// Vertical velocity; negative means moving up.
	/// </summary>
	private float yVel;
	
	private float jumpYRiseAcc;
	/// <summary>
	/// Starts each jump as the hover acceleration and becomes pubJumpYFallAcc after release; it is
	/// only used once the jump has passed its peak.
	/// </summary>
	private float jumpYFallAcc;

	/// <summary>
	/// Remaining slide time; Slide sets it and SlideRelease shortens it, and Update switches to Run
	/// when it runs out.
	/// </summary>
	private float slideCountdown;

	private LevelRenderer levelRenderer;
	private LevelLogic level;

	/// <summary>
	/// Buffered requests made during a jump; the landing code in Update consumes them.
	/// </summary>
	private bool wantSlide = false;
	private bool wantJump = false;
	private float wantJumpSince;
	private bool goalReached = false;
	/// <summary>
	/// Previous frame's touch state, so a held touch triggers Jump or Slide once and lifting it
	/// triggers one release.
	/// </summary>
	private bool touchJump;
	private bool touchSlide;
	private bool jumpRising;
	private float jumpStartTime;
	private PlayerDeathType deathType;
	
	/// <summary>
	/// Raised before every obstacle death and when a fall begins.
	/// </summary>
	public event EventHandler OnLastValidProgress;
	public event PlayerDeathHandler OnDeath;
	public event EventHandler OnGoal;
	public event PlayerCollectedItemHandler OnItemCollected;

	// Use this for initialization
	void Start () {
		levelRenderer = GetComponent<LevelRenderer>();
		level = GetComponent<LevelLogic>();
		// Uses the GameObject's own audio source only when none was assigned in the inspector.
		if(!audioSource)
			audioSource = audio;
		
		position.x = startPositionX;
		endSpeed = speed;
		// endSpeed must already be set here because Reset restores speed from it.
		Reset(false);
	}
	
	public void Reset(bool intro)
	{
		state = PlayerState.Standing;
		if (intro) {
			introDuration = 2f;
			// The player is placed back by the distance covered while speed ramps linearly from
			// introSpeed to endSpeed. With the defaults that is (10 + 5) / 2 * 2 = 15 units, so a
			// start position of 2 becomes -13.
			introPositionX = startPositionX - ((endSpeed + introSpeed) / 2f) * introDuration;
		} else {
			introPositionX = startPositionX;
		}
		position = new Vector3(introPositionX, 0, 0);
		speed = endSpeed;
		
		levelRenderer.playerPosition = position;
		levelRenderer.playerAnimation = PlayerAnimation.Standing;
		
		wantSlide = false;
		wantJump = false;
		goalReached = false;
	}
	
	private void processInput() {
		
		// Input only counts while Running, Jumping or Sliding and before the goal.
		if(state == PlayerState.Intro || state == PlayerState.Dead || state == PlayerState.Standing || state == PlayerState.Falling || goalReached)
			return;
		
		bool jump = false, slide = false;
		
	
		// Any touch right of the screen centre means jump and any other touch means slide; several
		// touches simply combine.
		foreach (Touch t in Input.touches) {
			if (t.position.x > Screen.width / 2)
				jump = true;
			else
				slide = true;
		}
		
		if(jump && !touchJump) {
			touchJump = true;
			Jump();
		} else if(!jump && touchJump) {
			touchJump = false;
			JumpRelease();
		}
		
		if(slide && !touchSlide) {
			touchSlide = true;
			Slide();
		} else  if(!slide && touchSlide) {
			touchSlide = false;
			SlideRelease();
		}
		
		// Keys work alongside touches, so both paths can call the same method in one frame.
		if(Input.GetKeyDown (KeyCode.A))
			Jump();
		if(Input.GetKeyUp (KeyCode.A))
			JumpRelease();
		if(Input.GetKeyDown (KeyCode.S))
			Slide();
		if(Input.GetKeyUp (KeyCode.S))
			SlideRelease();
	}
	
	/// <summary>
	/// The element is looked up at layer y (cast to Niveau) and at column (int)x, which truncates
	/// toward zero. Without collisionCorners the whole cell collides; otherwise the point must lie
	/// inside the polygon.
	/// </summary>
	private LevelElementReference getCollidingElement(float x, float y) {
		LevelElementReference elem = level.GetElementReference((Niveau) y, (int)x);
		if(elem == null)
			return null;
		
		Vector3[] corners = elem.Element.collisionCorners;
		if(corners != null) {
			// look at sign of cross product to determine if player position is outside of closed area
			Vector3 relPos = new Vector3(x - elem.StartX, y - elem.StartY, 0);
			// A point on the positive-cross side of any edge is rejected. The test therefore
			// expects a convex polygon with its inside on the non-positive side of every edge, and
			// points exactly on an edge count as inside.
			for(int i = 0; i < corners.Length - 1; i++) {
				Vector3 side = corners[i+1] - corners[i];
				if(Vector3.Cross(side, relPos - corners[i]).z > 0) return null;
			}
			// Closes the polygon with the edge from the last corner back to the first.
			Vector3 closingSide = corners[0] - corners[corners.Length-1];
			if(Vector3.Cross(closingSide, relPos - corners[corners.Length-1]).z > 0) return null;
		}
		
		return elem;
	}
	
	/// <summary>
	/// Same test as getCollidingElement, but on the Item layer and relative to ItemY. Items without
	/// corners only hit inside their one-unit band [ItemY, ItemY + 1).
	/// </summary>
	private LevelElementReference getCollidingItemElement(float x, float y) {
		LevelElementReference elem = level.GetElementReference(Niveau.Item, (int)x);
		if(elem == null)
			return null;
		
		Vector3[] corners = elem.Element.collisionCorners;
		if(corners != null) {
			// look at sign of cross product to determine if player position is outside of closed area
			Vector3 relPos = new Vector3(x - elem.StartX, y - elem.ItemY, 0);
			for(int i = 0; i < corners.Length - 1; i++) {
				Vector3 side = corners[i+1] - corners[i];
				if(Vector3.Cross(side, relPos - corners[i]).z > 0) return null;
			}
			Vector3 closingSide = corners[0] - corners[corners.Length-1];
			if(Vector3.Cross(closingSide, relPos - corners[corners.Length-1]).z > 0) return null;
		} else {
			float relPosY = y - elem.ItemY;
			if(relPosY < 0 || relPosY >= 1) return null;
		}
		
		return elem;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Intro and falling deaths advance x in their own cases below.
		if(state == PlayerState.Running || state == PlayerState.Jumping || state == PlayerState.Sliding || state == PlayerState.Falling)
			position.x += Time.deltaTime * speed;
		
		switch(state) {
			case PlayerState.Intro:
				// f is 0 at Startup and 1 two seconds later, so speed blends from introSpeed to
				// endSpeed; with the defaults, at 1 s it is (5 + 10) / 2 = 7.5.
				float f = (Time.time - startTime) / 2f;
				speed = (1 - f) * introSpeed + f * endSpeed;
				position.x += Time.deltaTime * speed;
				break;
			
			case PlayerState.Running:
				checkGoal();
				break;
			
			case PlayerState.Jumping:
				float accel;
				
				if(jumpRising)
					accel = jumpYRiseAcc;
				else
					accel = jumpYFallAcc;
				
				// Trial velocity after a full frame, used only to detect that the peak was
				// crossed.
				float jumpVelY = yVel + accel * Time.deltaTime; 
				float deltaY = Time.deltaTime;
				
				if(jumpRising && jumpVelY > 0) {
					// this happens when we are still rising but switch to falling, which is before y position gets negative
					// so we have to handle it here, not in falling case below
					// we use this calculation to make rising/falling transition smooth
					float timeToPeak = pubJumpVel / -pubJumpYRiseAcc;
					float overshoot = Time.time - (jumpStartTime + timeToPeak);
					
					jumpRising = false;
					
					deltaY = overshoot; // this frame will be handled normally, with timestep = overshoot after turning point
					
					accel = jumpYFallAcc; // apply falling acceleration already
					
					yVel = 0; // reset vertical velocity
					position.y = 0 + (pubJumpVel + pubJumpYRiseAcc * timeToPeak / 2) * timeToPeak; // make it appear as if this update step would be falling normally
				}
				
				// Constant-acceleration step: displacement is (v + a*dt/2)*dt, exact while a is
				// fixed within the step.
				position.y += (yVel + accel * deltaY / 2) * deltaY;
				yVel += accel * deltaY;
				
				checkGoal();
				break;
			
			case PlayerState.Sliding:
				slideCountdown -= Time.deltaTime;
				if(slideCountdown <= 0)
					Run();
				checkGoal();
				break;
			
			case PlayerState.Falling:
				// Falling uses the hover acceleration, and the fall turns into death once y is
				// more than 0.5 below floor level.
				if(position.y > 0.5f) {
					Die (PlayerDeathType.Falling);
				} else {
					position.y += (yVel + pubJumpYHoverAcc * Time.deltaTime) * Time.deltaTime;
					yVel += pubJumpYHoverAcc * Time.deltaTime;
				}
				break;
			
			case PlayerState.Dead:
				// Only falling deaths keep moving; a colliding death freezes in place.
				if(deathType == PlayerDeathType.Falling) {
					position.x += Time.deltaTime * speed;
					position.y += (yVel + pubJumpYHoverAcc * Time.deltaTime) * Time.deltaTime;
					yVel += pubJumpYHoverAcc * Time.deltaTime;
				}
				break;
		}
		
		if(state != PlayerState.Dead) {
			// If the point under the feet does not carry or it kills, a point half a unit ahead is
			// tried, so the hero does not drop at tile seams.
			LevelElementReference colliding = getCollidingElement(position.x, (int)Niveau.Floor);
			if(colliding == null || !colliding.Element.isCarrying || colliding.Element.isKilling)
				colliding = getCollidingElement(position.x + 0.5f, (int)Niveau.Floor);
			
			// Obstacles are probed 0.2 units ahead of the player's x.
			LevelElementReference collidingFloorObstacle = getCollidingElement(position.x + 0.2f, (int)Niveau.FloorObstacle);
			LevelElementReference collidingCeilingObstacle = getCollidingElement(position.x + 0.2f, (int)Niveau.CeilingObstacle0);
			LevelElementReference collidingItem = null;
			
			// A slider reaches items up to 0.75 units high; a runner or jumper reaches 1.1.
			float itemReachHeight = state == PlayerState.Sliding ? 0.75f : 1.1f;
			
			// Scans offsets from 0.7 ahead back to just behind the player to cover the distance
			// travelled since the last frame. At speed 10 and 1/60 s, the offsets run 0.7 down to
			// -0.1. The same item can be reported many times per frame, so OnItemCollected
			// handlers must cope with repeats.
			for(float timing = 0.7f; timing > -Time.deltaTime * speed; timing -= JumpTimingToleranceSec)
			{
				// look at a few y positions along the player to avoid weird behaviour from trying to collide right at the border
				for(float yOff = 0; yOff < itemReachHeight; yOff += (1 / 5f)) {
					collidingItem = getCollidingItemElement(position.x + timing, position.y + 2 - yOff);
					if(collidingItem != null && OnItemCollected != null)
						OnItemCollected(this, collidingItem);
				}
				
				// also check touching the bottom of the item
				collidingItem = getCollidingItemElement(position.x + timing, position.y + 2 - itemReachHeight);
				if(collidingItem != null && OnItemCollected != null)
					OnItemCollected(this, collidingItem);
			}
			
			// A killing floor only pierces a runner or slider. Returning skips this frame's
			// renderer update and input.
			if(colliding!=null && colliding.Element.isKilling && !goalReached && !invincible)
			{
				if(state == PlayerState.Running || state == PlayerState.Sliding)
				{
					GetPierced();
					return;
				}
			}
			
			// A jump back at floor level lands. Run resets y to 0; then a buffered slide wins over
			// a buffered jump, and the jump is replayed only if it was pressed within
			// JumpTimingToleranceSec.
			if(colliding != null && colliding.Element.isCarrying) {
				if(state == PlayerState.Jumping && position.y >= 0) {
					Run();
					if(wantSlide) {
						Slide();
					} else if(wantJump && Time.time - wantJumpSince < JumpTimingToleranceSec) {
						Jump();
					} else {
						playSound(jumpLandSound);
					}
				}
			} else if(!goalReached && !invincible) {
				if(state == PlayerState.Running || state == PlayerState.Sliding || (state == PlayerState.Jumping && position.y >= 0)) {
					Fall();
					return;
				}
			}
			
			if(collidingFloorObstacle != null && collidingFloorObstacle.Element.isKilling && !goalReached && !invincible) {
				// A floor obstacle also hits a jump that is still less than one unit high.
				if(state == PlayerState.Running || state == PlayerState.Sliding || (state == PlayerState.Jumping && position.y > -1)) {
					HitLowObstacle();
					return;
				}
			}
			
			if(collidingCeilingObstacle != null && collidingCeilingObstacle.Element.isKilling && !goalReached && !invincible) {
				// Sliding passes under a ceiling obstacle.
				if(state == PlayerState.Running || state == PlayerState.Jumping) {
					HitHighObstacle();
					return;
				}
			}
		}
		
		// Sent every frame, including while dead, so the renderer follows death motion.
		levelRenderer.playerPosition = position;
		
		// Input is read after the physics step, so a press changes movement from the next frame
		// on.
		processInput();
	}
	
	/// <summary>
	/// Fires Goal once x reaches level.Goal; the goalReached flag keeps it from firing again. It is
	/// only called while Running, Jumping or Sliding.
	/// </summary>
	private void checkGoal()
	{
		if(goalReached)
			return;
		
		if(position.x >= level.Goal)
		{
			Goal ();
			return;
		}
	}
	
	/// <summary>
	/// All three obstacle hits report last valid progress and then die as Overran.
	/// </summary>
	private void HitHighObstacle()
	{
		if(OnLastValidProgress != null)
			OnLastValidProgress(this, null);
		Die(PlayerDeathType.Overran);
	}
	
	private void HitLowObstacle()
	{
		if(OnLastValidProgress != null)
			OnLastValidProgress(this, null);
		Die(PlayerDeathType.Overran);
	}
	
	private void GetPierced()
	{
		if(OnLastValidProgress != null)
			OnLastValidProgress(this, null);
		Die(PlayerDeathType.Overran);
	}
	
	public void Fall()
	{
		if(state == PlayerState.Falling)
			return;
		
		state = PlayerState.Falling;
		// A player who was sliding keeps the slide pose while falling.
		if(levelRenderer.playerAnimation != PlayerAnimation.Sliding)
			levelRenderer.playerAnimation = PlayerAnimation.JumpingOrFalling;
		if(OnLastValidProgress != null)
			OnLastValidProgress(this, null);
	}
	
	/// <summary>
	/// OnDeath is raised before the state changes, so listeners still see the previous state.
	/// </summary>
	public void Die(PlayerDeathType deathType)
	{
		if(OnDeath != null)
			OnDeath(this, deathType);
		
		state = PlayerState.Dead;
		this.deathType = deathType;
		if(deathType == PlayerDeathType.Falling) {
			levelRenderer.playerAnimation = PlayerAnimation.DeadFalling;
			playSound(fallSound);
		} else {
			levelRenderer.playerAnimation = PlayerAnimation.DeadColliding;
			playSound(collideSound);
		}
	}
	
	public void Startup() {
		// Ignored while already in intro so startTime is not reset mid-ramp.
		if(state == PlayerState.Intro)
			return;
		
		state = PlayerState.Intro;
		startTime = Time.time;
		position.y = 0;
		yVel = 0;
		slideCountdown = 0;
		
		levelRenderer.playerAnimation = PlayerAnimation.Running;
	}
	
	/// <summary>
	/// Grounds the player and restores full speed; switching out of Intro this way ends the speed
	/// ramp.
	/// </summary>
	public void Run() {
		if(state == PlayerState.Running)
			return;
		
		speed = endSpeed;
		state = PlayerState.Running;
		position.y = 0;
		yVel = 0;
		slideCountdown = 0;
		
		levelRenderer.playerAnimation = PlayerAnimation.Running;
	}
	
	/// <summary>
	/// Setting goalReached stops input and disables the killing, falling and goal checks, while
	/// movement continues.
	/// </summary>
	public void Goal() {
		if(OnGoal != null)
			OnGoal(this, null);
		goalReached = true;
	}
	
	public void Jump() {
		// A press during a jump only records the wish and its time for the landing code.
		if(state == PlayerState.Jumping) {
			wantJump = true;
			wantJumpSince = Time.time;
			return;
		}
		
		state = PlayerState.Jumping;
		wantJump = false;
		position.y = 0;
		yVel = pubJumpVel;
		jumpRising = true;
		jumpStartTime = Time.time;
		
		jumpYRiseAcc = pubJumpYRiseAcc;
		// The descent uses the gentle hover acceleration until the button is released.
		jumpYFallAcc = pubJumpYHoverAcc;
		
		levelRenderer.playerAnimation = PlayerAnimation.JumpingOrFalling;
		
		// A random clip is picked; an empty array plays nothing.
		if(jumpSounds.Length > 0)
			playSound(jumpSounds[UnityEngine.Random.Range(0, jumpSounds.Length)]);
	}
	
	/// <summary>
	/// Clears any buffered jump. During a jump it switches the descent to the stronger
	/// acceleration; the rise is unaffected.
	/// </summary>
	public void JumpRelease() {
		wantJump = false;
		
		if(state != PlayerState.Jumping)
			return;
		
		jumpYFallAcc = pubJumpYFallAcc;
	}
	
	public void Slide() {
		if(state == PlayerState.Sliding)
			return;
		
		// A press mid-jump only records the wish, so landing starts the slide.
		if(state == PlayerState.Jumping) {
			wantSlide = true;
			return;
		}
		
		state = PlayerState.Sliding;
		wantSlide = false;
		position.y = 0;
		yVel = 0;
		slideCountdown = maxSlideSeconds;
		
		levelRenderer.playerAnimation = PlayerAnimation.Sliding;
		playSound(slideSound);
	}
	
	public void SlideRelease() {
		wantSlide = false;
		
		if(state != PlayerState.Sliding)
			return;
		
		// Example: released after 0.1 s, the countdown goes from 0.9 to 0.2, giving 0.3 s in
		// total; released after 0.5 s, it drops to -0.2 and the slide ends next frame.
		slideCountdown -= maxSlideSeconds - minSlideSeconds;
	}
	
	/// <summary>
	/// Sets the clip and plays it on the single shared source, so a new sound cuts off the previous
	/// one.
	/// </summary>
	private void playSound(AudioClip clip)
	{
		if(!audioSource)
			return;
		
		audioSource.clip = clip;
		audioSource.Play();
	}
	
}
