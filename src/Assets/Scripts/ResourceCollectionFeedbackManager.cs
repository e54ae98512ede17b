/*
 * The item's own position when it is launched becomes the flight's end. It then jumps to the
 * building's screen point and Update interpolates back over flightDuration. On arrival it plays
 * its sound and returns itself to its pool.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A collected amount flying from a building to where it goes (its HUD icon or another building), then back to its pool.
/// </summary>
public class ResourceCollectionFeedbackManager : MonoBehaviour
{
	public Image iconDisplay;
	public Text amountLabel;
	public Sprite[] iconSprites = new Sprite[0];	// Named ICON_Collect...
	public float flightDuration = 1f;

	[HideInInspector]
	public AudioSource feedbackItemAudio;

	// MISC DATA ===============================================================================================
	private Vector3 startPosition;
	private Vector3 endPosition;
	private float elapsedTime;
	private bool isFlying;



	void Update()
	{
		if (!isFlying)
		{
			return;
		}

		elapsedTime += Time.deltaTime;
		// Lerp clamps t at 1, so the last frame lands exactly on the end point. Scaled deltaTime
		// pauses the flight when timeScale is 0.
		transform.position = Vector3.Lerp(startPosition, endPosition, elapsedTime / flightDuration);

		if (elapsedTime >= flightDuration)
		{
			isFlying = false;

			if (feedbackItemAudio != null)
			{
				feedbackItemAudio.Play();
			}

			PooledObject pooled = GetComponent<PooledObject>();

			if (pooled != null)
			{
				pooled.ReturnToPool();
			}
		}
	}



	// MISC METHODS ============================================================================================
	public void FeedbackOverBuilding(GameObject _building, string _iconName, int _amount)
	{
		// The icon is chosen by sprite name; if no sprite matches, the previous sprite stays.
		for (int i = 0; i < iconSprites.Length; i++)
		{
			if (iconSprites[i] != null && iconSprites[i].name == _iconName)
			{
				iconDisplay.sprite = iconSprites[i];
				break;
			}
		}

		amountLabel.text = "+" + _amount;

		endPosition = transform.position;
		startPosition = Camera.main.WorldToScreenPoint(_building.transform.position);
		// The z is zeroed so the item stays on the screen-space canvas plane rather than at the
		// building's camera depth.
		startPosition.z = 0f;
		transform.position = startPosition;
		elapsedTime = 0f;
		isFlying = true;
	}
}
