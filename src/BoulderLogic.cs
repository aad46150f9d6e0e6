using UnityEngine;

/// <summary>
/// Moves the boulder through the phases of BoulderState. Its start is the level's zero coordinate
/// as seen from the hero's start; while it rolls the chase, the view follows it.
/// </summary>
public class BoulderLogic : MonoBehaviour
{
	public BoulderState state;
	public float waitDistance = 6f;
	public float rolloutSpeed = 3f;
	public float rollAwaySpeed = 30f;

	private LevelRenderer levelRenderer;
	private PlayerLogic player;
	private float position;
	private float rollInSpeed;

	void Start()
	{
		levelRenderer = GetComponent<LevelRenderer>();
		player = GetComponent<PlayerLogic>();
		Reset();
	}

	private float start
	{
		get { return player.startPositionX + levelRenderer.scrollXOffset; }
	}

	/// <summary>
	/// Waits out of view, left of the start, with the view at the start.
	/// </summary>
	public void Reset()
	{
		state = BoulderState.Wait;
		position = start - waitDistance;
		levelRenderer.scrollX = start;
	}

	/// <summary>
	/// Reaches the start when the hero's intro ends.
	/// </summary>
	public void RollIn()
	{
		state = BoulderState.RollIn;
		rollInSpeed = (start - position) / player.introDuration;
	}

	public void Roll()
	{
		state = BoulderState.Roll;
		position = start;
	}

	public void Rollout()
	{
		state = BoulderState.Rollout;
	}

	public void RollAway()
	{
		state = BoulderState.RollAway;
	}

	void Update()
	{
		switch (state)
		{
			case BoulderState.RollIn:
				position = Mathf.Min(position + rollInSpeed * Time.deltaTime, start);
				break;
			case BoulderState.Roll:
				position += player.speed * Time.deltaTime;
				levelRenderer.scrollX = position;
				break;
			case BoulderState.Rollout:
				position += rolloutSpeed * Time.deltaTime;
				break;
			case BoulderState.RollAway:
				position += rollAwaySpeed * Time.deltaTime;
				break;
		}

		levelRenderer.boulderPosition = new Vector3(position, 0, 0);
	}
}
