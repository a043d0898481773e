/*
 * Debug display for gallop values: each write-only setter scales a bar on x and updates a label.
 * Writes are ignored while the component is inactive or disabled, which leaves the last values
 * shown.
 */
using Assets.Scripts.HorseLibs;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Developer
{
	public class GallopDebug : HorseBehaviour
	{
		[SerializeField]
		private Text speed;

		[SerializeField]
		private Text progress;

		[SerializeField]
		private Text rotation;

		[SerializeField]
		private Image speedBar;

		[SerializeField]
		private Image progressBar;
		
		[SerializeField]
		private Image rotationBar;

		public float Speed {
			set  {
				if (!isActiveAndEnabled) {
					return;
				}
				// Bar width is the fraction of Target, so set Target first: speed 6 against a
				// Target of 8 gives 0.75 and the text 6.0.
				speedBar.transform.localScale = new Vector3(value / Target, 1, 1);
				speed.text = value.ToString("F1");
			}
		}

		public float Target { private get; set; }

		public float Progress {
			set {
				if (!isActiveAndEnabled) {
					return;
				}
				progressBar.transform.localScale = new Vector3(value, 1, 1);
				progress.text = value.ToString("P1");
			}
		}
		
		public float RotationMultiplier {
			set {
				if (!isActiveAndEnabled) {
					return;
				}
				rotationBar.transform.localScale = new Vector3(value, 1, 1);
				rotation.text = value.ToString("P1");
			}
		}
	}
}
