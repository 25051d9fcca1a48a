/*
 * Spawns tweening token models when a token utility starts. For the local player's own token, it
 * also awards the quantity locally under the utility's label with "token_" removed. Each copy
 * shrinks on a staggered schedule; after a further per-copy delay it gets a destruction timer and
 * a pull toward the owner.
 */
using UnityEngine;
using System;

/// One of our Unity "Utilities"
public class UtilToken : MonoBehaviour {
	public Utility utilScript;

	public GameObject tokenModel;

	// our model tweens away
	public int tweenModel = 1;
	public int tweenQty = -1;
	private float tweenDur = -1;

	public void Awake () {
		if (utilScript == null) {
			utilScript = (Utility) gameObject.GetComponent<Utility>();
		}
	}

	private void Start () {
		// Quantity comes from the qty parameter when unset, and otherwise defaults to 1.
		if (tweenQty == -1 && utilScript.HasParameter("qty") == true) {
			tweenQty = utilScript.GetParameterInt("qty");
		}
		if (tweenQty == -1) {
			tweenQty = 1;
		}

		//temp!
		if (utilScript.GetPlayerID() == MasterPlayers.myID) {
			MasterLogin.AwardTokenLocal(utilScript.label.Replace("token_",string.Empty), tweenQty);
		}

		// Tween?
		if (tweenDur == -1F) {
			// Duration follows the utility's lifetime; a zero or negative result is replaced with
			// 2 to 2.62 seconds.
			tweenDur = utilScript.lifetime;
		}
		if (tweenDur <= 0F) {
			tweenDur = 2F + UnityEngine.Random.Range(0F, 0.62F);
		}
		if (tweenModel > 0 && tokenModel != null) {
			for (int x = 0; x < tweenQty; x++) {
				// create an icon tweening away into the air
				GameObject tokenOb = (GameObject) Instantiate(tokenModel, tokenModel.transform.position + new Vector3(UnityEngine.Random.Range(-0.12F, 0.12F), UnityEngine.Random.Range(-0.2F, 0F), UnityEngine.Random.Range(-0.12F, 0.12F))*x, tokenModel.transform.rotation);
				tokenOb.SetActive(true);
				tokenOb.transform.parent = MasterGame.effectsTrans;

				//temp! maybe move this tween script into a more directed place: vt system! eventvars!
				TransTween vtt = tokenOb.AddComponent<TransTween>();
				vtt.tweenDuration = tweenDur;
				vtt.autoplay = 0;
				vtt.flipFlop = 2;
				vtt.scales = new Vector3[6];
				vtt.scales[0] = Vector3.one;
				vtt.scales[1] = Vector3.one;
				vtt.scales[2] = Vector3.one;
				vtt.scales[3] = new Vector3(0.9F,0.9F,0.9F);
				vtt.scales[4] = new Vector3(0.62F,0.62F,0.62F);
				vtt.scales[5] = new Vector3(0.12F,0.12F,0.12F);
				vtt.scaleAdditive = 2;
				// Copies start shrinking 0.15 seconds apart while the delegate below runs 0.2
				// seconds apart, for example copy 2 at 0.3 and 0.4 seconds.
				vtt.tweenStartAfter = x*0.15;
				vtt.tweenFrameOnFinish = 1;

				Transform unitTrans = null;
				if (utilScript.ownerOb != null) {
					unitTrans = utilScript.ownerOb.transform;
				}
				// tokenOb and unitTrans are declared inside the loop, so each delayed delegate
				// captures its own copy. Destruction counts from the delegate's run, not from
				// spawn.
				ObjectDelegator.DelegateDelay(
					(GameObject inc_ot) => {
						Destroy(tokenOb, tweenDur);

						if (unitTrans != null) {
							TransTweenToward vtt2 = tokenOb.AddComponent<TransTweenToward>();
							vtt2.towardTrans = unitTrans;
							vtt2.towardLerpPerSecond = 0.62f;
							vtt2.towardLerpPerSecondDelta = 1f/tweenDur;
						}
					},
					x * 0.2F);
			}
		}
	}
}
