/*
 * Builds and animates the 3D title in the main menu's header: two words side by side plus a small
 * spinning headline, each made of per-letter objects from FlyingText. Start creates one Standard
 * material and then calls the three setters. Each setter destroys its previous container, sets
 * FlyingText's static options, generates the letter objects and parents them under a new
 * container. It then adds a MaterialColorTween and a TransTween to every letter. Per-letter start
 * offsets stagger the tweens along each word, and random keyframes give every letter its own drift
 * and tilt. The charobs and tween array fields are reassigned by each setter, so they always refer
 * to the letters from the most recent call.
 */
using UnityEngine;

public class MenuMainTitle : MonoBehaviour {
    /// <summary>
    /// One material, passed as both material arguments, is shared by every letter of all three
    /// texts.
    /// </summary>
    private Material titleMat;
    private GameObject[] charobs;
    private MaterialColorTween[] matTweens;
    private TransTween[] transTweens;
    private GameObject obsTain;
    private GameObject obsTainB;
    private GameObject obsTainH;
    private string titleText = string.Empty;

	void Start () {
        // The setters use this material; Start calls them only after it exists.
        this.titleMat = new Material(Shader.Find("Standard"));

        this.SetObjectTextA("SAlvO");
        this.SetObjectTextB("Subs");
        this.SetHeadlineText("alpha");
	}

    public void SetObjectTextA(string inc_text) {
        // Replacing the text destroys the old container and its letters, so repeated calls don't
        // pile up copies.
        if ( this.obsTain != null ) {
            Destroy(this.obsTain);
        }

        this.obsTain = new GameObject("obsTain");
        this.obsTain.transform.parent = this.transform;

        // FlyingText options are static and shared. The defaults are applied first, then this
        // word's font, spacing, anchor, justification and collider are set just before the letters
        // are generated.
        MasterUI.FlyingTextDefaults();
        FlyingText.defaultFont = 1;
        FlyingText.defaultLetterSpacing = 1.01f;
        FlyingText.anchor = TextAnchor.MiddleCenter;
        FlyingText.defaultJustification = FlyingText3D.Justify.Center;
        FlyingText.colliderType = FlyingText3D.ColliderType.Box;
        // Returns one GameObject per character of the text.
        this.charobs = FlyingText.GetObjectsArray(inc_text, this.titleMat, this.titleMat, 11.1f, 2.0f, 1);
        this.matTweens = new MaterialColorTween[this.charobs.Length];
        this.transTweens = new TransTween[this.charobs.Length];

        for ( int i = 0; i < this.charobs.Length; i++ ) {
            GameObject tempg = this.charobs[i];
            // Letters go on the "ui" layer looked up in MasterGame.phys_layers.
            tempg.layer = MasterGame.phys_layers["ui"];
            tempg.transform.parent = this.obsTain.transform;
            // Raises each letter of this word 0.38 in local space.
            tempg.transform.localPosition += Vector3.up * 0.38f;
            tempg.transform.localScale = Vector3.one;

            this.matTweens[i] = tempg.AddComponent<MaterialColorTween>();
            // The first colour keyframe is a random blend between two purples, chosen per letter;
            // the second is a fixed green with a random alpha.
            this.matTweens[i].colors = new Color[]{Color.Lerp(new Color(0.618f,0.1f,1.0f,0.99f),new Color(0.918f,0.1f,0.8f,0.99f),UnityEngine.Random.Range(0.0f,1.0f)), new Color(0.1f,1.0f,0.618f,UnityEngine.Random.Range(0.9f,0.618f))};
            this.matTweens[i].tweenDuration = 3.0d;
            // The offset -i*3/Length spreads the letters across one 3-second colour cycle. With 5
            // letters the offsets are 0, -0.6, -1.2, -1.8 and -2.4.
            this.matTweens[i].tweenFirstStart = -i*3.0f/this.charobs.Length;

            this.transTweens[i] = tempg.AddComponent<TransTween>();
            this.transTweens[i].screenOnly = 0;
            // Three position keyframes: rest, a small random rise (y 0.1 to 0.3), then a larger
            // random drop (y -0.9 to -0.5), each with up to ±0.1 x jitter.
            this.transTweens[i].positions = new Vector3[3];
            this.transTweens[i].positions[0] = Vector3.zero;
            this.transTweens[i].positions[1] = new Vector3(UnityEngine.Random.Range(-0.1f,0.1f),UnityEngine.Random.Range(0.1f,0.3f),0.0f);
            this.transTweens[i].positions[2] = new Vector3(UnityEngine.Random.Range(-0.1f,0.1f),UnityEngine.Random.Range(-0.9f,-0.5f),0.0f);

            // Euler rotation keyframes start at zero, then take a random tilt leaning positive,
            // then one leaning negative, in degrees.
            this.transTweens[i].rotations = new Vector3[3];
            this.transTweens[i].rotations[0] = Vector3.zero;
            this.transTweens[i].rotations[1] = new Vector3(UnityEngine.Random.Range(-5.0f,15.0f),UnityEngine.Random.Range(-5.0f,15.0f),UnityEngine.Random.Range(-10.0f,15.0f));
            this.transTweens[i].rotations[2] = new Vector3(UnityEngine.Random.Range(-15.0f,5.0f),UnityEngine.Random.Range(-15.0f,5.0f),UnityEngine.Random.Range(-15.0f,10.0f));

            this.transTweens[i].tweenDuration = 12.0d;
            // Uses the same stagger as the colour, but over a 12-second motion cycle, so with 5
            // letters the offsets cover 2.4 of the 12 seconds.
            this.transTweens[i].tweenFirstStart = -i*3.0f/this.charobs.Length;
            this.transTweens[i].screenOnly = 0;
        }
        // This container moves left by 11.6 while word B's moves right by 12.4, placing the two
        // words on either side of the parent.
        this.obsTain.transform.localPosition = new Vector3(-11.6f,0.0f,0.0f);
        this.obsTain.transform.localRotation = Quaternion.identity;
        this.obsTain.transform.localScale = Vector3.one;
    }

