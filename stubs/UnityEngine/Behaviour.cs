// Stand-in for the engine's Behaviour (UnityEngine): a component that can be enabled and disabled.
namespace UnityEngine;

public class Behaviour : Component
{
	internal bool _enabled = true;

	public bool enabled {
		get => _enabled;
		set {
			if (_enabled == value) return;
			_enabled = value;
			if (this is MonoBehaviour m && !destroyed) { if (value) m.Wake(); else m.Sleep(); }
		}
	}
}
