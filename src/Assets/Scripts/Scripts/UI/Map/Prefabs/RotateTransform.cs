/*
 * While enabled, spins the object one full turn about z each second without end; disabling
 * destroys the tween.
 */
using UnityEngine;

public class RotateTransform : MonoBehaviour {

    Tween _t;

	void OnEnable ()
	{
	    _t = Go.to(transform, 1.0f, new TweenConfig().localRotation(new Vector3(0,0,-360), useLocalSpace:true).setIterations(-1));
	}

    void OnDisable()
    {
        if(_t != null)
        {
            _t.destroy();
        }
        _t = null;
    }
}