    public void SetObjectTextB(string inc_text) {
        if ( this.obsTainB != null ) {
            Destroy(this.obsTainB);
        }

        this.obsTainB = new GameObject("obsTainB");
        this.obsTainB.transform.parent = this.transform;

        MasterUI.FlyingTextDefaults();
        FlyingText.defaultFont = 0;
        FlyingText.defaultLetterSpacing = 1.1f;
        FlyingText.anchor = TextAnchor.MiddleCenter;
        FlyingText.defaultJustification = FlyingText3D.Justify.Center;
        FlyingText.colliderType = FlyingText3D.ColliderType.Box;
        // Smaller letters than word A, with a different font index and wider spacing.
        this.charobs = FlyingText.GetObjectsArray(inc_text, this.titleMat, this.titleMat, 6.2f, 2.0f, 1);
        this.matTweens = new MaterialColorTween[this.charobs.Length];
        this.transTweens = new TransTween[this.charobs.Length];

        for ( int i = 0; i < this.charobs.Length; i++ ) {
            GameObject tempg = this.charobs[i];
            tempg.layer = MasterGame.phys_layers["ui"];
            tempg.transform.parent = this.obsTainB.transform;
            tempg.transform.localScale = Vector3.one;

            this.matTweens[i] = tempg.AddComponent<MaterialColorTween>();
            // Word B fades from a fixed blue to green with a random alpha, unlike word A's random
            // purple start.
            this.matTweens[i].colors = new Color[]{new Color(0.1f,0.618f,1.0f,0.99f), new Color(0.1f,1.0f,0.382f,UnityEngine.Random.Range(0.9f,0.618f))};
                
            this.matTweens[i].tweenDuration = 3.0d;
            this.matTweens[i].tweenFirstStart = -i*3.0f/this.charobs.Length;

            this.transTweens[i] = tempg.AddComponent<TransTween>();
            this.transTweens[i].positions = new Vector3[3];
            this.transTweens[i].positions[0] = Vector3.zero;
            this.transTweens[i].positions[1] = new Vector3(UnityEngine.Random.Range(-0.1f,0.1f),UnityEngine.Random.Range(0.1f,0.3f),0.0f);
            this.transTweens[i].positions[2] = new Vector3(UnityEngine.Random.Range(-0.1f,0.1f),UnityEngine.Random.Range(-0.9f,-0.5f),0.0f);

            this.transTweens[i].rotations = new Vector3[3];
            this.transTweens[i].rotations[0] = Vector3.zero;
            this.transTweens[i].rotations[1] = new Vector3(UnityEngine.Random.Range(-5.0f,15.0f),UnityEngine.Random.Range(-5.0f,15.0f),UnityEngine.Random.Range(-10.0f,15.0f));
            this.transTweens[i].rotations[2] = new Vector3(UnityEngine.Random.Range(-15.0f,5.0f),UnityEngine.Random.Range(-15.0f,5.0f),UnityEngine.Random.Range(-15.0f,10.0f));

            this.transTweens[i].tweenDuration = 12.0d;
            this.transTweens[i].tweenFirstStart = -i*3.0f/this.charobs.Length;
            this.transTweens[i].screenOnly = 0;
        }
        this.obsTainB.transform.localPosition = new Vector3(12.4f,0.0f,0.0f);
        this.obsTainB.transform.localRotation = Quaternion.identity;
        this.obsTainB.transform.localScale = Vector3.one;
    }

