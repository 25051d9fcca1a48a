using UnityEngine;
using System.Collections.Generic;

// The game's callback types, named by what they take and return.
public delegate void DelegateGameObject(GameObject inc_ob);
public delegate void DelegateString(string inc_string);
public delegate void DelegateDictionary(Dictionary<string, object> inc_dict);
public delegate void DelegateInt(int inc_int);
public delegate void DelegateBool(bool inc_bool);
public delegate void DelegateObject(object inc_ob);
public delegate int IntDelegateGameObject(GameObject inc_ob);
public delegate float FloatDelegateGameObjectFloatString(GameObject inc_ob, float inc_float, string inc_string);
public delegate Vector3 VectorDelegateVectorVector(Vector3 inc_vec_a, Vector3 inc_vec_b);
public delegate void ClickDelegate(GameObject inc_ob);
/// <summary>
/// Places one torus vertex: vertex index, ring (band face) index, band index, ring angle and band angle.
/// </summary>
public delegate Vector3 MeshGenTorusVertCalc(int verti, int ringi, int bandi, float ringAng, float bandAng);
