/*
 * Bonus item that plays a pickup sound and extends the endless timer by Time when collected.
 * SetBonus stores a value and shows it as a label such as "+10"; Awake keeps the label hidden
 * until then.
 */
using Rugs;
using UnityEngine;

namespace EndlessMode
{
	public class TimeBonus : BonusItem
	{
		public int Time = 1;

		public int Bonus;
		public TextMesh BonusText;

		protected override void Awake()
		{
			base.Awake();
			if (BonusText != null)
			{
				BonusText.gameObject.SetActive(false);
			}
		}

		protected override void OnCollected(WhiteBallController whiteBallController)
		{
			SFXController.Play("ENDLESS_CLOCKS_PICKUP", LevelController.instance.audioSource, -1f, -1f, false);
			EndlessMode.EndlessInstance.ExtendTime(Time);
		}

		public void SetBonus(int time)
		{
			Bonus = time;
			if (BonusText != null)
			{
				BonusText.text = "+" + time;
				BonusText.gameObject.SetActive(true);
			}
		}
	}
}
