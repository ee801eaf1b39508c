/*
 * A Button variant that animates its icon vertically. The icon rises by iconHoverAmount on hover
 * and drops by iconDownAmount on press, then returns to hover or rest when the press tween ends.
 * The tweens ignore time scale, so they still play while Time.timeScale is zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalbeNix.GlassUI
{
	public class IconButton : GlassUI.Button
	{
		public Image icon;
		public float iconHoverAmount;
		public float iconDownAmount;
		private float iconY;

		void Start()
		{
			StartCoroutine(OnLoad());
		}
		System.Collections.IEnumerator OnLoad()
		{
			yield return new WaitForEndOfFrame();
			// Recorded after the first frame so layout has placed the icon; until then iconY is 0.
			iconY = icon.transform.localPosition.y;
		}
		public void SetContent(Sprite icon)
		{
			this.icon.sprite = icon;
		}

		public override void AnimateNormal()
		{
			LeanTween.cancel(icon.gameObject);
			LeanTween.moveLocalY(icon.gameObject, iconY, GlassUIManager.Instance.Animations ? properties.duration : 0f)
				.setEase(properties.showEase).setIgnoreTimeScale(true);
		}
		public override void AnimateHover()
		{
			LeanTween.cancel(icon.gameObject);
			LeanTween.moveLocalY(icon.gameObject, iconY + iconHoverAmount, GlassUIManager.Instance.Animations ? properties.duration : 0f)
				.setEase(properties.showEase).setIgnoreTimeScale(true);
		}

		public override void AnimateDown()
		{
			LeanTween.cancel(icon.gameObject);
			LeanTween.moveLocalY(icon.gameObject, iconY - iconDownAmount, GlassUIManager.Instance.Animations ? properties.duration : 0f)
				 .setEase(properties.showEase).setOnComplete(() =>
				  {
					  if (mouseIsOver)
					  {
						  AnimateHover();
					  }
					  else
					  {
						  AnimateNormal();
					  }
				  }).setIgnoreTimeScale(true);
		}

	}
}
