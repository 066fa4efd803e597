/*
 * Shows a 3, 2, 1, GO countdown. currentAmount is the whole number on screen and
 * currentNumberAmount is the fraction of it left. In local mode, Update spends the fraction and
 * NextNumber moves to the next number. In client mode, the host pushes the value through SetTime
 * and Update only shrinks the digit. At 0 it shows GO and calls NotifyGo. Below 0 the object
 * deactivates itself.
 */
using UnityEngine.UI;
using UnityEngine;

public class CountDown321Canvas : MonoBehaviour {

	public Notifier NotifyGo;
	public delegate void Notifier();

	public Text textField;
	private bool hasStarted;
	private int currentAmount;
	private bool countingDown;
	float currentNumberAmount;
	private bool isClient;
	private bool isActive;

	private void Awake() {
		textField.enabled = false;
		currentAmount = -1;
		currentNumberAmount = 0;
		isActive = false;
	}

	public bool IsCountingDown() {
		return countingDown;
	}
	
	public float GetTime() {
		// Returns -1 before the countdown starts, otherwise whole number plus fraction. For
		// example, 2 with 0.4 left gives 2.4, and SetTime(2.4) splits it back into 2 and 0.4.
		return currentAmount < 0 ? currentAmount : currentAmount + currentNumberAmount;
    }

	public void SetTime(float time) {
		currentAmount = (int)time;
		currentNumberAmount = time - currentAmount;
		CheckStatus();
    }
	
	public void StartCountDown(bool hostControlledCountdown = false) {
		// One-shot: later calls are ignored.
		if (!hasStarted) {
			hasStarted = true;
			this.isActive = true;
			currentAmount = 3;
			currentNumberAmount = 1;
			if (!hostControlledCountdown) {
				countingDown = true;
            }
			isClient = hostControlledCountdown;
			
			textField.enabled = true;
			textField.text = currentAmount+"";
        }
    }

	public void StopCountDown() {
		countingDown = false;
	}
	
	// Update is called once per frame
	void Update () {
		if (!isActive) return;
		if (countingDown) {
			// The digit scales with the fraction left, so it shrinks from full size to nothing
			// over each second.
			textField.transform.localScale = Vector3.one * Mathf.Min(currentNumberAmount, 1f);
			if (!isClient) {
				currentNumberAmount -= Time.deltaTime;
				if (currentNumberAmount <= 0) {
					currentNumberAmount++;
					NextNumber();
				}
			}
		}
		else if (isClient) {
			// In client mode the fraction stops at 0, so the digit stays invisible until the next
			// SetTime.
			textField.transform.localScale = Vector3.one * Mathf.Min(currentNumberAmount, 1f); ;
			currentNumberAmount -= Time.deltaTime;
			if (currentNumberAmount < 0) {
				currentNumberAmount = 0;		
			}
		}
	}

	private void NextNumber() {
		currentNumberAmount = 1;
		currentAmount--;
		CheckStatus();
	}

	private void CheckStatus() {
		if (currentAmount < 0) {
			// Deactivating the object also stops Update.
			this.gameObject.SetActive(false);
			return;
		}
		else if (currentAmount == 0) {
			textField.text = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.GO, true);
			if (NotifyGo != null) {
				NotifyGo();
			}
		}
		else {
			textField.text = currentAmount+"";
		}
		textField.transform.localScale = Vector3.one;
	}
}
