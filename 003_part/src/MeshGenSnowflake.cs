/*
 * Gives its object a MeshFilter, a MeshRenderer and a fresh mesh in Awake, then in Start fills in
 * any unset snowflake shape settings and calls GenerateMesh when generateOnStart is 1.
 */
using UnityEngine;

public class MeshGenSnowflake : MonoBehaviour {
		
		[HideInInspector]public Mesh thisMesh;
		[HideInInspector]public MeshFilter thisMeshFilt;
		[HideInInspector]public MeshRenderer thisMeshRend;
		
		public int generateOnStart = 1;
		
		private int intited = 0;
        
		private float trunkLength = 1.0f;
		private int trunks = 6;
		/// <summary>
		/// A value of -1 marks this and the settings below as unset, so Start derives them.
		/// </summary>
		private float trunkwidth = -1;
		private float branchAngleMin = -1;
		private float branchAngleMax = -1;
		private float branchAngleFlip = -1;
		private float branchRatioMin = -1;
		private float branchRatioMax = -1;
		private float branchAngleSpacingMaxSpace = -1;
		
        public void Awake()
        {
                this.InitComponents();
        }
		public void Start()
		{
				if(trunkwidth == -1) {
					// With the default length of 1 and 6 trunks, this gives a width between about
					// 0.083 and 0.103.
					trunkwidth = trunkLength/(trunks * Random.Range(1.62f,2.0f));
				}
				if(branchAngleMin == -1) {
					// 360/6 = 60 degrees with the default trunk count.
					branchAngleMin = 360.0f/trunks;
				}
				if(branchAngleMax == -1) {
					branchAngleMax = 360.0f/trunks;
				}
				if(branchAngleFlip == -1) {
					branchAngleFlip = 0.5f;
				}
				if(branchRatioMin == -1) {
					// Branch ratios are derived from trunkwidth, so trunkwidth must be settled
					// first.
					branchRatioMin = trunkwidth * Random.Range(0.62f,1.0f);
				}
				if(branchRatioMax == -1) {
					branchRatioMax = branchRatioMin * Random.Range(1.0f,1.62f);
				}
			
			
				if(this.generateOnStart == 1) {
					this.GenerateMesh();
				}
		}
		
        public void InitComponents()
        {
                if(thisMeshFilt == null) {
                        thisMeshFilt = this.gameObject.GetComponent("MeshFilter") as MeshFilter;
                        if(thisMeshFilt == null) {
                                thisMeshFilt = this.gameObject.AddComponent<MeshFilter>();        
                        }
                }
                if(thisMeshRend == null) {
                        thisMeshRend = this.gameObject.GetComponent("MeshRenderer") as MeshRenderer;
                        if(thisMeshRend == null) {
                                thisMeshRend = this.gameObject.AddComponent<MeshRenderer>();        
                        }
                }
				
				// Adds a default Standard material only when the renderer has none.
				if(thisMeshRend.sharedMaterial == null) {
						thisMeshRend.sharedMaterial = new Material(Shader.Find("Standard"));
				}
				
				thisMesh = new Mesh();
				// Each instance gets its own mesh, which OnDestroy destroys with the component.
				thisMeshFilt.mesh = thisMesh;
				
				this.intited = 1;
        }
		
        public void OnDestroy()
        {
                if(this.thisMesh != null) {
                        Destroy(this.thisMesh);
                }
        }
		
		public void GenerateMesh()
		{
			
		}
}
