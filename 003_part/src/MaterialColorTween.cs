/*
 * Animates a material's main or emission color over MasterTime.gameTime, between two colors or
 * along the colors array. Progress is the time since tweenStarted divided by tweenDuration. Each
 * time progress passes 1, Update either finishes, setting colorfin, or realigns tweenStarted to
 * the latest period boundary and moves to the next pair of colors. Team messages can replace the
 * start color.
 */
using UnityEngine;

public class MaterialColorTween : MonoBehaviour {
	
	public Color color;
	public Color colorfin;

	public Color[] colors = new Color[0];
	/// <summary>
	/// -1 selects the two-color path using color and colorfin; Start moves it to 0 when the array
	/// has entries.
	/// </summary>
	public int colorIndex = -1;
	public int colorIndexNext;
	public int colorIndexPrev;

	public double tweenStarted;
	public double tweenFirstStart;
	public double tweenDuration = 1;
	public double tweenEnd;
	public double tweenEndAfter;
	/// <summary>
	/// A negative value leaves tweenFirstStart as set; zero or more places it relative to game time
	/// in Start.
	/// </summary>
	public double tweenStartAfter = -1;
	public float tweenProgress;
	/// <summary>
	/// 1 shows colors[colorIndex] with no blending; 2 makes a wrap past the array end restart at
	/// indices 0 and 1.
	/// </summary>
	public int flipFlop;

	/* Description of autoplay values
	 * Autoplay Values
	 * 0: One Shot Round Trip
	 * 1: One Shot One Way
	 * 2: Looping Ping Pong
	 * 3: Looping Color Swap (doesn't alter color)
	 * 4: Looping Random Color In Sequence
	 * 5: Looping Next Color In Sequence
	 */
	public int autoplay = 2;

	public int tweening;
	public int matIndex;
	public int useEmission;
	public GameObject materialObject;
	public Material theMaterial;
	public int useTeam = 0;

	public int screenOnly = 0;

	// Use this for initialization
	void Start () {
		if(materialObject == null){
			materialObject = gameObject;
		}
		// Uses the material at matIndex when the renderer has that many, else the renderer's main
		// material.
		if(theMaterial == null && materialObject.GetComponent<MeshRenderer>()){
			if(materialObject.GetComponent<MeshRenderer>().materials.Length > matIndex){
				theMaterial = materialObject.GetComponent<MeshRenderer>().materials[matIndex];
			} else {
				theMaterial = materialObject.GetComponent<MeshRenderer>().material;
			}
				
		}
		if(tweenStartAfter >= 0){
			tweenFirstStart = MasterTime.gameTime + tweenStartAfter;
		}
		if(tweenEndAfter > 0){
			tweenEnd = MasterTime.gameTime + tweenEndAfter;
		}
		if(autoplay > 0){
			tweenStarted = GetRecentStartTime(MasterTime.gameTime);
			tweening = 1;
		}
		if(colors.Length > 0 && colorIndex == -1){
			colorIndex = 0;
		}
	}
	
