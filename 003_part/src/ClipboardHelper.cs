/*
 * Gives static get and set access to Unity's non-public static GUIUtility.systemCopyBuffer
 * property. The property is looked up by reflection on first use and cached; the lookup throws if
 * the property can't be found.
 */
using System.Reflection;
using UnityEngine;

public class ClipboardHelper {

	private static PropertyInfo m_systemCopyBufferProperty = null;
 	private static PropertyInfo GetSystemCopyBufferProperty() {
		if ( m_systemCopyBufferProperty == null ) {
			System.Type T = typeof(GUIUtility);
			m_systemCopyBufferProperty = T.GetProperty("systemCopyBuffer", BindingFlags.Static | BindingFlags.NonPublic);
			if ( m_systemCopyBufferProperty == null ) {
				throw new System.Exception("Can't access internal member 'GUIUtility.systemCopyBuffer' it may have been removed / renamed");
			}
		}
		return m_systemCopyBufferProperty;
	}

	public static string clipBoard {
		get {
			PropertyInfo P = GetSystemCopyBufferProperty();
			return (string)P.GetValue(null, null);
		}
		set {
			PropertyInfo P = GetSystemCopyBufferProperty();
			P.SetValue(null, value, null);
		}
	}
}
