    /*
     * Declares two plain data classes with public fields and defaults only: a wave with motion,
     * size and force values, and a buoy with position, radius, density and contact lists. No
     * behaviour is defined for them.
     */
    using System;
    using System.Collections.Generic;
	
using UnityEngine;
using Random=UnityEngine.Random;
 
public class MeshGenPlaneWave {
    public float lifetime;
    public Vector3 pos = Vector3.zero;

    public Vector3 velocity = Vector3.zero;
    public Vector3 accel = Vector3.zero;
    public Quaternion rotation = Quaternion.identity;

    public Vector3 size = Vector3.one;
    public Vector3 sizeDelta = Vector3.zero;

    public Vector3 force = new Vector3(0, 1, 1);
    public Vector3 forceDelta = Vector3.zero;

    /// <summary>
    /// Two-element arrays; nothing in this class fills them.
    /// </summary>
    public float[] reachl = new float[2];
    public float[] reachr = new float[2];
}

public class MeshGenPlaneWaveBuoy {
    public Vector3 pos = Vector3.zero;
    public Vector3 posOrig = Vector3.zero;
    public Vector3 normal = Vector3.up;
    public float radius = 1f;
    /// <summary>
    /// Plain field set separately from radius; nothing here keeps the two consistent.
    /// </summary>
    public float radiusSqr = 1f;
    public float density = 1f;

    public List<int> contactVerts = new List<int>();
    public List<float> contactVertsDistSqr = new List<float>();
}