	// Update is called once per frame
	void Update () {
		// With screenOnly 1 the color freezes while the position is off screen.
		if(screenOnly == 1 && Viewer.IsPositionOnScreen(transform.position) < 1){
			return;
		}
		// One-shot mode runs from tweenFirstStart and finishes once progress passes 1.
		if(autoplay == 0){
			tweenStarted = tweenFirstStart;
		}
		tweenProgress = GetTweenProgress();

		if(tweenProgress > 1){
			// The tweening check makes the final colorfin assignment happen once; later frames
			// only return.
			if(autoplay == 0 || (tweenEnd > 0 && tweenEnd < MasterTime.gameTime)){
				if(tweening > 0){
					tweening = 0;
					SetColor(colorfin);
				}
				return;
			}
			if(autoplay > 0){
				tweening = 1;
				tweenStarted = GetRecentStartTime(MasterTime.gameTime);
				tweenProgress = GetTweenProgress();
				// Ping-pong with no array swaps the endpoints, so the next period runs back the
				// other way.
				if(colorIndex == -1 && autoplay == 2){
					Color tempColor = color;
					color = colorfin;
					colorfin = tempColor;
				}
				// Steps along the array in the current direction. With 3 colors in ping-pong, prev
				// 1 and index 2 give next 3, which is out of range, so it becomes 1 and the run
				// turns back.
				if(colorIndex > -1){
					colorIndexPrev = colorIndex;
					colorIndex = colorIndexNext;
					// Only autoplay 4 picks the next index at random.
					if(autoplay > 3 && autoplay < 5){
						colorIndexNext = Random.Range(0, (colors.Length - 1));
					} else if(colorIndexPrev <= colorIndex){
						colorIndexNext = colorIndex + 1;
					} else {
						colorIndexNext = colorIndex -1;
					}
					if(colorIndexNext >= colors.Length){
						if(autoplay == 2){
							colorIndexNext = colors.Length - 2;
						} else if(flipFlop == 2){
							colorIndex = 0;
							colorIndexNext = 1;
						} else {
							colorIndexNext = 0;
						}
					}
					if(colorIndexNext < 0)
						colorIndexNext = 1;
				}
			}
		}
		// Negative progress means tweenStarted lies after the current game time; the period is
		// realigned to the last boundary.
		if(tweenProgress < 0 && autoplay > 0){
			tweening = 1;
			tweenStarted = GetRecentStartTime(MasterTime.gameTime);
			if(autoplay == 2){
				Color tempColor = color;
				color = colorfin;
				colorfin = tempColor;
			}
		}
		if(autoplay == 0 && tweening < 1 && tweenProgress >= 0 && tweenProgress <= 1)
			tweening = 1;
		if(tweening > 0){
			if(colorIndex > -1){
				if(flipFlop == 1){
					SetColor(colors[colorIndex]);
				} else {
					SetColor(Color.Lerp(colors[colorIndex], colors[colorIndexNext], tweenProgress));
				}
			} else {
				Color stepColor;
				// Mode 3 alternates the two colors every frame with no blending.
				if(autoplay == 3){
					Color tempColor = color;
					color = colorfin;
					colorfin = tempColor;
					stepColor = tempColor;
				} else {
					stepColor = new Color(
						Mathf.Lerp(color.r, colorfin.r, tweenProgress),
						Mathf.Lerp(color.g, colorfin.g, tweenProgress),
						Mathf.Lerp(color.b, colorfin.b, tweenProgress),
						Mathf.Lerp(color.a, colorfin.a, tweenProgress)
						);
				}
				SetColor(stepColor);
			}
		}
	}

	public void SetMaterial(Material incmat){
		theMaterial = incmat;
	}
	public void SetColor(Color inc_color){
		if(useEmission == 0){
			theMaterial.color = inc_color;
		} else {
			// The Standard shader uses _EmissionColor only while the _EMISSION keyword is enabled.
			theMaterial.EnableKeyword("_EMISSION");
			theMaterial.SetColor("_EmissionColor", inc_color);
		}
	}

	public float GetTweenProgress(){
		// tweenDuration must be non-zero; zero gives infinity or NaN.
		return (float)((MasterTime.gameTime - tweenStarted) / tweenDuration);
	}

	public double GetRecentStartTime(double inc_time){
		// Snaps to the last multiple of tweenDuration after tweenFirstStart. With first start 2,
		// duration 1.5 and time 6.2: floor(4.2 / 1.5) = 2, so it returns 5.0, and progress is then
		// 0.8.
		int inttimes = (int)Mathf.Floor((float)((inc_time - tweenFirstStart) / tweenDuration));
		return ((inttimes * tweenDuration) + tweenFirstStart);
	}

	public void OnTeamSet(int inc_team){
		// Acts only when useTeam is 1. It overwrites the start color and the first array entry
		// with the team's color.
		if(useTeam == 1){
			SubTeam thisTeam = MasterPlayers.GetTeam(inc_team);
			color = thisTeam.GetColor();
			if(colors.Length > 0){
				colors[0] = color;
			}
		}
	}

	/// <summary>
	/// Same effect under the other message name that MessageForwarder sends.
	/// </summary>
	public void SetTeam(int inc_team){
		OnTeamSet(inc_team);
	}
}