    public void SetHeadlineText(string inc_text) {
        if ( this.obsTainH != null ) {
            Destroy(this.obsTainH);
        }

        this.obsTainH = new GameObject("obsTainH");
        this.obsTainH.transform.parent = this.transform;

        // The headline keeps the font and spacing left by FlyingTextDefaults; only anchor,
        // justification and collider are set here.
        MasterUI.FlyingTextDefaults();
        FlyingText.anchor = TextAnchor.MiddleCenter;
        FlyingText.anchor = TextAnchor.MiddleCenter;
        FlyingText.defaultJustification = FlyingText3D.Justify.Center;
        FlyingText.colliderType = FlyingText3D.ColliderType.Box;
        this.charobs = FlyingText.GetObjectsArray(inc_text, this.titleMat, this.titleMat, 2.1f, 1.0f, 1);
        this.matTweens = new MaterialColorTween[this.charobs.Length];
        this.transTweens = new TransTween[this.charobs.Length];

        for ( int i = 0; i < this.charobs.Length; i++ ) {
            GameObject tempg = this.charobs[i];
            tempg.layer = MasterGame.phys_layers["ui"];
            tempg.transform.parent = this.obsTainH.transform;
            // Each letter moves back 1.62, right 18.6 and down 0.62, and is scaled to 0.8,
            // carrying the headline out to the right of word B.
            tempg.transform.localPosition += Vector3.back*1.62f + 
                Vector3.right*18.6f + Vector3.down*0.62f;
            tempg.transform.localScale = Vector3.one*0.8f;

            this.matTweens[i] = tempg.AddComponent<MaterialColorTween>();
            // The colour goes from pale to a red of random intensity over 12 s, and colour offsets
            // step by -0.2 per letter.
            this.matTweens[i].colors = new Color[]{new Color(0.818f,0.9f,0.9f,1.0f), new Color(UnityEngine.Random.Range(0.62f,0.95f),0.1f,0.1f,1.0f)};
            
            this.matTweens[i].tweenDuration = 12.0d;
            this.matTweens[i].tweenFirstStart = -i*0.2f;

            this.transTweens[i] = tempg.AddComponent<TransTween>();
            this.transTweens[i].screenOnly = 0;
            // Eight keyframes with yaws 0, 359, 354, 240, 120, 3, 1, 0 turn each letter once
            // around Y per cycle, with small random pitch and roll.
            this.transTweens[i].rotations = new Vector3[8];
            this.transTweens[i].rotations[0] = Vector3.zero;
            this.transTweens[i].rotations[1] = new Vector3(UnityEngine.Random.Range(-5.0f,4.0f),359.0f,UnityEngine.Random.Range(-4.0f,4.0f));
            this.transTweens[i].rotations[2] = new Vector3(UnityEngine.Random.Range(-4.0f,5.0f),354.0f,UnityEngine.Random.Range(-4.0f,4.0f));
            this.transTweens[i].rotations[3] = new Vector3(UnityEngine.Random.Range(-4.0f,5.0f),240.0f,UnityEngine.Random.Range(-4.0f,4.0f));
            this.transTweens[i].rotations[4] = new Vector3(UnityEngine.Random.Range(-4.0f,5.0f),120.0f,UnityEngine.Random.Range(-4.0f,4.0f));
            this.transTweens[i].rotations[5] = new Vector3(UnityEngine.Random.Range(-4.0f,5.0f),3.0f,UnityEngine.Random.Range(-4.0f,4.0f));
            this.transTweens[i].rotations[6] = new Vector3(UnityEngine.Random.Range(-4.0f,5.0f),1.0f,UnityEngine.Random.Range(-4.0f,4.0f));
            this.transTweens[i].rotations[7] = new Vector3(UnityEngine.Random.Range(-4.0f,5.0f),0.0f,UnityEngine.Random.Range(-4.0f,4.0f));
            
            this.transTweens[i].tweenDuration = 12.0d;
            // Positive offsets of i/Length: for five letters these are 0, 0.2, 0.4, 0.6 and 0.8 of
            // the 12-second cycle, so the spin ripples along the word.
            this.transTweens[i].tweenFirstStart = i*1.0f/this.charobs.Length;
            this.transTweens[i].screenOnly = 0;
            // Of the three texts, only the headline sets autoplay.
            this.transTweens[i].autoplay = 1;
        }
        // The container stays at the origin because the headline's offset is applied to each
        // letter.
        this.obsTainH.transform.localPosition = Vector3.zero;
        this.obsTainH.transform.localRotation = Quaternion.identity;
        this.obsTainH.transform.localScale = Vector3.one;
    }

    public void SetupTitleMaterial() {
    }
}
